/*
 * Data-free command whose type alone carries the message.
 */
namespace CalsaTra.Domain.Mfa
{
    public class MustSetupMfaCmd
    {
        public MustSetupMfaCmd()
        {
        }
    }
}
