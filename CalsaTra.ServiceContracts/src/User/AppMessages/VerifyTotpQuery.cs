using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.User.AppMessages
{
    /// <summary>
    /// Checks the code entered for the TOTP secret during multi-factor setup; the reply is a
    /// list of strings.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class VerifyTotpQuery : IAppQueryRequest<List<string>>
    {
        public string TotpSecret { get; set; }
        public string VerificationCode { get; set; }
    }
}
