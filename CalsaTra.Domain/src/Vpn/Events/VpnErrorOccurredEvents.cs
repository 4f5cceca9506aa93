/*
 * Three error events that share the VpnErrorOccurredEvent base. They tell authentication,
 * certificate and other failures apart, and each passes the optional connection-attempt info on to
 * the base.
 */
using System;
using DalnoTro.Utils;
using CalsaTra.Domain.Vpn.Models;

namespace CalsaTra.Domain.Vpn.Events
{
    public class VpnAuthenticationErrorOccurredEvent : VpnErrorOccurredEvent
    {
        public VpnAuthenticationErrorOccurredEvent(Option<ConnectionAttemptInfo> connectionAttemptInfo)
            : base(connectionAttemptInfo)
        {
        }
    }

    public class VpnCertificateErrorOccurredEvent : VpnErrorOccurredEvent
    {
        public VpnCertificateErrorOccurredEvent(Option<ConnectionAttemptInfo> connectionAttemptInfo)
            : base(connectionAttemptInfo)
        {
        }
    }
    
    public class VpnOtherErrorOccurredEvent : VpnErrorOccurredEvent
    {
        /// <summary>
        /// errorCode may be null when no numeric code exists. A null errorMsg throws
        /// ArgumentNullException, so ErrorMsg is never null.
        /// </summary>
        public VpnOtherErrorOccurredEvent(Option<ConnectionAttemptInfo> connectionAttemptInfo, int? errorCode, string errorMsg)
            : base(connectionAttemptInfo)
        {
            ErrorCode = errorCode;
            ErrorMsg = errorMsg ?? throw new ArgumentNullException(nameof(errorMsg));
        }
        
        public int? ErrorCode { get; }
        public string ErrorMsg { get; }
    }
}
