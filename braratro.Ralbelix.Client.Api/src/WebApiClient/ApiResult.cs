/*
 * Holds one web API call's outcome: a success flag, an HTTP status code, a typed result and
 * optional error text.
 */
using System.Net;

namespace braratro.Ralbelix.Client.Api.WebApiClient
{
    public class ApiResult<T>
    {
        public bool Status;
        public HttpStatusCode StatusCode;
        public string Error;
        public string ErrorMessage;
        public T Result;
        
        /// <summary>
        /// Sets only the flag, code and result, so Error and ErrorMessage stay null until a caller
        /// assigns them.
        /// </summary>
        public ApiResult(bool status, HttpStatusCode statusCode, T result)
        {
            Status = status;
            StatusCode = statusCode;
            Result = result;
        }
    }
}
