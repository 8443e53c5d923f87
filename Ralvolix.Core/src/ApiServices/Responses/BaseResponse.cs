/*
 * Common status and error fields shared by API responses.
 */
using System;
using System.Net;
using Ralvolix.Core.ApiServices.Extensions;

namespace Ralvolix.Core.ApiServices.Responses
{
    public abstract class BaseResponse
    {
        public HttpStatusCode StatusCode { get; set; }

        public string ErrorMessage { get; set; }

        public Exception Exception { get; set; }

        /// <summary>
        /// Prefers a non-blank ErrorMessage, then the exception's message, else an empty string.
        /// </summary>
        public string Error
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(ErrorMessage))
                {
                    return ErrorMessage;
                }
                else if (Exception != null)
                {
                    return Exception.Message;
                }
                else return string.Empty;
            }
        }

        /// <summary>
        /// StatusCode defaults to 0, outside 200–299, so a response built with only an Exception
        /// counts as an error even when its message is blank.
        /// </summary>
        public bool IsError => !string.IsNullOrWhiteSpace(Error) || !StatusCode.IsSuccessStatusCode();

        public string ErrorCode { get; set; }
    }
}
