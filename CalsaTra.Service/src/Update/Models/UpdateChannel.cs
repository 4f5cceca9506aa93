/*
 * Lists the update channels; Default is the zero value, which an unset channel field holds.
 */
namespace CalsaTra.Service.Update.Models
{
    public enum UpdateChannel
    {
        Default,

        Test,

        Staging,

        Updates
    }
}
