/*
 * Holds a single flag recording whether the user agreed to the terms of service.
 */
namespace CalsaTra.Domain.User.Models
{
    public class TosState
    {
        public bool IsTosAgreedTo { get; set; }
    }
}
