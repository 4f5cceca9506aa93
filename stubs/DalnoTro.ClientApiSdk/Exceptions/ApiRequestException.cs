// Stand-in for the maker's DalnoTro.ClientApiSdk library: only the members this repository calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalnoTro.ClientApiSdk.Exceptions.Base
{
    /// <summary>
    /// A response with an error status. The error body is a JSON object
    /// {"code": int, "message": string, ...}; "code" and "message" fill ErrorCode and
    /// ErrorMessages, every other plain value lands in AdditionalInfo (for example "2fa_token").
    /// A body that is not JSON becomes the only error message.
    /// </summary>
    public class ApiRequestException : Exception
    {
        public ApiRequestException(HttpStatusCode statusCode, int? errorCode, IReadOnlyList<string> errorMessages,
            Dictionary<string, string> additionalInfo, Uri requestUri)
            : base($"{requestUri?.AbsolutePath} returned {(int)statusCode} {statusCode}: {string.Join("; ", errorMessages)}")
        {
            StatusCode = statusCode;
            ErrorCode = errorCode;
            ErrorMessages = errorMessages;
            AdditionalInfo = additionalInfo;
            RequestUri = requestUri;
        }

        public HttpStatusCode StatusCode { get; }

        public int? ErrorCode { get; }

        public IReadOnlyList<string> ErrorMessages { get; }

        public Dictionary<string, string> AdditionalInfo { get; }

        public Uri RequestUri { get; }

        internal static async Task<ApiRequestException> FromResponse(HttpResponseMessage response, bool isTokensRefresh = false)
        {
            var body = response.Content == null ? string.Empty : await response.Content.ReadAsStringAsync();
            int? errorCode = null;
            var messages = new List<string>();
            var additionalInfo = new Dictionary<string, string>();
            try
            {
                if (JToken.Parse(body) is JObject json)
                {
                    foreach (var property in json.Properties())
                    {
                        if (property.Name == "code" && property.Value.Type == JTokenType.Integer)
                        {
                            errorCode = property.Value.Value<int>();
                        }
                        else if (property.Name == "message" && property.Value.Type == JTokenType.String)
                        {
                            messages.Add(property.Value.Value<string>());
                        }
                        else if (property.Value is JValue value)
                        {
                            additionalInfo[property.Name] = Convert.ToString(value.Value, CultureInfo.InvariantCulture);
                        }
                    }
                }
            }
            catch (JsonException) when (body.Length > 0)
            {
                messages.Add(body);
            }
            catch (JsonException)
            {
            }

            var requestUri = response.RequestMessage?.RequestUri;
            var status = response.StatusCode;
            return isTokensRefresh && status is HttpStatusCode.BadRequest or HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden
                ? new Exceptions.InvalidRefreshTokenException(status, errorCode, messages, additionalInfo, requestUri)
                : new ApiRequestException(status, errorCode, messages, additionalInfo, requestUri);
        }
    }
}

namespace DalnoTro.ClientApiSdk.Exceptions
{
    /// <summary>
    /// The auth host refused to renew the tokens: the user has to sign in again.
    /// </summary>
    public class InvalidRefreshTokenException : Base.ApiRequestException
    {
        public InvalidRefreshTokenException(HttpStatusCode statusCode, int? errorCode, IReadOnlyList<string> errorMessages,
            Dictionary<string, string> additionalInfo, Uri requestUri)
            : base(statusCode, errorCode, errorMessages, additionalInfo, requestUri)
        {
        }
    }
}
