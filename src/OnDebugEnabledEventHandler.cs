using System;

namespace RaldeLia
{
  /// <summary>
  /// Raised statically by TorraTix when debugging is switched on from the tray icon.
  /// </summary>
  public delegate void OnDebugEnabledEventHandler(object source, EventArgs e);
}
