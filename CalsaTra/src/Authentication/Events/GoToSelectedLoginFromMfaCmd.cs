/*
 * Immutable command holding one flag, IsMfaTimeout, which is set once through the constructor.
 */
namespace CalsaTra.Authentication.Events
{
    public class GoToSelectedLoginFromMfaCmd
    {
        public GoToSelectedLoginFromMfaCmd(bool isMfaTimeout)
        {
            IsMfaTimeout = isMfaTimeout;
        }
        
        public bool IsMfaTimeout { get; }
    }
}
