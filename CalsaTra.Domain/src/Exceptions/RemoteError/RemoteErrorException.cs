/*
 * Exceptions for error responses whose error details were read from the reply, all deriving from
 * the abstract RemoteErrorException except UnexpectedApiExceptionTypeException. Each concrete
 * subclass only forwards its arguments. A few add a token property that the caller supplies.
 * RemoteErrorException stores ErrorCode, builds the full ToString text once in its constructor
 * from the response code, error code, error message and additional info, and then calls the
 * caller's log action. The base DomainException gets an empty log lambda instead. The log action
 * therefore sees a fully set up exception, including its final ToString output.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Domain.Exceptions.RemoteError
{
    // HTTP 500 - successfully got error message from received response
    public class DefaultRemoteException : RemoteErrorException
    {
        /// <summary>
        /// Forwards every argument to RemoteErrorException without an inner exception.
        /// </summary>
        public DefaultRemoteException(string message, int? responseCode, int? errorCode, string errorMessage, Dictionary<string, string> additionalInfo, Action<string, Exception> logAction) : base(message, responseCode, errorCode, errorMessage, additionalInfo, logAction)
        {
        }
    }

    // HTTP 422
    public class InvalidVerificationCodeException : RemoteErrorException
    {
        /// <summary>
        /// Without inner exception; the base builds the text and logs.
        /// </summary>
        public InvalidVerificationCodeException(string message, int? responseCode, int? errorCode, string errorMessage, Dictionary<string, string> additionalInfo, Action<string, Exception> logAction) : base(message, responseCode, errorCode, errorMessage, additionalInfo, logAction)
        {
        }

        /// <summary>
        /// Same as the overload above but also keeps ex as the inner exception.
        /// </summary>
        public InvalidVerificationCodeException(string message, Exception ex, int? responseCode, int? errorCode, string errorMessage, Dictionary<string, string> additionalInfo, Action<string, Exception> logAction) : base(message, ex, responseCode, errorCode, errorMessage, additionalInfo, logAction)
        {
        }
    }

    // HTTP 500 - successfully got error message from received response
    public abstract class RemoteErrorException : DomainException
    {
        /// <summary>
        /// The steps run in this order: set ErrorCode, build the cached text, then log. That order
        /// means logAction can read both from the finished exception.
        /// </summary>
        protected RemoteErrorException(string message, Exception ex, int? responseCode, int? errorCode, string errorMessage, Dictionary<string, string> additionalInfo, Action<string, Exception> logAction) : base(message, ex, (s, e) => { })
        {
            ErrorCode = errorCode;
            _toString = ToString(responseCode, errorCode, errorMessage, additionalInfo);
            logAction(message, this);
        }

        /// <summary>
        /// Same sequence as the overload with an inner exception, but base gets only the message.
        /// </summary>
        protected RemoteErrorException(string message, int? responseCode, int? errorCode, string errorMessage, Dictionary<string, string> additionalInfo, Action<string, Exception> logAction) : base(message, (s, e) => { })
        {
            ErrorCode = errorCode;
            _toString = ToString(responseCode, errorCode, errorMessage, additionalInfo);
            logAction(message, this);
        }

        /// <summary>
        /// Exposes only the numeric error code; the response code and error message survive only
        /// inside the ToString text.
        /// </summary>
        public int? ErrorCode { get; }

        /// <summary>
        /// Assigned once during construction and never changed, so ToString costs nothing after the
        /// constructor.
        /// </summary>
        private readonly string _toString;

        /// <summary>
        /// Returns the text captured at construction time instead of building it again on each
        /// call.
        /// </summary>
        public override string ToString()
        {
            return _toString;
        }

        /// <summary>
        /// Private overload with parameters, called only from the constructors; it does not recurse
        /// into the override.
        /// </summary>
        private string ToString(int? responseCode, int? errorCode, string errorMessage, Dictionary<string, string> additionalInfo)
        {
            var stringBuilder = new StringBuilder("-->");
            // Calls DomainException's ToString, so the base text comes first after the leading
            // arrow.
            stringBuilder.AppendLine(base.ToString());
            // A null response or error code gives an empty value, e.g. "-->ResponseCode: " with
            // nothing after it.
            stringBuilder.AppendLine($"-->ResponseCode: {responseCode}");
            stringBuilder.AppendLine($"-->ErrorCode: {errorCode}");
            stringBuilder.AppendLine($"-->ErrorMessage: {errorMessage}");
            // A null or empty dictionary fails this lifted comparison, so the AdditionalInfo
            // section is left out entirely.
            if (additionalInfo?.Count > 0)
            {
                stringBuilder.AppendLine("-->AdditionalInfo: ");
                foreach (var kv in additionalInfo)
                {
                    // Each entry goes on its own indented line, e.g. key "a" with value "b"
                    // becomes "   a: b".
                    stringBuilder.AppendLine("   " + kv.Key + ": " + kv.Value);
                }
            }
            return stringBuilder.ToString();
        }
    }

    /// <summary>
    /// Forwards every argument to RemoteErrorException and adds no extra data.
    /// </summary>
    public class DeviceLimitReachedException : RemoteErrorException
    {
        public DeviceLimitReachedException(string message, int? responseCode, int? errorCode, string errorMessage, Dictionary<string, string> additionalInfo, Action<string, Exception> logAction) : base(message, responseCode, errorCode, errorMessage, additionalInfo, logAction)
        {
        }
    }

    public class ConnectionDataNotFoundException : RemoteErrorException
    {
        /// <summary>
        /// Forwards unchanged; no inner-exception overload exists for this type.
        /// </summary>
        public ConnectionDataNotFoundException(string message, int? responseCode, int? errorCode, string errorMessage, Dictionary<string, string> additionalInfo, Action<string, Exception> logAction) : base(message, responseCode, errorCode, errorMessage, additionalInfo, logAction)
        {
        }
    }

    public class InvalidMultiFactorSetupTokenException : RemoteErrorException
    {
        /// <summary>
        /// Forwards unchanged to the base without an inner exception.
        /// </summary>
        public InvalidMultiFactorSetupTokenException(string message, int? responseCode, int? errorCode, string errorMessage, Dictionary<string, string> additionalInfo, Action<string, Exception> logAction) : base(message, responseCode, errorCode, errorMessage, additionalInfo, logAction)
        {
        }
    }

    public class InvalidPhoneNumberException : RemoteErrorException
    {
        public InvalidPhoneNumberException(string message, int? responseCode, int? errorCode, string errorMessage, Dictionary<string, string> additionalInfo, Action<string, Exception> logAction) : base(message, responseCode, errorCode, errorMessage, additionalInfo, logAction)
        {
        }

        /// <summary>
        /// Overload that also keeps ex as the inner exception.
        /// </summary>
        public InvalidPhoneNumberException(string message, Exception ex, int? responseCode, int? errorCode, string errorMessage, Dictionary<string, string> additionalInfo, Action<string, Exception> logAction) : base(message, ex, responseCode, errorCode, errorMessage, additionalInfo, logAction)
        {
        }
    }

    public class MustEnterMfaException : RemoteErrorException
    {
        /// <summary>
        /// mfaToken is not part of the ToString text; it is only reachable through MfaToken.
        /// </summary>
        public MustEnterMfaException(string message, string mfaToken, int? responseCode, int? errorCode, string errorMessage, Dictionary<string, string> additionalInfo, Action<string, Exception> logAction) : base(message, responseCode, errorCode, errorMessage, additionalInfo, logAction)
        {
            // Set after the base constructor has already logged, so the log action sees MfaToken
            // as null.
            MfaToken = mfaToken;
        }

        public string MfaToken { get; }
    }

    public class MustSetupMfaException : RemoteErrorException
    {
        /// <summary>
        /// mfaSetupToken is stored only in MfaSetupToken and is left out of the ToString text.
        /// </summary>
        public MustSetupMfaException(string message, string mfaSetupToken, int? responseCode, int? errorCode, string errorMessage, Dictionary<string, string> additionalInfo, Action<string, Exception> logAction) : base(message, responseCode, errorCode, errorMessage, additionalInfo, logAction)
        {
            // Assigned after the base has logged, so the log action cannot see this token.
            MfaSetupToken = mfaSetupToken;
        }

        public string MfaSetupToken { get; }
    }

    /// <summary>
    /// Derives directly from DomainException, not RemoteErrorException, so it has no ErrorCode and
    /// no cached text.
    /// </summary>
    public class UnexpectedApiExceptionTypeException : DomainException
    {
        public UnexpectedApiExceptionTypeException(string message, Exception innerException, Action<string, Exception> logAction) : base(message, innerException, logAction)
        {
        }
    }
}
