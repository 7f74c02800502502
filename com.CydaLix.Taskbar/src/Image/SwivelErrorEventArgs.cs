using System;

namespace com.CydaLix.Taskbar.Image
{
    /// <summary>
    /// One failed image download: its exception and an ID made for that failure.
    /// </summary>
    public class SwivelErrorEventArgs : EventArgs
    {
        private readonly Exception exception;

        public SwivelErrorEventArgs(Exception exception)
        {
            this.exception = exception;
            EventID = Guid.NewGuid();
        }

        public Guid EventID { get; private set; }

        public Exception GetException()
        {
            return exception;
        }

        public bool SameEvent(Guid eventId)
        {
            return EventID == eventId;
        }
    }
}
