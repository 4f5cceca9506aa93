/*
 * Repository contract whose calls take no key, over Option values. Modify passes the current value
 * to a function that returns the new value and a flag saying whether to persist it.
 */
using DalnoTro.Utils;
using System.Threading.Tasks;

#nullable enable

namespace CalsaTra.Service.Domain.Repository
{
    public interface IRepositoryWithDefaultKey
    {
        Task<Option<T>> Get<T>() where T : class;

        Task<bool> Delete<T>() where T : class;

        Task Overwrite<T>(Option<T> newValue) where T : class;
        Task<bool> Modify<T>(System.Func<Option<T>, (Option<T> newValue, bool persist)> modifyFunc) where T : class;
    }
}
