/*
 * Holds a single flag recording whether the user agreed to the privacy policy.
 */
namespace CalsaTra.Domain.User.Models
{
    public class PrivacyPolicyState
    {
        public bool IsAgreedTo { get; set; }
    }
}
