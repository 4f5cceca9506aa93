/*
 * Domain exception that keeps the raw content that failed to deserialize and appends it to its
 * ToString text.
 */
using System;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Domain.Exceptions
{
    public class FailedDeserializeException : DomainException
    {
        /// <summary>
        /// The base gets an empty log lambda, and the caller's logAction runs last, so it receives
        /// this exception with InitialContent already set.
        /// </summary>
        public FailedDeserializeException(string message, string initialContent, Action<string, Exception> logAction) : base(message, (s, e) => { })
        {
            InitialContent = initialContent;
            logAction(message, this);
        }

        public FailedDeserializeException(string message, Exception innerException, string initialContent, Action<string, Exception> logAction) : base(message, innerException, (s, e) => { })
        {
            InitialContent = initialContent;
            logAction(message, this);
        }

        public string InitialContent { get; }

        private string _toString;

        /// <summary>
        /// Built on the first call and cached, so later calls return the same text even if base
        /// output would differ.
        /// </summary>
        public override string ToString()
        {
            return _toString ?? (_toString = $"-->{base.ToString()}\n-->InitialContent: {InitialContent}");
        }
    }
}
