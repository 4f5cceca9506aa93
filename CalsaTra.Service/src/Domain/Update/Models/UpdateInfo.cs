/*
 * Details of an available update, compared by value over title, both versions and channel.
 */
using System;

namespace CalsaTra.Service.Domain.Update.Models
{
    public class UpdateInfo
    {
        public string Title { get; set; }
        public Version UpdateVersion { get; set; }
        public Version AppVersionWhenGotUpdate { get; set; }
        public UpdateChannel Channel { get; set; }

        public override bool Equals(object obj)
        {
            if (!(obj is UpdateInfo info))
            {
                return false;
            }

            return info.Title == Title
                && info.UpdateVersion == UpdateVersion
                && info.AppVersionWhenGotUpdate == AppVersionWhenGotUpdate
                && info.Channel == Channel;
        }

        public override int GetHashCode()
        {
            // The hash comes from the first non-null of title, update version and app version,
            // falling back to the channel. Two infos with the same title therefore hash alike
            // whatever their versions, and Equals still tells them apart.
            return Title?.GetHashCode()
                ?? UpdateVersion?.GetHashCode()
                ?? AppVersionWhenGotUpdate?.GetHashCode()
                ?? Channel.GetHashCode();
        }
    }
}
