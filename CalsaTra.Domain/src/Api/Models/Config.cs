/*
 * A settable client identifier string, with no validation or other behaviour.
 */
namespace CalsaTra.Domain.Api.Models
{
    public class Config
    {
        public string ClientId { get; set; }
    }
}
