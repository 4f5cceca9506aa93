/*
 * One MFA method entry: whether it is enabled, which MfaType it is, and a configuration that
 * carries only a phone number string.
 */
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Infrastructure.Api.Models
{
    public class MfaConfigurationItem
    {
        public bool Enabled { get; set; }
        public MfaType Method { get; set; }
        public MfaTypeConfiguration Configuration { get; set; }
    }

    public class MfaTypeConfiguration
    {
        public string PhoneNo { get; set; }
    }
}
