/*
 * Declares async get, delete, overwrite and modify operations chosen only by the generic type T,
 * with a missing value expressed as Option<T>.
 */
using System;
using System.Threading.Tasks;

using DalnoTro.Utils;

namespace CalsaTra.Service.Repository
{
    public interface IRepositoryWithDefaultKey
    {
        Task<Option<T>> Get<T>() where T : class;
        Task<bool> Delete<T>() where T : class;
        Task Overwrite<T>(Option<T> newValue) where T : class;
        /// <summary>
        /// The function receives the current value and returns the replacement along with a flag
        /// saying whether it changed.
        /// </summary>
        Task<bool> Modify<T>(Func<Option<T>, (Option<T> value, bool hasChanged)> modifyFunc) where T : class;
    }
}
