/*
 * Data holder naming a single authentication method by its AuthenticationMethodType.
 */
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Infrastructure.Api.Models
{
    internal class AuthenticationMethod
    {
        public AuthenticationMethodType Method { get; set; }
    }
}
