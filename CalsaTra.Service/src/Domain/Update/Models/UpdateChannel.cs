/*
 * Update channels with explicit integer values. Default is zero, so an unset value maps to
 * Default.
 */
namespace CalsaTra.Service.Domain.Update.Models
{
    public enum UpdateChannel
    {
        Default = 0,

        Test = 1,

        Staging = 2,

        Updates = 3
    }
}
