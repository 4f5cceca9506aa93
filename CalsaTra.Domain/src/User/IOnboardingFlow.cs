using System.Threading.Tasks;

namespace CalsaTra.Domain.User
{
    /// <summary>
    /// Takes the user through the consents the organisation requires.
    /// </summary>
    public interface IOnboardingFlow
    {
        /// <summary>
        /// True once the user has agreed to what the organisation requires, false if declined.
        /// </summary>
        Task<bool> Agree();
    }
}
