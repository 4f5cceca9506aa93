/*
 * An empty command class: it carries no data, only its type.
 */
namespace CalsaTra.Authentication.Events
{
    public class GoBackCmd
    {
    }
}
