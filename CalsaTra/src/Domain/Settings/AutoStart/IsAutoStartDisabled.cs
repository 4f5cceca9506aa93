/*
 * Auto-start setting made of a nullable disabled flag and a flag for whether it is forced locally.
 */
namespace CalsaTra.Domain.Settings.AutoStart
{
    public class IsAutoStartDisabled
    {
        public bool? IsDisabled { get; set; }
        public bool IsForcedLocally { get; set; }
    }
}
