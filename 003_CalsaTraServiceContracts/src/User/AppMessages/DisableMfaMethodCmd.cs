using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;
using CalsaTra.ServiceContracts.MfaShared;

namespace CalsaTra.ServiceContracts.User.AppMessages
{
    [ExcludeFromCodeCoverage]
    public class DisableMfaMethodCmd : IAppCommand
    {
        public MfaType MfaType { get; set; }
        public string VerificationCode { get; set; }
        public VerificationType VerificationType { get; set; }
    }
}
