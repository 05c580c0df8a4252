/*
 * Delegate matching the completion handlers DemoForm attaches to each popup.
 */
namespace RaldeLia
{
  public delegate void DisplayCompletedEventHandler(object source, DisplayCompletedEventArgs e);

}
