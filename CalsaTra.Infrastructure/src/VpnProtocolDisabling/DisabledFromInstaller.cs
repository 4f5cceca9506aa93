/*
 * Derives disabled VPN protocols from marker files whose three paths are fixed in Options:
 * GetDisabledProtocols checks each path on the thread pool and returns the protocols whose file
 * exists. The files are checked again on every call, so adding or removing one changes the next
 * result.
 */
using CalsaTra.Domain.Api.Models;
using static CalsaTra.Domain.VpnProtocolDisabling.VpnProtocolDisabling;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace CalsaTra.Infrastructure.VpnProtocolDisabling
{
    /// <summary>
    /// A protocol counts as disabled when its marker file exists; file contents are not read.
    /// </summary>
    public class DisabledFromInstaller : IDisabledFromInstaller
    {
        /// <summary>
        /// Paths are not validated; File.Exists returns false for a null, empty or invalid path, so
        /// such a path leaves its protocol enabled.
        /// </summary>
        public class Options
        {
            public Options(string disableOpenVpnUdpPath, string disableOpenVpnTcpPath, string disableValsaLiaPath)
            {
                DisableOpenVpnUdpPath = disableOpenVpnUdpPath;
                DisableOpenVpnTcpPath = disableOpenVpnTcpPath;
                DisableValsaLiaPath = disableValsaLiaPath;
            }

            public string DisableOpenVpnUdpPath { get; }
            public string DisableOpenVpnTcpPath { get; }
            public string DisableValsaLiaPath { get; }
        }

        private readonly Options _options;

        public DisabledFromInstaller(Options options)
        {
            _options = options;
        }

        public Task<IEnumerable<VpnTechnology>> GetDisabledProtocols()
        {
            // File checks run on the thread pool to keep disk access off the caller.
            return Task.Run<IEnumerable<VpnTechnology>>(() =>
            {
                var disabledProtocols = new HashSet<VpnTechnology>();

                // The three checks are independent, so the result holds anywhere from none to all
                // three protocols.
                if (File.Exists(_options.DisableOpenVpnUdpPath))
                {
                    disabledProtocols.Add(VpnTechnology.OpenUdp);
                }

                if (File.Exists(_options.DisableOpenVpnTcpPath))
                {
                    disabledProtocols.Add(VpnTechnology.OpenTcp);
                }

                if (File.Exists(_options.DisableValsaLiaPath))
                {
                    disabledProtocols.Add(VpnTechnology.ValsaLia);
                }
                return disabledProtocols;
            });
        }
    }
}
