using System;
using CalsaTra.Domain.Browser;

namespace CalsaTra.Domain.User.Events
{
    /// <summary>
    /// Always forces the public browser for the login URI.
    /// </summary>
    public class RedirectUserToLoginUriCmd : GoToUrlCmdBase
    {
        public RedirectUserToLoginUriCmd(Uri uri) : base(uri, forcePublicBrowser: true) { }
    }
}
