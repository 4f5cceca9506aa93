/*
 * Lists the UI languages that have translated text resources, saves a chosen language through the
 * app context repository, and restarts the app to apply it. GetAvailableCultures builds its list
 * once by probing every known culture against the Texts resources, folding each hit to its neutral
 * parent and caching the result in _availableCulturesCache. ApplyCulture saves first and then
 * restarts, so the new setting is stored before the running process is asked to shut down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Domain2.Shutdown;
using CalsaTra.Repository;
using Texts = CalsaTra.Resources.Texts;

namespace CalsaTra.Localization
{
    public class Culture : ICulture
    {
        public class LanguageSetting
        {
            public string CultureName { get; set; }
        }

        /// <summary>
        /// Fixed English culture, returned as the current culture and used in place of the
        /// invariant culture when the resource probe finds the neutral resources.
        /// </summary>
        private readonly CultureInfo _defaultCulture = new CultureInfo("en", false);
        private readonly IAppContextRepository _appContextRepository;
        private readonly IShutdown _shutdown;
        private List<CultureInfo> _availableCulturesCache;

        public Culture(
            IAppContextRepository appContextRepository,
            IShutdown shutdown
        )
        {
            _appContextRepository = appContextRepository;
            _shutdown = shutdown;
        }

        public List<CultureInfo> GetAvailableCultures()
        {
            // The list is built on the first call; later calls return the same List instance.
            if(_availableCulturesCache != null)
            {
                return _availableCulturesCache;
            }

            InitializeAvailableCultures();

            return _availableCulturesCache;
        }

        public async Task<CultureInfo> GetCurrentCulture()
        {
            // Completes synchronously and yields _defaultCulture.
            await Task.CompletedTask;

            return _defaultCulture;
        }

        public async Task SaveCulture(CultureInfo value)
        {
            // Stores only the culture name, for example "de", wrapped by ToOption.
            await _appContextRepository.Overwrite(new LanguageSetting { CultureName = value.Name }.ToOption());
        }

        public async Task ApplyCulture(CultureInfo value)
        {
            await SaveCulture(value);

            Restart();
        }

        private void InitializeAvailableCultures()
        {
            var rm = new ResourceManager(typeof(Texts));

            // Example: if Texts has resources for "de-AT" and "de", both fold to "de" and Distinct
            // keeps one; the invariant culture, matched by the neutral resources, becomes English.
            _availableCulturesCache = CultureInfo.GetCultures(CultureTypes.AllCultures)
                .Where(c => HasResources(c, rm))
                .Select(ToNeutralCulture)
                .Distinct()
                .ToList();

            // Releases the resource sets opened by the probe so they are not kept after the list
            // is built.
            rm.ReleaseAllResources();
        }

        private bool HasResources(CultureInfo cultureInfo, ResourceManager rm)
        {
            // tryParents is false, so a culture counts only when it has its own resources and does
            // not borrow them from a parent.
            using (var rs = rm.GetResourceSet(cultureInfo, true, false))
            {
                return rs != null;
            }
        }

        private CultureInfo ToNeutralCulture(CultureInfo cultureInfo)
        {
            // Walks up the parent chain, e.g. "fr-CA" to "fr"; the invariant check stops the loop
            // at the root, whose parent is itself.
            while (!cultureInfo.IsNeutralCulture && !Equals(cultureInfo, CultureInfo.InvariantCulture))
            {
                cultureInfo = cultureInfo.Parent;
            }

            return ReplaceInvariantCultureWithDefault(cultureInfo);
        }

        private CultureInfo ReplaceInvariantCultureWithDefault(CultureInfo cultureInfo)
        {
            if (!Equals(cultureInfo, CultureInfo.InvariantCulture))
            {
                return cultureInfo;
            }

            return _defaultCulture;
        }

        void Restart()
        {
            // cmd /c waits one second with timeout and then starts this same executable again; the
            // inner quotes keep a path with spaces intact.
            var command = "/s /c \"timeout 1 & \"" + Environment.ProcessPath + "\"\"";

            Process.Start(new ProcessStartInfo("cmd", command) { WindowStyle = ProcessWindowStyle.Hidden });
            // The one-second wait in the command gives this shutdown time to begin before the new
            // instance starts.
            _shutdown.Shutdown("Applying new Culture");
        }
    }
}
