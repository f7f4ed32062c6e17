/*
 * Event argument types that carry text: a failure message for comm errors and the received
 * character data for receive events.
 */
using System;

namespace AlleLix

{
    public class CommFailEventArgs : System.EventArgs
    {
        public string Message;
        public CommFailEventArgs(string ss)
        {
            Message = ss;
        }
    }

    public class CommRecvEventArgs : System.EventArgs
    {
        public String msg;
        public CommRecvEventArgs(String ss)
        {
            msg = ss;
        }
    }

}
