namespace CalsaTra.Domain.User.Events
{
    public class UserLoggedOutEvent
    {
    }
}
