/*
 * Interface whose only member restates the ToString signature that object already declares.
 */
namespace CalsaTra.General
{
    public interface IOverrideToString
    {
        string ToString();
    }
}
