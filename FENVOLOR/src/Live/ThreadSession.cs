using System;

using Microsoft.Xna.Framework;

namespace FENVOLOR.Live
{
    public class OperationCompletedEventArgs : EventArgs
    {
        public OperationCompletedEventArgs(IAsyncResult asyncResult)
        {
            AsyncResult = asyncResult;
        }

        public IAsyncResult AsyncResult { get; private set; }
    }

    /// <summary>
    /// Watches an asynchronous LIVE operation and raises OperationCompleted once it completes.
    /// </summary>
    public class ThreadSession
    {
        public event EventHandler<OperationCompletedEventArgs> OperationCompleted;

        IAsyncResult asyncResult;
        bool hasCompleted = false;

        public ThreadSession(IAsyncResult asyncResult)
        {
            this.asyncResult = asyncResult;
        }

        /// <summary>
        /// Polled each frame; the event fires on the first update that sees the result completed.
        /// </summary>
        public void Update(Game game)
        {
            if (hasCompleted || !asyncResult.IsCompleted)
                return;

            hasCompleted = true;

            if (OperationCompleted != null)
                OperationCompleted(this, new OperationCompletedEventArgs(asyncResult));
        }
    }
}
