/*
 * Maps each known UpdateChannel to the lowercase channel name sent to the update service. Any
 * other value, such as an undefined integer cast to the enum, throws NotImplementedException.
 */
using System;
using CalsaTra.Service.Update.Models;

namespace CalsaTra.Service.Update
{
    public static class FlareUpdateChannelExtensions
    {
        public static string ToFlareString(this UpdateChannel updateChannel)
        {
            return updateChannel switch
            {
                UpdateChannel.Default => "default",
                UpdateChannel.Staging => "staging",
                UpdateChannel.Test => "test",
                UpdateChannel.Updates => "updates",
                _ => throw new NotImplementedException($"Got unknown {nameof(UpdateChannel)}: {updateChannel}.")
            };
        }
    }
}
