using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;
using CalsaTra.ServiceContracts.MfaShared;

namespace CalsaTra.ServiceContracts.LoginFlow.AppMessages
{
    /// <summary>
    /// Hands the service the multi-factor code the user entered to finish signing in.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class LoginMfaCmd : IAppCommand
    {
        public string OrganizationId { get; set; }
        public string VerificationCode { get; set; }
        public MfaType MfaType { get; set; }
    }
}
