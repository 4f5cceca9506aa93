using System.Threading.Tasks;

namespace CalsaTra.Domain.User
{
    /// <summary>
    /// Sends the user a one-time verification code.
    /// </summary>
    public interface IUserVerification
    {
        /// <summary>
        /// Returns the seconds to wait before another code may be requested.
        /// </summary>
        Task<int> SendVerificationCode();
    }
}
