using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Repository
{
    [ExcludeFromCodeCoverage]
    public class RepositoryInaccessibleEvent : IServiceMessage
    {
        public string FullFileNames { get; set; }
    }
}
