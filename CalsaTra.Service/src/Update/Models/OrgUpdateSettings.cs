/*
 * Org update policy with value equality, so Updates can skip reapplying settings that have not
 * changed.
 */
namespace CalsaTra.Service.Update.Models;

public class OrgUpdateSettings
{
    public bool IsUpdateEnabled { get; set; }
    public bool IsForcedAfterMaxTimeout{ get; set; }


    public override bool Equals(object obj)
    {
        return obj is OrgUpdateSettings os &&
               os.IsForcedAfterMaxTimeout == IsForcedAfterMaxTimeout &&
               os.IsUpdateEnabled == IsUpdateEnabled;
    }

    public override int GetHashCode()
    {
        // Packs the flags into bits: enabled gives 1, forced gives 2, both give 3, which matches
        // Equals.
        return (IsUpdateEnabled ? 1 : 0) | (IsForcedAfterMaxTimeout ? 2 : 0);
    }
}
