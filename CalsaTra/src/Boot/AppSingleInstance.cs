/*
 * Keeps one copy of the app per user through a named auto-reset event. The first copy creates the
 * event with a rule for the current user and waits on it from the thread pool, raising
 * BringToFront on each signal. A later copy sets the event and forwards the exchange_token of a
 * "-hardlink" URI to the IMfaTokenNotifier. EnsureSingleInstance must run first, since it stores
 * the error callback the helpers log through.
 */
using System;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Web;
using CalsaTra.Domain2.LoginFlow;

namespace CalsaTra.Boot;

internal static class AppSingleInstance
{
    private const string BringToFrontEventName = @"CalsaTra.com : adebe0da-e8e8-4237-99dc-bf0f393da385";

    private static Action<Exception> _logErrorAction;

    /// <summary>
    /// Raised on a thread-pool thread, not the UI thread.
    /// </summary>
    internal static event EventHandler BringToFront;

    /// <summary>
    /// Only probes: a missing event gives true; an event that opens, or that exists but is refused
    /// to this user, gives false.
    /// </summary>
    internal static bool IsFirstInstance()
    {
        try
        {
            EventWaitHandle.OpenExisting(BringToFrontEventName);
        }
        catch (WaitHandleCannotBeOpenedException)
        {
            return true;
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }

        return false;
    }

    internal static bool EnsureSingleInstance(
        Action<Exception> logErrorAction,
        IMfaTokenNotifier _mfaTokenNotifier,
        out bool failedBringToFrontBecauseAnotherUser)
    {
        _logErrorAction = logErrorAction ?? (_ => { });
        failedBringToFrontBecauseAnotherUser = false;
        try
        {
            // Throws UnauthorizedAccessException when the event exists under a rule that does not
            // grant this user, which sends control to the catch below.
            var eventHandle = CreateEventHandleForSameUser(BringToFrontEventName, out var createdNew);
            if (createdNew)
            {
                StartListeningEvent(eventHandle, () => BringToFront?.Invoke(null, EventArgs.Empty));
                return true;
            }

            SignalRunningApp(eventHandle, _mfaTokenNotifier, _logErrorAction);
        }
        catch (UnauthorizedAccessException)
        {
            // If opening is refused too, the running copy belongs to another user, and the caller
            // learns this through the out flag.
            try
            {
                SignalRunningApp(
                    EventWaitHandle.OpenExisting(BringToFrontEventName),
                    _mfaTokenNotifier,
                    _logErrorAction);
            }
            catch (UnauthorizedAccessException)
            {
                failedBringToFrontBecauseAnotherUser = true;
                return false;
            }
        }

        return false;
    }

    private static EventWaitHandle CreateEventHandleForSameUser(string eventName, out bool created)
    {
        var eventWaitHandleSecurity = new EventWaitHandleSecurity();
        // Only the current user's SID gets Synchronize and Modify, enough for that user's later
        // copy to open and set the event.
        eventWaitHandleSecurity.AddAccessRule(new EventWaitHandleAccessRule(
            WindowsIdentity.GetCurrent().User,
            EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify,
            AccessControlType.Allow));
        // New EventWaitHandle will have a ‘Local\’ prefix implicitly.
        // Allowing the client grab the handle in order to signal server
        return EventWaitHandleAcl.Create(
            initialState: false,
            mode: EventResetMode.AutoReset,
            name: eventName,
            createdNew: out created,
            eventWaitHandleSecurity);
    }

    private static void StartListeningEvent(EventWaitHandle waitHandle, Action action)
    {
        // executeOnlyOnce is false and the timeout infinite, so the callback runs again on every
        // signal for the life of the process.
        ThreadPool.RegisterWaitForSingleObject(waitHandle, (_, _) => action(), state: null, Timeout.Infinite, false);
    }

    private static void SignalRunningApp(EventWaitHandle bringToFrontHandle, IMfaTokenNotifier mfaTokenNotifier,
        Action<Exception> logErrorAction)
    {
        // Set comes first, so the running copy is brought forward even when no hard link or token
        // is given.
        bringToFrontHandle.Set();

        if (TryParseHardLink(out var uri))
        {
            var exchangeToken = TryParseQueryParameter(uri, "exchange_token");
            if (exchangeToken != null)
            {
                SendMessage(exchangeToken, mfaTokenNotifier, logErrorAction);
            }
            else
            {
                _logErrorAction(new UriFormatException("No exchange_token found in hard link."));
            }
        }
    }

    private static bool TryParseHardLink(out Uri uri)
    {
        uri = null;

        // Takes the argument right after "-hardlink": with exe, -hardlink, X it yields X; a
        // trailing or absent "-hardlink" gives null.
        var hardLinkUri = Environment.GetCommandLineArgs()
            .SkipWhile(x => x != "-hardlink")
            .Skip(1)
            .FirstOrDefault();

        if (string.IsNullOrEmpty(hardLinkUri))
        {
            return false;
        }
        try
        {
            uri = new Uri(hardLinkUri);
            return true;
        }
        catch (Exception ex)
        {
            _logErrorAction(ex);
            return false;
        }
    }

    private static string TryParseQueryParameter(Uri uri, string parameterName)
    {
        var queryParameters = HttpUtility.ParseQueryString(uri.Query);
        return queryParameters.Get(parameterName);
    }

    private static void SendMessage(string message, IMfaTokenNotifier mfaTokenNotifier, Action<Exception> logErrorAction)
    {
        try
        {
            var cancellationTokenSource = new CancellationTokenSource();
            var result = mfaTokenNotifier.SetExchangeToken(message, logErrorAction, cancellationTokenSource.Token);
            // Waits at most 4000 ms; on timeout the token is cancelled and the timeout logged,
            // with no retry.
            if (result.Wait(4000))
            {
                return;
            }

            cancellationTokenSource.Cancel();
            _logErrorAction(new Exception("Passing exchange token timed out"));
        }
        catch (AggregateException ex)
        {
            ex.Handle(e =>
            {
                _logErrorAction(e);
                return true;
            });
        }
    }
}
