using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.User.AppMessages
{
    /// <summary>
    /// Base of the onboarding answers the app sends; carries whether the user agreed.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public abstract class CompleteOnboardingStepCmdBase : IAppCommand
    {
        public bool IsAgreedTo { get; set; }
    }
}
