using System.Collections.Generic;
using System.Threading.Tasks;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings.ExternallyManagedConfigSettings
{
    /// <summary>
    /// The configuration an administrator puts beside the program; None when there is none.
    /// </summary>
    public interface IExternallyManagedConfig
    {
        Task<Option<IEnumerable<(string key, string value, bool isForced)>>> Read();
        Task Delete();
    }
}
