/*
 * Extends a notification message with a transfer state and an exit status. Either constructor
 * copies the id, timeout, display type and icon color, taken from an existing message or from
 * separate arguments, and then sets the two added fields.
 */
using System;

namespace RaldeLia
{
    public class NotifyMsgExtended : NotifyMsg
    {
        public TransState State { get; set; }
        public ExitStatus ExitCode { get; set; }

        public NotifyMsgExtended(NotifyMsg message, TransState state, ExitStatus exitcode)
        {
            Id = message.Id;
            Timeout = message.Timeout;
            Type = message.Type;
            IconColor = message.IconColor;
            State = state;
            ExitCode = exitcode;
        }

        public NotifyMsgExtended(int id, DisplayType type, string msg, uint timeout, string color, TransState state,
            ExitStatus exitcode)
        {
            Id = id;
            Timeout = timeout;
            Type = type;
            IconColor = color;
            State = state;
            ExitCode = exitcode;
        }
    }
}
