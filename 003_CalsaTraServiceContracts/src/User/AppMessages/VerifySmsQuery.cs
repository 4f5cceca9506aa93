using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.User.AppMessages
{
    [ExcludeFromCodeCoverage]
    public class VerifySmsQuery : IAppQueryRequest<List<string>>
    {
        public string VerificationCode { get; set; }
    }
}
