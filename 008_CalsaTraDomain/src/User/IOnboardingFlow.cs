using System.Threading.Tasks;

namespace CalsaTra.Domain.User
{
    public interface IOnboardingFlow
    {
        /// <summary>
        /// True once the user has agreed to what the organisation requires, false if declined.
        /// </summary>
        Task<bool> Agree();
    }
}
