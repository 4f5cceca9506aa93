/*
 * Base for commands that carry a target Uri and a ReThrowException flag that defaults to false.
 */
using System;

namespace CalsaTra.Domain.Browser
{
    public abstract class GoToUrlCmdBase
    {
        protected GoToUrlCmdBase(Uri uri, bool rethrowException = false)
        {
            Uri = uri;
            ReThrowException = rethrowException;
        }


        public Uri Uri { get; }
        public bool ReThrowException { get; }
    }
}
