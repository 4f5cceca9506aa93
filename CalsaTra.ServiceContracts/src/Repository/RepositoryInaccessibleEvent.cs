using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Repository
{
    /// <summary>
    /// Tells the app the service cannot access its data files; carries their names.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class RepositoryInaccessibleEvent : IServiceMessage
    {
        public string FullFileNames { get; set; }
    }
}
