using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Api
{
    public interface IMfaConfigurationApi
    {
        Task<Expiring<List<MfaConfigurationItem>>> GetMfaConfiguration(CancellationToken cancellationToken = default);
    }

    public interface IMfaEnableTotpApi
    {
        Task<string> GetTotpSecret(CancellationToken cancellationToken = default);
        Task<List<string>> VerifyTotp(string totpSecret, string verificationCode, CancellationToken cancellationToken = default);
    }

    public interface IMfaEnableSmsApi
    {
        Task GetSmsCode(string phoneNumber, CancellationToken cancellationToken = default);
        Task<List<string>> VerifySms(string verificationCode, CancellationToken cancellationToken = default);
    }

    public interface IMfaDisableApi
    {
        Task DisableMfaMethod(MfaType mfaType, string verificationCode, VerificationType verificationType);
    }
}
