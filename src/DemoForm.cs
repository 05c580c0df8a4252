/*
 * Takes notification requests from a native tray DLL callback and from two demo buttons, and shows
 * each one in one of two popup forms: a centered one and one above the system tray. Each popup has
 * its own FIFO queue and its own timer. A message is shown at once only when its popup is idle
 * with nothing waiting; otherwise it is queued. A display ends through the popup's completion
 * event or through the timer, whose tick is marshalled back to the UI thread and treated as a
 * timeout, and ending one display starts the next queued message. cIcon.UpdateIcon receives the
 * total count still queued, and in debug mode the steps are also reported to a QueueInspector
 * window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;

namespace RaldeLia
{
  public class DemoForm : Form
  {
    public DemoForm.Version version;
    /// <summary>
    /// Null until RegisterCallbacks reaches its creation step, so each use of it is
    /// null-conditional.
    /// </summary>
    public static TorraTix cIcon;
    /// <summary>
    /// Replaced in the constructor, where nForm1 becomes a center popup; the static handlers below
    /// share both forms.
    /// </summary>
    static NotifyForm nForm1 = new NotifyForm(NotifyForm.FormTypeFlags.POPUP_ABOVESYSTRAY);
    static NotifyForm nForm2 = new NotifyForm(NotifyForm.FormTypeFlags.POPUP_ABOVESYSTRAY);
    /// <summary>
    /// Holds messages waiting while nForm1 is busy, and toast2Queue does the same for nForm2; their
    /// combined count is what cIcon is given.
    /// </summary>
    static Queue<NotifyMsg> toast1Queue = new Queue<NotifyMsg>();
    static Queue<NotifyMsg> toast2Queue = new Queue<NotifyMsg>();
    /// <summary>
    /// Shared by the native callback and the buttons and incremented once per message, so ids start
    /// at 0 and rise by one.
    /// </summary>
    static int currentId = 0;
    static QueueInspector qInst;
    /// <summary>
    /// Gates every qInst call; it is set from the constructor argument or by Icon_OnDebugEnabled.
    /// </summary>
    static bool debug = false;
    /// <summary>
    /// There is one live timer per popup, and it is replaced whenever a new message starts showing.
    /// Elapsed runs on a thread-pool thread, hence the BeginInvoke in OnTimer1Event and
    /// OnTimer2Event.
    /// </summary>
    static System.Timers.Timer liveTimer1 = new System.Timers.Timer();
    static System.Timers.Timer liveTimer2 = new System.Timers.Timer();
    public delegate void FormUpdateDelegate();

    /// <summary>
    /// Held in a static field so the delegate passed to native code stays reachable and is not
    /// collected while the DLL may still call it.
    /// </summary>
    static SysTrayConnector.BriviLia_Message_Func fnDelegate;

    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Button button1;
    private System.Windows.Forms.Button button2;

    public DemoForm(bool Debug = false)
    {
      debug = Debug;
      try
      {
        InitializeComponent();
        fnDelegate = new SysTrayConnector.BriviLia_Message_Func(MessageFunction);
        GC.KeepAlive(fnDelegate);

        //Initialize Notify Forms
        nForm1 = new NotifyForm(NotifyForm.FormTypeFlags.POPUP_CENTER);
        nForm1.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        nForm1.OnDisplayCompleted += NForm1_OnDisplayCompleted;

        nForm2 = new NotifyForm(NotifyForm.FormTypeFlags.POPUP_ABOVESYSTRAY);
        nForm2.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        // Both popups exist before RegisterCallbacks runs, since once the callback is registered a
        // message can be routed to either of them.
        nForm2.OnDisplayCompleted += NForm2_OnDisplayCompleted;

        //Initialize Sys Tray
        RegisterCallbacks();

        // Uses cIcon, which RegisterCallbacks creates; if registration threw, cIcon is null here.
        if (debug)
        {
          EnableInspector();
        }
      }
      catch (AccessViolationException ae)
      {
        // Only access violations are caught here; other exceptions from construction propagate to
        // the caller.
        System.Diagnostics.Trace.WriteLine(ae.StackTrace);
      }
    }

    /// <summary>
    /// Recreates the inspector if it was never made or has been closed and disposed, then shows it
    /// and pushes the current queued total to cIcon.
    /// </summary>
    private static void EnableInspector()
    {
      if (qInst == null || qInst.IsDisposed)
        qInst = new QueueInspector();

      qInst.Show();
      cIcon?.EnableVerbose();
      cIcon?.UpdateIcon(toast2Queue.Count + toast1Queue.Count);
    }

    //Callback setup for when Toast1 Reports that display completed
    private static void NForm1_OnDisplayCompleted(object source, DisplayCompletedEventArgs e)
    {
      // Reached from both end paths: nForm1's own completion event, and Form1Update after a
      // timeout. It retires the old timer, resets the popup, then starts the next queued message
      // with a fresh timer.
      Trace.WriteLine("MAIN: Form1 Exit Code: " + e.GetId() + " : " + e.GetExitCode());

      if (debug)
      {
        qInst.UpdateTransaction(e.GetId(), DisplayType.CENTER, TransState.REMOVED, e.GetExitCode());
      }

      // Stop the timer for the notification
      liveTimer1.Stop();
      if (liveTimer1 != null)
      {
        nForm1.ResetForm();
        liveTimer1.Dispose();
        GC.Collect();
      }



      // Check to see if the queue is empty or not and handle the notifications
      if (toast1Queue.Count > 0)
      {
        NotifyMsg nextMsg = toast1Queue.Dequeue();

        // Timeout is in seconds, so a Timeout of 5 gives a 5000 ms interval. The lambda captures
        // this message's Id so that the later tick can be matched against what nForm1 is showing.
        liveTimer1 = new System.Timers.Timer((int)nextMsg.Timeout * 1000);
        liveTimer1.Elapsed += (object? sender, System.Timers.ElapsedEventArgs eArgs) => { OnTimer1Event(sender, eArgs, nextMsg.Id); };
        liveTimer1.Start();

        if (debug)
        {
          qInst.UpdateTransaction(nextMsg.Id, DisplayType.CENTER, TransState.DISPLAYING);
        }
        nForm1.setForm(nextMsg.Id, nextMsg.Msg, nextMsg.Timeout, nextMsg.IconColor);
      }
      else
      {
        Trace.WriteLine("MAIN: Queue1 is empty");
      }

      // Only queued messages are counted: with two waiting in toast1Queue and none in toast2Queue,
      // the dequeue above leaves a total of 1.
      cIcon?.UpdateIcon(toast2Queue.Count + toast1Queue.Count);
    }

    //Callback setup for when Toast2 Reports that display completed
    private static void NForm2_OnDisplayCompleted(object source, DisplayCompletedEventArgs e)
    {
      // Mirrors NForm1_OnDisplayCompleted for nForm2, toast2Queue and liveTimer2, and reports as
      // SYSTRAY.
      Trace.WriteLine("MAIN: Form2 Exit Code: " + e.GetId() + " : " + e.GetExitCode());
      if (debug)
      {
        qInst.UpdateTransaction(e.GetId(), DisplayType.SYSTRAY, TransState.REMOVED, e.GetExitCode());
      }

      // Stop the timer for the notification
      liveTimer2.Stop();
      if (liveTimer2 != null)
      {
        nForm2.ResetForm();
        liveTimer2.Dispose();
        GC.Collect();
      }

      // Check to see if the queue is empty or not and handle the notifications
      if (toast2Queue.Count > 0)
      {
        NotifyMsg nextMsg = toast2Queue.Dequeue();

        liveTimer2 = new System.Timers.Timer((int)nextMsg.Timeout * 1000);
        liveTimer2.Elapsed += (object? sender, System.Timers.ElapsedEventArgs eArgs) => { OnTimer2Event(sender, eArgs, nextMsg.Id); };
        liveTimer2.Start();

        if (debug)
        {
          qInst.UpdateTransaction(nextMsg.Id, DisplayType.SYSTRAY, TransState.DISPLAYING);
        }

        nForm2.setForm(nextMsg.Id, nextMsg.Msg, nextMsg.Timeout, nextMsg.IconColor);
      }
      else
      {
        Trace.WriteLine("MAIN: Queue2 is empty");
      }

      cIcon?.UpdateIcon(toast2Queue.Count + toast1Queue.Count);

    }

    /// <summary>
    /// Native callback. WindowType carries WinTypeFlags bits: ABOVESYSTRAY selects popup 2,
    /// otherwise popup 1 is used; RED wins over ORANGE because it is tested last, and yellow is the
    /// default. Example: 0x42 gives popup 2 in orange, and 0xC1 gives popup 1 in red.
    /// </summary>
    private static unsafe byte MessageFunction(byte Request, byte WindowType, uint WindowTimeout, uint WindowHandle, nint WindowContentBuffer, uint WindowContentBufferSize)
    {
      WinTypeFlags WindowTypeFlags = (WinTypeFlags)WindowType;
      Trace.WriteLine("Callback Fired: " + WindowType);
      Trace.WriteLine("POPUP_CENTER: " + (WindowTypeFlags & WinTypeFlags.POPUP_CENTER));
      Trace.WriteLine("POPUP_ABOVESYSTRAY: " + (WindowTypeFlags & WinTypeFlags.POPUP_ABOVESYSTRAY));
      Trace.WriteLine("POPUP_YELLOW: " + (WindowTypeFlags & WinTypeFlags.POPUP_YELLOW));
      Trace.WriteLine("POPUP_ORANGE: " + (WindowTypeFlags & WinTypeFlags.POPUP_ORANGE));
      Trace.WriteLine("POPUP_RED: " + (WindowTypeFlags & WinTypeFlags.POPUP_RED));
      // An empty buffer creates no message, and the callback still returns 0.
      if (WindowContentBufferSize > 0)
      {
        byte toastNumber = (byte)((WindowTypeFlags & WinTypeFlags.POPUP_ABOVESYSTRAY) == WinTypeFlags.POPUP_ABOVESYSTRAY ? 2 : 1);
        string color = "yellow";
        if ((WindowTypeFlags & WinTypeFlags.POPUP_ORANGE) == WinTypeFlags.POPUP_ORANGE)
          color = "orange";
        if ((WindowTypeFlags & WinTypeFlags.POPUP_RED) == WinTypeFlags.POPUP_RED)
          color = "red";

        // Copies WindowContentBufferSize bytes from the native buffer into a managed array and
        // decodes them as UTF-8, so the resulting string does not refer to native memory.
        UnmanagedMemoryStream WindowContent = new UnmanagedMemoryStream((byte*)WindowContentBuffer, WindowContentBufferSize, WindowContentBufferSize, FileAccess.Read);
        byte[] ByteContentBuffer = new byte[WindowContentBufferSize];
        WindowContent.Read(ByteContentBuffer, 0, (int)WindowContentBufferSize);
        WindowContent.Close();
        // The display type follows the popup choice (popup 1 is CENTER, popup 2 is SYSTRAY), and
        // processMsg later picks the timer from this Type.
        NotifyMsg msg = new NotifyMsg(currentId++, toastNumber == 1 ? DisplayType.CENTER : DisplayType.SYSTRAY, System.Text.Encoding.UTF8.GetString(ByteContentBuffer), WindowTimeout, color);
        if (toastNumber == 2)
        {
          processMsg(toast2Queue, msg, nForm2);
        }
        else
        {
          processMsg(toast1Queue, msg, nForm1);
        }
      }
      return 0;
    }
    /// <summary>
    /// Reads the Machine field of a PE file. Offset 60 holds the 32-bit position of the PE header,
    /// whose signature is checked before the following 16-bit Machine value is read. A missing file
    /// or a file that is not PE throws.
    /// </summary>
    public static MachineType GetDllMachineType(string dllPath)
    {
      var fs = new System.IO.FileStream(dllPath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
      var br = new System.IO.BinaryReader(fs);
      fs.Seek(60, System.IO.SeekOrigin.Begin);
      var headerOffset = br.ReadInt32();

      fs.Seek(headerOffset, System.IO.SeekOrigin.Begin);
      var header = br.ReadUInt32();
      if (header != 0x00004550)
        throw new Exception("Can't find PE header");
      var machineType = (MachineType)br.ReadUInt16();
      br.Close();
      fs.Close();
      return machineType;
    }


    /// <summary>
    /// The DLL is initialized, its version read and cIcon built from it, and MessageFunction is
    /// registered last, so cIcon exists before the DLL can call back. Any exception, such as
    /// GetDllMachineType not finding the file, skips every later step and only shows a message box,
    /// leaving cIcon null and no callback registered.
    /// </summary>
    public void RegisterCallbacks()
    {
      try
      {
        var dllType = GetDllMachineType("PelneVanSysTrayDll.dll");
        Trace.WriteLine("DllType:  " + dllType);
        Boolean is64 = 8 == IntPtr.Size;
        Trace.WriteLine("RegisterCallbacks: is64? " + IntPtr.Size + " | " + is64);
        byte initReturn = SysTrayConnector.BriviLia_Initialize_Func();
        Trace.WriteLine("initReturn:  " + initReturn);

        // These initial values are overwritten by GetVersion's out parameters; the returned status
        // byte is only traced.
        UInt32 MajorVersion = 1;
        UInt32 MinorVersion = 1;
        UInt64 Revision = 1;
        UInt64 Build = 1;
        UInt32 CommitHash = 12345;
        byte verReturn = SysTrayConnector.BriviLia_GetVersion_Func(out MajorVersion, out MinorVersion, out Revision, out Build, out CommitHash);
        version = new Version(MajorVersion, MinorVersion, Revision, Build, CommitHash);

        cIcon = new TorraTix(version.GetVersion(), debug);
        // Subscribes to a static event, so debug can be switched on later from cIcon without the
        // constructor flag.
        TorraTix.OnDebugEnabled += Icon_OnDebugEnabled;

        Trace.WriteLine("verReturn:  " + verReturn);
        Trace.WriteLine("Version:  " + version.GetVersion());

        byte regReturn = SysTrayConnector.BriviLia_RegisterCallback_Func(fnDelegate);
        Trace.WriteLine("regReturn:  " + regReturn);
      }
      catch (Exception e)
      {
        MessageBox.Show(e.Message);
      }
    }

    /// <summary>
    /// Switches debug on at runtime and seeds the inspector with both queues, so it also lists
    /// messages queued before debug was on.
    /// </summary>
    private static void Icon_OnDebugEnabled(object source, EventArgs e)
    {
      debug = true;
      EnableInspector();
      qInst.ResetData(toast1Queue, toast2Queue);
    }

    /// <summary>
    /// Treats a timer expiry as a completed display with TIMEOUT status; a tick for a message that
    /// is no longer shown is dropped.
    /// </summary>
    public static void Form1Update(int Id)
    {
      // The Id check matters because a user dismissal may already have moved nForm1 on to a newer
      // message before this posted tick runs.
      if (nForm1.displaying && nForm1.MsgId == Id)
        NForm1_OnDisplayCompleted(null, new DisplayCompletedEventArgs(Id, ExitStatus.TIMEOUT));
    }
    public static void Form2Update(int Id)
    {
      if (nForm2.displaying && nForm2.MsgId == Id)
        NForm2_OnDisplayCompleted(null, new DisplayCompletedEventArgs(Id, ExitStatus.TIMEOUT));
    }
    /// <summary>
    /// Stops the timer so it does not tick again, then hands the Id to Form1Update on nForm1's
    /// thread through BeginInvoke.
    /// </summary>
    public static void OnTimer1Event(Object? myObject,
                                    System.Timers.ElapsedEventArgs e, int Id)
    {
      Trace.WriteLine("TIMER >>>>>>>>>>>>> NotifyForm: TimerEventProcessor1");

      liveTimer1.Stop();
      nForm1.BeginInvoke(new FormUpdateDelegate(() => { Form1Update(Id); }));
    }
    private static void OnTimer2Event(Object? myObject,
                                    System.Timers.ElapsedEventArgs e, int Id)
    {
      Trace.WriteLine("TIMER >>>>>>>>>>>>> NotifyForm: TimerEventProcessor2");

      liveTimer2.Stop();
      nForm2.BeginInvoke(new FormUpdateDelegate(() => { Form2Update(Id); }));
    }

    /// <summary>
    /// Shows msg at once only if its queue is empty and the form is idle; otherwise it is enqueued,
    /// so a new message never overtakes one already waiting. Example: nForm1 is showing and its
    /// queue is empty, so the message is queued and the total given to cIcon rises by one. The
    /// timer is chosen from msg.Type rather than from form, so callers pair CENTER with toast1Queue
    /// and nForm1.
    /// </summary>
    private static void processMsg(Queue<NotifyMsg> queue, NotifyMsg msg, NotifyForm form)
    {
      Trace.WriteLine("MAIN: Type: " + msg.Type + "| Form State: " + form.displaying + " | Queue Count: " + queue.Count);
      bool queued = false;
      if (queue.Count == 0 && !form.displaying)
      {
        if (msg.Type == DisplayType.CENTER)
        {
          liveTimer1 = new System.Timers.Timer((int)msg.Timeout * 1000);
          liveTimer1.Elapsed += (object? sender, System.Timers.ElapsedEventArgs e) => { OnTimer1Event(sender, e, msg.Id); };
          liveTimer1.Start();
        }
        else
        {
          liveTimer2 = new System.Timers.Timer((int)msg.Timeout * 1000);
          liveTimer2.Elapsed += (object? sender, System.Timers.ElapsedEventArgs e) => { OnTimer2Event(sender, e, msg.Id); };
          liveTimer2.Start();
        }
        form.setForm(msg.Id, msg.Msg, msg.Timeout, msg.IconColor);
      }
      else
      {
        queued = true;
        queue.Enqueue(msg);
      }
      cIcon?.UpdateIcon(toast2Queue.Count + toast1Queue.Count);
      if (debug)
      {
        // The inspector entry is posted to nForm1's thread and records QUEUED or DISPLAYING
        // according to the branch taken above.
        nForm1.BeginInvoke(new FormUpdateDelegate(() => { qInst.AddTransaction(msg, queued ? TransState.QUEUED : TransState.DISPLAYING); }));
      }
    }

    /// <summary>
    /// The demo buttons push fixed messages through the same path as native ones: a 5-second red
    /// center alert here and a 3-second yellow tray alert below.
    /// </summary>
    private void button1_Click(object sender, EventArgs e)
    {
      NotifyMsg msg = new NotifyMsg(currentId++, DisplayType.CENTER, @"<b>Center Alert</b>", 5, "red");
      processMsg(toast1Queue, msg, nForm1);
    }


    private void button2_Click(object sender, EventArgs e)
    {
      NotifyMsg msg = new NotifyMsg(currentId++, DisplayType.SYSTRAY, @"<b>Lower Right Alert</b>", 3, "yellow");
      processMsg(toast2Queue, msg, nForm2);
    }

    private void DemoForm_FormClosing(object sender, FormClosingEventArgs e)
    {
    }

    /// <summary>
    /// cIcon is static but is disposed together with this form.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        cIcon?.Dispose(disposing);
        components?.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout: two buttons wired to the click handlers above, with the form kept out of
    /// the taskbar.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DemoForm));
      this.button1 = new System.Windows.Forms.Button();
      this.button2 = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // button1
      // 
      this.button1.Location = new System.Drawing.Point(18, 18);
      this.button1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
      this.button1.Name = "button1";
      this.button1.Size = new System.Drawing.Size(276, 35);
      this.button1.TabIndex = 0;
      this.button1.Text = "Generate Center Alert";
      this.button1.UseVisualStyleBackColor = true;
      this.button1.Click += new System.EventHandler(this.button1_Click);
      // 
      // button2
      // 
      this.button2.Location = new System.Drawing.Point(18, 63);
      this.button2.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
      this.button2.Name = "button2";
      this.button2.Size = new System.Drawing.Size(276, 35);
      this.button2.TabIndex = 1;
      this.button2.Text = "Generate System Tray Alert";
      this.button2.UseVisualStyleBackColor = true;
      this.button2.Click += new System.EventHandler(this.button2_Click);
      // 
      // DemoForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(314, 117);
      this.Controls.Add(this.button2);
      this.Controls.Add(this.button1);
      this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
      this.Name = "DemoForm";
      this.ShowInTaskbar = false;
      this.Text = "DemoForm";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DemoForm_FormClosing);
      this.ResumeLayout(false);
    }

    public class Version
    {
      public uint MajorVersion { get; set; }
      public uint MinorVersion { get; set; }
      public ulong Revision { get; set; }
      public ulong Build { get; set; }
      public uint CommitHash { get; set; }
      public Version(uint majorVersion, uint minorVersion, ulong revision, ulong build, uint commitHash)
      {
        MajorVersion = majorVersion;
        MinorVersion = minorVersion;
        Revision = revision;
        Build = build;
        CommitHash = commitHash;
      }

      public string GetVersion()
      {
        string hash = CommitHash.ToString("X");
        return String.Format("{0}.{1}.{2}.{3} 0x{4}", MajorVersion, MinorVersion, Revision, Build, hash);
      }
    }

    /// <summary>
    /// These are Machine field values from the PE header. A value not listed here still casts, but
    /// it prints as a number.
    /// </summary>
    public enum MachineType : ushort
    {
      UNKNOWN = 0,
      AMD64 = 0x8664,
      IA64 = 0x200,
      I386 = 0x14C
    }
    /// <summary>
    /// Bit flags decoded from the WindowType byte in MessageFunction; position and color bits
    /// combine, as in 0x42 for an orange tray popup.
    /// </summary>
    [Flags]
    public enum WinTypeFlags
    {
      POPUP_CENTER = 1,
      POPUP_ABOVESYSTRAY = 2,
      POPUP_YELLOW = 0x20,
      POPUP_ORANGE = 0x40,
      POPUP_RED = 0x80
    };
  }
}
