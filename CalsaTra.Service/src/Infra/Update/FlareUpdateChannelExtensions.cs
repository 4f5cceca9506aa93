using System;
using CalsaTra.Service.Domain.Update.Models;

namespace CalsaTra.Service.Infra.Update
{
    /// <summary>
    /// Flare buckets clients by a plain string tag attached to the update check.
    /// </summary>
    public static class FlareUpdateChannelExtensions
    {
        /// <summary>
        /// Maps each channel to the tag sent to Flare; an unmapped value throws rather than falling
        /// back to another channel.
        /// </summary>
        public static string ToFlareString(this UpdateChannel updateChannel) => updateChannel switch
        {
            UpdateChannel.Default => "default",
            UpdateChannel.Staging => "staging",
            UpdateChannel.Test => "test",
            UpdateChannel.Updates => "updates",
            _ => throw new NotImplementedException($"Got unknown {nameof(UpdateChannel)}: {updateChannel}.")
        };
    }
}
