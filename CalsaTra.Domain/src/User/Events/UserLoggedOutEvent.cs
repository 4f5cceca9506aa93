/*
 * An event with no data, raised when the user logs out.
 */
namespace CalsaTra.Domain.User.Events
{
    public class UserLoggedOutEvent
    {
    }
}
