/*
 * Type with no members, used where a call returns nothing worth reading.
 */
namespace CalsaTra.Infrastructure.Api.Models
{
    public class EmptyResponse
    {
    }
}
