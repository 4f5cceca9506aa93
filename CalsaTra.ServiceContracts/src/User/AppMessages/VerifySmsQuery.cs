using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.User.AppMessages
{
    /// <summary>
    /// Checks the SMS code entered during multi-factor setup; the reply is a list of strings.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class VerifySmsQuery : IAppQueryRequest<List<string>>
    {
        public string VerificationCode { get; set; }
    }
}
