using System.Threading.Tasks;

namespace CalsaTra.Domain.Settings
{
    /// <summary>
    /// A user setting, named without its value type where only the sender matters.
    /// </summary>
    public interface ISettingBase
    {
    }

    /// <summary>
    /// A user setting of type T that can be overwritten, optionally pinned locally.
    /// </summary>
    public interface ISettingBase<in T> : ISettingBase
    {
        /// <summary>
        /// isForcedLocally pins the value so only another pinned write replaces it.
        /// </summary>
        Task Overwrite(T newValue, bool isForcedLocally = false);

        Task RemoveForcedLocallyFlag();
    }
}
