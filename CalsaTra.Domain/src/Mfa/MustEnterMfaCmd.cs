/*
 * Command carrying the MFA methods the user may use, stored as given without copying or null
 * checking.
 */
using System.Collections.Generic;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Mfa
{
    public class MustEnterMfaCmd
    {
        public MustEnterMfaCmd(IEnumerable<MfaConfigurationItem> supportedMfa)
        {
            SupportedMfaList = supportedMfa;
        }

        public IEnumerable<MfaConfigurationItem> SupportedMfaList { get; }
    }
}
