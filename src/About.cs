using System;
using System.Windows.Forms;

namespace RaldeLia
{
    /// <summary>
    /// The tray menu's About window: shows the agent DLL's version, and its debug button turns
    /// debugging on at run time.
    /// </summary>
    public partial class About : Form
    {
        public event OnDebugEnabledEventHandler OnDebugEnabled;

        public About(string version)
        {
            InitializeComponent();
            versionLabel.Text = "Version: " + version;
        }

        private void debugButton_Click(object sender, EventArgs e)
        {
            OnDebugEnabled?.Invoke(this, e);
        }
    }
}
