using System.Diagnostics.CodeAnalysis;

namespace CalsaTra.ServiceContracts.User.AppMessages
{
    /// <summary>
    /// Hands the service the user's answer to the terms of service.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CompleteTosCmd : CompleteOnboardingStepCmdBase
    {
    }
}
