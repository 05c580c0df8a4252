/*
 * Maintains a tray icon that shows a white count badge while verbose is on, with a menu that opens
 * one reused About window. Construction draws a zero count, UpdateIcon redraws it, and About's
 * debug request is re-raised as the static OnDebugEnabled event.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RaldeLia
{
    public class TorraTix
    {
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private string version;
        private bool verbose;
        private About about;
        /// <summary>
        /// Native handle of the badge icon now shown, or IntPtr.Zero while the plain resource icon
        /// is in use.
        /// </summary>
        private IntPtr badgeHandle = IntPtr.Zero;

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        public static event OnDebugEnabledEventHandler OnDebugEnabled;

        public TorraTix(string Version, bool Verbose = false)
        {
            version = Version;
            verbose = Verbose;

            GenerateIcon(0);
        }

        public void EnableVerbose()
        {
            verbose = true;
        }

        private void GenerateIcon(int count)
        {
            // The tray icon and its menu are built only on the first call; later calls only swap
            // the image.
            if (notifyIcon1 == null)
            {
                System.ComponentModel.IContainer components = new System.ComponentModel.Container();
                this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(components);

                this.notifyIcon1.Text = "Brightwater MDR";
                this.notifyIcon1.Visible = true;

                ContextMenu notifyIconContextMenu = new ContextMenu();
                MenuItem aboutMenuItem = new MenuItem("About");
                aboutMenuItem.Click += MenuItem_Click;
                notifyIconContextMenu.MenuItems.Add(aboutMenuItem);

                this.notifyIcon1.ContextMenu = notifyIconContextMenu;
            }

            // The icon handle of the badge shown so far is destroyed once its successor is shown.
            IntPtr shownBadge = badgeHandle;
            badgeHandle = IntPtr.Zero;
            if (verbose && count > 0)
            {
                Bitmap bitmap_orig = Resource1.CovalenceIcon.ToBitmap();
                Graphics g = Graphics.FromImage(bitmap_orig);
                Font font = new Font("Tahoma", 12);

                string badgeText = count.ToString();

                // Counts above nine show as 9+, so 12 draws 9+ while 7 draws 7.
                if (count > 9)
                    badgeText = "9+";

                g.DrawString(badgeText, font, Brushes.White,
                               bitmap_orig.Width - 24, bitmap_orig.Height - 28);

                // GetHicon makes a native handle that disposing the bitmap does not release, hence
                // it is tracked in badgeHandle.
                badgeHandle = bitmap_orig.GetHicon();
                notifyIcon1.Icon = System.Drawing.Icon.FromHandle(badgeHandle);
                g.Dispose();
                font.Dispose();
                bitmap_orig.Dispose();
            }
            else
                notifyIcon1.Icon = Resource1.CovalenceIcon;
            // The old handle is destroyed only after the new icon is assigned, so the tray never
            // refers to a released handle.
            if (shownBadge != IntPtr.Zero)
                DestroyIcon(shownBadge);
        }

        public void UpdateIcon(int count)
        {
            GenerateIcon(count);
        }

        private void MenuItem_Click(object sender, EventArgs e)
        {
            // A new window is created when none exists or the last one was closed and disposed;
            // otherwise the existing one is shown again.
            if (about == null || about.IsDisposed)
            {
                about = new About(version);
                about.OnDebugEnabled += About_OnDebugEnabled;
            }

            about.Show();
        }

        private static void About_OnDebugEnabled(object source, EventArgs e)
        {
            OnDebugEnabled(null, null);
        }

        public void Dispose(bool disposing)
        {
            if (disposing)
            {
                notifyIcon1.Visible = false;
                notifyIcon1.Icon = null;
                notifyIcon1.Dispose();
            }
        }
    }
}
