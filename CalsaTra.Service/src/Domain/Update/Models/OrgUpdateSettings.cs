/*
 * Organisation update policy made of two flags and compared by value.
 */
namespace CalsaTra.Service.Domain.Update.Models
{
    public class OrgUpdateSettings
    {
        public bool IsUpdateEnabled { get; set; }

        public bool IsForcedAfterMaxTimeout { get; set; }

        public override bool Equals(object obj)
        {
            if (!(obj is OrgUpdateSettings settings))
            {
                return false;
            }

            return settings.IsForcedAfterMaxTimeout == IsForcedAfterMaxTimeout
                && settings.IsUpdateEnabled == IsUpdateEnabled;
        }

        public override int GetHashCode()
        {
            var hash = 0;
            // Each flag sets its own bit, giving four distinct hashes: neither is 0, enabled only
            // is 1, forced only is 2, both is 3.
            hash |= IsUpdateEnabled ? 1 : 0;
            hash |= IsForcedAfterMaxTimeout ? 2 : 0;

            return hash;
        }
    }
}
