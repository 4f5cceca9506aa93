/*
 * Limits requests for verification codes. The last local send time is read from the user
 * repository. Within the 60-second cooldown the method returns the seconds left without calling
 * the API. Otherwise it sends, records the current time and returns the full cooldown.
 */
using System;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Repository;

namespace CalsaTra.Domain.User
{
    /// <summary>
    /// When nothing is stored, the fallback object holds DateTime's default value, so the elapsed
    /// time is far over the cooldown.
    /// </summary>
    public class UserVerificationDbData
    {
        public DateTime LocalLastSentAt { get; set; }
    }
    
    public class UserVerification : IUserVerification
    {
        private readonly IUserVerificationApi _userVerificationApi;
        private readonly IUserSettingsAndCacheRepository _userRepository;
        private readonly IDateTime _dateTime;

        public UserVerification(IUserVerificationApi userVerificationApi, IUserSettingsAndCacheRepository userRepository, IDateTime dateTime)
        {
            _userVerificationApi = userVerificationApi;
            _userRepository = userRepository;
            _dateTime = dateTime;
        }

        private const int VerificationRequestCooldownSeconds = 60;
        
        /// <summary>
        /// For example, a code sent 45.7 seconds ago gives 60 - 45 = 15 and makes no API call.
        /// </summary>
        public async Task<int> SendVerificationCode()
        {
            var localLastSentAt = (await _userRepository.Get<UserVerificationDbData>()).IfNull(new UserVerificationDbData()).LocalLastSentAt;
            var secondsSinceLastSent = (_dateTime.Now - localLastSentAt).TotalSeconds;
            if (secondsSinceLastSent < VerificationRequestCooldownSeconds)
            {
                return VerificationRequestCooldownSeconds - (int)secondsSinceLastSent;
            }
            
            // The time is recorded only after the API call returns. If the call throws, nothing is
            // stored and the next call retries at once.
            await _userVerificationApi.SendVerificationCode();
            await _userRepository.Overwrite(new UserVerificationDbData
            {
                LocalLastSentAt = _dateTime.Now
            }.ToOption());
            return VerificationRequestCooldownSeconds;
        }
    }
}
