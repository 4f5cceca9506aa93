/*
 * Command carrying the supported MFA configuration items, stored by reference without copying.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using CalsaTra.Domain2.MfaShared;

namespace CalsaTra.Domain2.LoginFlow;

public class MustEnterMfaCmd
{
    public MustEnterMfaCmd(IEnumerable<MfaConfigurationItem> supportedMfa)
    {
        SupportedMfaList = supportedMfa;
    }
        
    [NotNull] public IEnumerable<MfaConfigurationItem> SupportedMfaList { get; }
}
