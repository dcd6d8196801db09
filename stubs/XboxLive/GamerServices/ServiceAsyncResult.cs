// Stand-in helper for the GamerServices Begin*/End* calls (Xbox LIVE services, not available here): a result that is complete at once.
using System;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
    internal class CompletedAsyncResult : IAsyncResult
    {
        internal CompletedAsyncResult(object asyncState, object value)
        {
            AsyncState = asyncState;
            Value = value;
        }

        /// <summary>
        /// What the End call returns.
        /// </summary>
        internal object Value { get; }

        public object AsyncState { get; }

        public WaitHandle AsyncWaitHandle
        {
            get { return new ManualResetEvent(true); }
        }

        public bool CompletedSynchronously
        {
            get { return true; }
        }

        public bool IsCompleted
        {
            get { return true; }
        }
    }
}
