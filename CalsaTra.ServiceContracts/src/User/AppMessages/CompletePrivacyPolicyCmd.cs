using System.Diagnostics.CodeAnalysis;

namespace CalsaTra.ServiceContracts.User.AppMessages
{
    /// <summary>
    /// Hands the service the user's answer to the privacy policy.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CompletePrivacyPolicyCmd : CompleteOnboardingStepCmdBase
    {
    }
}
