/*
 * One notification: its id, target popup, content text, display time in seconds and color name. It
 * waits in its popup's queue until shown.
 */
namespace RaldeLia
{
  public class NotifyMsg
  {
    public int Id { get; set; }
    public string? Msg { get; set; }
    public uint Timeout { get; set; }
    public DisplayType Type { get; set; }
    public string? IconColor { get; set; }

    public NotifyMsg()
    {
    }

    public NotifyMsg(int id, DisplayType type, string msg, uint timeout, string color)
    {
      Id = id;
      Msg = msg;
      Timeout = timeout;
      Type = type;
      IconColor = color;
    }
  }
}
