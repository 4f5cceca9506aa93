/*
 * Runs the web protection driver through install, start, stop and uninstall. It checks that
 * category switches and per-referrer user filters read back as set, that clearing a referrer's
 * filter removes it, and that an unknown category id is rejected.
 */
using System.Linq;

namespace PrineVan.Tests;

public class WebProtectionTests
{
    [Fact]
    public void SettingsRoundTrip()
    {
        var web = new WebProtection("CalsaTraWebProtectDriver");
        web.InstallDriver("driver.sys");
        web.StartDriver();
        web.Start();
        web.SetLang("en");

        web.CategoriesSetEnable((uint)WebProtectionCategoryId.Adblock, false);
        web.CategoriesSetEnableMultiple(new[] { (uint)WebProtectionCategoryId.Tracking, (uint)WebProtectionCategoryId.Cookies }, false);
        // Passes only if Adblock, Tracking and Cookies have ids 2, 3 and 5, are the only disabled
        // categories, and are listed in id order.
        Assert.Equal(new uint[] { 2, 3, 5 }, web.CategoriesGet().Where(c => !c.Enabled).Select(c => c.Id));

        web.UserFilterSetMultipleCategoriesForReferrer(7, new uint[] { 1, 3 }, false);
        // Referrer 7's own filter disables categories 1 and 3, and URL 42 under it disables 5. The
        // stats key that URL by its id as a string.
        web.UserFilterSetMultipleCategoriesForUrl(7, 42, new uint[] { 5 }, false);
        var referer = web.StatsGetReferer(7);
        Assert.Equal(new[] { 1, 3 }, referer.Referer.DisabledCategories);
        Assert.Equal(new[] { 5 }, referer.Urls["42"].DisabledCategories);

        web.UserFilterClearOne(7);
        // Once cleared, referrer 7 has no stats, so reading them throws; category id 99 is
        // rejected the same way.
        Assert.Throws<NgException>(() => web.StatsGetReferer(7));
        Assert.Throws<NgException>(() => web.CategoriesSetEnable(99, true));

        // Re-enables the three categories switched off above before the driver is stopped.
        web.CategoriesSetEnableMultiple(new uint[] { 2, 3, 5 }, true);
        web.Stop();
        web.StopDriver();
        web.UninstallDriver();
    }
}
