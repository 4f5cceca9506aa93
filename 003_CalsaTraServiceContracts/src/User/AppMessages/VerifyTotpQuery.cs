using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.User.AppMessages
{
    [ExcludeFromCodeCoverage]
    public class VerifyTotpQuery : IAppQueryRequest<List<string>>
    {
        public string TotpSecret { get; set; }
        public string VerificationCode { get; set; }
    }
}
