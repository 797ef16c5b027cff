using System;

namespace PLMPerformanceAnalytics
{

    /// <summary>
    /// Thrown when a named-pipe connection to the RPC service is not established within its
    /// timeout.
    /// </summary>
    public class RpcConnectionTimeoutException : TimeoutException
    {

        public RpcConnectionTimeoutException()
        {
        }

        public RpcConnectionTimeoutException(string message) : base(message)
        {
        }
    }
}
