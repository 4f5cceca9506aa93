/*
 * URL command for a login URI, always with ReThrowException set to true.
 */
using System;
using CalsaTra.Domain2.Browser;

namespace CalsaTra.Domain2.LoginFlow;

public class RedirectUserToLoginUriCmd : GoToUrlCmdBase
{
    public RedirectUserToLoginUriCmd(Uri uri) : base(uri, rethrowException: true) { }
}
