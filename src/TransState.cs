/*
 * States a message passes through, as reported to the queue inspector.
 */
namespace RaldeLia
{
  public enum TransState : ushort
  {
    UNKNOWN = 0,
    QUEUED = 1,
    DISPLAYING = 2,
    REMOVED = 3
  }
}
