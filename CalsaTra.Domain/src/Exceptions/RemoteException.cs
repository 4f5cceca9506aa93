/*
 * Exceptions for remote replies whose body could not be interpreted; they record the raw response
 * body instead of parsed error fields. UnparsedRemoteException builds its ToString text once in
 * the constructor and then calls the caller's log action, while the base DomainException gets an
 * empty lambda. InternalServerException only forwards its arguments.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Domain.Exceptions
{
    // HTTP 500
    public class InternalServerException : UnparsedRemoteException
    {
        public InternalServerException(string message, Exception innerException, int responseCode, string responseBody, Dictionary<string, string> additionalInfo, Action<string, Exception> logAction)
            : base(message, innerException, responseCode, responseBody, additionalInfo, logAction)
        {
        }
    }

    // HTTP 500 - received something we don't understand on respone body
    public class UnparsedRemoteException : DomainException
    {
        /// <summary>
        /// The text is built before logAction runs, so the log already shows the response code and
        /// body.
        /// </summary>
        public UnparsedRemoteException(string message, int responseCode, string responseBody, Dictionary<string, string> additionalInfo, Action<string, Exception> logAction) : base(message, (s, e) => { })
        {
            _toString = ToString(responseCode, responseBody, additionalInfo);
            logAction(message, this);
        }

        /// <summary>
        /// Same as above, with the inner exception also passed to the base.
        /// </summary>
        public UnparsedRemoteException(string message, Exception innerException, int responseCode, string responseBody, Dictionary<string, string> additionalInfo, Action<string, Exception> logAction) : base(message, innerException, (s, e) => { })
        {
            _toString = ToString(responseCode, responseBody, additionalInfo);
            logAction(message, this);
        }

        private readonly string _toString;

        public override string ToString()
        {
            return _toString;
        }

        /// <summary>
        /// Output looks like "--&gt;" plus the base text, then "--&gt;ResponseCode: 500" and
        /// "--&gt;ResponseBody: …".
        /// </summary>
        private string ToString(int responseCode, string responseBody, Dictionary<string, string> additionalInfo)
        {
            var stringBuilder = new StringBuilder("-->");
            stringBuilder.AppendLine(base.ToString());
            stringBuilder.AppendLine($"-->ResponseCode: {responseCode}");
            stringBuilder.AppendLine($"-->ResponseBody: {responseBody}");
            // A null or empty dictionary leaves out the AdditionalInfo lines.
            if (additionalInfo?.Count > 0)
            {
                stringBuilder.AppendLine("-->AdditionalInfo: ");
                foreach (var kv in additionalInfo)
                {
                    stringBuilder.AppendLine("   " + kv.Key + ": " + kv.Value);
                }
            }
            return stringBuilder.ToString();
        }
    }
}
