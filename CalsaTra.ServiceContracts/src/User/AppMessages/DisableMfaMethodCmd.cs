using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;
using CalsaTra.ServiceContracts.MfaShared;

namespace CalsaTra.ServiceContracts.User.AppMessages
{
    /// <summary>
    /// Asks the service to turn off a multi-factor method, verified with an email code or password.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class DisableMfaMethodCmd : IAppCommand
    {
        public MfaType MfaType { get; set; }
        public string VerificationCode { get; set; }
        public VerificationType VerificationType { get; set; }
    }
}
