using System.Collections.Generic;
using CalsaTra.Domain2.MfaShared;

namespace CalsaTra.Mfa.Enable.Events;

/// <summary>
/// The recovery codes the service returned once the code for the new sign-in method was verified.
/// </summary>
public class RecoveryCodesReceivedEvent
{
    public RecoveryCodesReceivedEvent(MfaType mfaType, List<string> recoveryCodes)
    {
        MfaType = mfaType;
        RecoveryCodes = recoveryCodes;
    }

    public MfaType MfaType { get; }
    public List<string> RecoveryCodes { get; }
}
