using System.Collections.Generic;
using System.Linq;

namespace CalsaTra.Infrastructure.Api.Mappers
{
    /// <summary>
    /// Turns the wire MFA configuration into the domain one; the phone number, when a method has
    /// one, is the masked one the API sends.
    /// </summary>
    public static class MfaConfigurationMapper
    {
        public static List<CalsaTra.Domain.Api.Models.MfaConfigurationItem> Map(List<Models.MfaConfigurationItem> items) =>
            items?.Select(i => new CalsaTra.Domain.Api.Models.MfaConfigurationItem
            {
                Enabled = i.Enabled,
                Method = i.Method,
                MaskedPhoneNumber = i.Configuration?.PhoneNo
            }).ToList() ?? new List<CalsaTra.Domain.Api.Models.MfaConfigurationItem>();
    }
}
