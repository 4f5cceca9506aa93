/*
 * Stored model: a nullable disabled flag and a locally forced flag.
 */
namespace CalsaTra.Domain.Settings.AutoStart
{
    public class IsAutoStartDisabled
    {
        public bool? IsDisabled { get; set; }
        public bool IsForcedLocally { get; set; }
    }
}
