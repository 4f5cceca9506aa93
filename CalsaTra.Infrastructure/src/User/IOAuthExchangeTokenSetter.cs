/*
 * Declares a one-method contract that accepts an exchange token string and returns nothing.
 */
namespace CalsaTra.Infrastructure.User
{
    public interface IOAuthExchangeTokenSetter
    {
        void Set(string exchangeToken);
    }
}
