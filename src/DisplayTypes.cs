/*
 * Which popup shows a message, and why a display ended.
 */
namespace RaldeLia
{
  public enum DisplayType : ushort
  {
    CENTER = 1,
    SYSTRAY = 2
  };

  public enum ExitStatus : ushort
  {
    NONE = 0,
    TIMEOUT = 1,
    USER_DISMISSED = 2
  };
}
