/*
 * Opens the given Uri through one synchronous call that returns nothing.
 */
using System;

namespace CalsaTra.Browser
{
    public interface IUriLauncher
    {
        void Launch(Uri uri);
    }
}
