/*
 * Result wrapper for library calls, an EventArgs so it can travel as event arguments, with its
 * codes 0 success, 1 exception, 2 error.
 */
using System;

namespace QuaviVex.PushNotificationLib
{
    public class DataResult<T> : EventArgs
    {
        public T Data { get; set; }
        public int StatusCode { get; set; }
        public string Message { get; set; }
    }

    public class StatusCode
    {
        public static readonly int Success = 0;
        public static readonly int Exception = 1;
        public static readonly int Error  = 2;

    }
}
