/*
 * Operating system details; Build and Revision are nullable, and Major is not.
 */
namespace CalsaTra.Domain.Os
{
    public interface IOsInfo
    {
        string FriendlyName { get; }
        string Version { get; }
        int Major { get; }
        int? Build { get; }
        int? Revision { get; }
    }
}
