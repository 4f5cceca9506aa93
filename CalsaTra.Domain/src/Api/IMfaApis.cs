using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Api
{
    /// <summary>
    /// Fetches the signed-in user's second-factor methods and whether each is enabled.
    /// </summary>
    public interface IMfaConfigurationApi
    {
        Task<Expiring<List<MfaConfigurationItem>>> GetMfaConfiguration(CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Sets up an authenticator app as a second factor: gets a secret, then verifies a code.
    /// </summary>
    public interface IMfaEnableTotpApi
    {
        Task<string> GetTotpSecret(CancellationToken cancellationToken = default);
        Task<List<string>> VerifyTotp(string totpSecret, string verificationCode, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Sets up SMS as a second factor: sends a code to the phone number, then verifies it.
    /// </summary>
    public interface IMfaEnableSmsApi
    {
        Task GetSmsCode(string phoneNumber, CancellationToken cancellationToken = default);
        Task<List<string>> VerifySms(string verificationCode, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Turns off a second-factor method, confirmed by a verification code.
    /// </summary>
    public interface IMfaDisableApi
    {
        Task DisableMfaMethod(MfaType mfaType, string verificationCode, VerificationType verificationType);
    }
}
