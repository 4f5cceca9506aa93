using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.LoginFlow.AppMessages
{
    /// <summary>
    /// Asks the service to sign the user in to the organization with user name and password.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class LoginCmd : IAppCommand
    {
        public string OrganizationId { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// The password protected with the key of this pipe connection; the service unprotects it.
        /// </summary>
        public byte[] ProtectedPasswordBytes { get; set; }
    }
}
