/*
 * Command to open the login page URI, passing rethrowException true to its base.
 */
using System;
using CalsaTra.Domain.Browser;

namespace CalsaTra.Domain.User.Events
{
    public class RedirectUserToLoginUriCmd : GoToUrlCmdBase
    {
        public RedirectUserToLoginUriCmd(Uri uri) : base(uri, rethrowException: true) { }
    }
}
