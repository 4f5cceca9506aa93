/*
 * Culture contract: list the available cultures, read the current one, and persist a culture
 * separately from applying it.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace CalsaTra.Domain.Localization
{
    public interface ICulture
    {
        List<CultureInfo> GetAvailableCultures();
        Task<CultureInfo> GetCurrentCulture();
        Task SaveCulture(CultureInfo value);
        Task ApplyCulture(CultureInfo value);
    }
}
