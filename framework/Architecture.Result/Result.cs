/*
 * Result types for operations. Result is abstract, and Failure is always the opposite of Success.
 * ErrorResult is always a failure and carries a message and optional details. OKResult is always a
 * success, and its generic form carries Data. Error holds only an inner message and is not a
 * Result.
 */
namespace Architecture.Result
{
    public abstract class Result
    {
        public abstract bool Success { get; }
        public bool Failure => !Success;
    }

    public class ErrorResult : Result
    {
        public string Message { get; set; }
        public string Details { get; set; }

        /// <summary>
        /// Details defaults to the empty string, not null.
        /// </summary>
        public ErrorResult(string message, string details = "")
        {
            Message = message;
            Details = details;
        }

        public override bool Success => false;
    }

    public class OKResult : Result
    {
        public override bool Success => true;
    }

    public class OKResult<T> : OKResult
    {
        public T Data { get; set; }

        public OKResult()
        {
        }

        public OKResult(T data)
        {
            Data = data;
        }
    }

    public class Error
    {
        public string InnerMessage { get; set; }

        public Error()
        {
        }

        public Error(string innerMessage)
        {
            InnerMessage = innerMessage;
        }
    }
}
