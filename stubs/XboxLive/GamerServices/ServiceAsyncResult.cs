// Stand-in helper for the GamerServices and Net Begin*/End* calls (Xbox LIVE services, not available here):
// the work is done at once, and the result reads complete once the service's latency has passed (none for profiles).
using System;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
    internal class ServiceAsyncResult : IAsyncResult
    {
        readonly DateTime readyAt;

        internal ServiceAsyncResult(object asyncState, object value)
            : this(asyncState, value, TimeSpan.Zero)
        {
        }

        internal ServiceAsyncResult(object asyncState, object value, TimeSpan latency)
        {
            AsyncState = asyncState;
            Value = value;
            readyAt = DateTime.UtcNow + latency;
        }

        /// <summary>
        /// What the End call returns.
        /// </summary>
        internal object Value { get; }

        public object AsyncState { get; }

        public WaitHandle AsyncWaitHandle
        {
            get { return new ManualResetEvent(IsCompleted); }
        }

        public bool CompletedSynchronously
        {
            get { return IsCompleted; }
        }

        public bool IsCompleted
        {
            get { return DateTime.UtcNow >= readyAt; }
        }
    }
}
