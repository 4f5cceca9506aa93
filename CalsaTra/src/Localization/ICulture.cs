/*
 * Contract that lists cultures synchronously and reads, saves and applies one asynchronously;
 * saving and applying are separate calls.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace CalsaTra.Localization
{
    public interface ICulture
    {
        List<CultureInfo> GetAvailableCultures();
        Task<CultureInfo> GetCurrentCulture();
        Task SaveCulture(CultureInfo value);
        Task ApplyCulture(CultureInfo value);
    }
}
