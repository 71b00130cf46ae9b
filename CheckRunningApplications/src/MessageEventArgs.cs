/*
 * Carries one text message from BentleyApplicationSearch to its log subscriber.
 */
using System;

namespace CheckRunningApplications
{
    public class MessageEventArgs : EventArgs
    {
        public string Message;

        public MessageEventArgs(string message)
        {
            Message = message;
        }
    }
}
