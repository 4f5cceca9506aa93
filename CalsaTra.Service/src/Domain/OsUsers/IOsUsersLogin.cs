/*
 * Async-initialized source of OS login events: first login, last logout, and each new login
 * carrying a string.
 */
using CalsaTra.Common.Domain.Boot;
using System;

namespace CalsaTra.Service.Domain.OsUsers
{
    public interface IOsUsersLogin : IInitAsync
    {
        event EventHandler FirstUserLoggedIn;

        event EventHandler LastUserLoggedOut;

        event EventHandler<string> NewUserLoggedIn;
    }
}
