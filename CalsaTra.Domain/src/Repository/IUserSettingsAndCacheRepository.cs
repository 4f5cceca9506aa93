using System;
using System.Threading.Tasks;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Repository
{
    /// <summary>
    /// Per-user storage; each class type has at most one stored value for the user set last.
    /// </summary>
    public interface IUserSettingsAndCacheRepository
    {
        void SetUser(string userId);

        Task<Option<T>> Get<T>() where T : class;

        Task Overwrite<T>(Option<T> newValue) where T : class;

        Task<bool> Modify<T>(Func<Option<T>, (Option<T> newValue, bool updated)> modifyFunc) where T : class;

        Task<bool> Delete<T>() where T : class;
    }
}
