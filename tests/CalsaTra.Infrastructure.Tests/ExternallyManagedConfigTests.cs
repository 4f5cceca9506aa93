/*
 * Writes an admin settings file beside the test binary, reads it through the file-backed config,
 * then deletes it, expecting (name, value, forced) tuples first and nothing after.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalsaTra.Infrastructure.ExternallyManagedConfigSettings;

namespace CalsaTra.Infrastructure.Tests
{
    public class ExternallyManagedConfigTests
    {
        [Fact]
        public async Task The_admin_file_beside_the_program_gives_its_settings_with_the_forced_flag_and_can_be_deleted()
        {
            var path = Path.Combine(AppContext.BaseDirectory, "SettingsConfig.ini");
            // The comment and the line without '=' are expected to drop out, 'f:' to set the
            // forced flag, and the '#' tail to be cut from the value.
            File.WriteAllLines(path, new[] { "[settings]", "; a comment", "f:KillSwitch=true", "VPNProtocol=valsalia # trailing", "broken line" });
            var log = new NullLog();
            var config = new FileExternallyManagedConfig(log, new ExternallyManagedConfigParser(log));

            var settings = (await config.Read()).Value.ToList();
            await config.Delete();

            Assert.Equal(new[] { ("KillSwitch", "true", true), ("VPNProtocol", "valsalia", false) }, settings);
            Assert.False(File.Exists(path));
            Assert.False((await config.Read()).HasValue);
        }
    }
}
