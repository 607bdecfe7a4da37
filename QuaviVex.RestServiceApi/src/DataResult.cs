using System;
using System.Collections.Generic;

namespace QuaviVex.RestServiceApi.Result
{
    /// <summary>
    /// The errors of one request; HasErrors is true once any was recorded.
    /// </summary>
    public class ErrorHelper
    {
        public List<ErrorDescriber> Errors { get; } = new List<ErrorDescriber>();
        public bool HasErrors => Errors.Count > 0;
    }

    public class ErrorDescriber
    {
        public Exception Exception { get; }

        public ErrorDescriber(Exception exception)
        {
            Exception = exception;
        }
    }

    /// <summary>
    /// The body of a response, as text or deserialized, with the errors met on the way.
    /// </summary>
    public class DataResult<T> : ErrorHelper
    {
        public T Target { get; set; }
    }
}
