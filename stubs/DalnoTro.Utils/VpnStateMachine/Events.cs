// Stand-in for the maker's DalnoTro.Utils library: only the members this repository calls.
namespace DalnoTro.Utils.VpnStateMachine.Events
{
    /// <summary>Keeps the imported namespace present in the assembly; nothing from it is used.</summary>
    internal static class NamespaceAnchor
    {
    }
}
