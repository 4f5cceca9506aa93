using System.Diagnostics.CodeAnalysis;

namespace CalsaTra.ServiceContracts.User.AppMessages
{
    [ExcludeFromCodeCoverage]
    public class CompleteTosCmd : CompleteOnboardingStepCmdBase
    {
    }
}
