/*
 * Event carrying the login URI the user is to be sent to; the URI stays settable.
 */
using System;

namespace CalsaTra.Domain.User.Events
{
    public class RedirectUserToLoginUrlEvent
    {
        public RedirectUserToLoginUrlEvent(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; set; }
    }
}
