/*
 * Event with no data; listeners react to its type alone.
 */
namespace CalsaTra.Domain2.LoginFlow;

public class UserLoggedOutEvent
{
}
