/*
 * Contract for switching this setting on or off through an async Overwrite.
 */
using System.Threading.Tasks;

namespace CalsaTra.Domain2.Settings.ThreatBlock;

public interface IThreatBlockSetting
{
    Task Overwrite(bool isEnabled);
}
