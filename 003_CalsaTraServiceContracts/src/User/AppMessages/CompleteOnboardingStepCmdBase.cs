using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.User.AppMessages
{
    [ExcludeFromCodeCoverage]
    public abstract class CompleteOnboardingStepCmdBase : IAppCommand
    {
        public bool IsAgreedTo { get; set; }
    }
}
