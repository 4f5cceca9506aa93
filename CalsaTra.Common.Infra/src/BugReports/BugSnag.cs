/*
 * Reports errors to Bugsnag through one static client. Init builds the client once, with the entry
 * assembly version, the app type, and metadata on process bitness and runtime file version.
 * SendUnhandled creates the client lazily when needed. The nested BreadcrumbsLog decorates another
 * ILog. Each call hides file paths, forwards the message, and leaves a Bugsnag breadcrumb. Error
 * and Fatal calls that carry an exception also send a handled report, limited per kind of
 * exception. BreadcrumbsLog uses the client without a null check, so Init must run before it logs.
 */
using Bugsnag;
using Bugsnag.Payload;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Infra.Log;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;
using Exception = System.Exception;

namespace CalsaTra.Common.Infra.BugReports
{
    public static class BugSnag
    {
        private const string ApiKey = "YOUR_BUGSNAG_API_KEY";

        private static Bugsnag.Client? BugSnagClient;

        public static void Init(string? appType = null)
        {
            // A second Init throws instead of replacing the client. SendUnhandled avoids this by
            // calling Init only while the client is still null.
            if (BugSnagClient != null)
            {
                throw new InvalidOperationException("BugSnagClient already initialized, you should call Init() only once");
            }

            var config = new Configuration(ApiKey)
            {
                AppVersion = EntryAssemblyInfo.Version?.ToString(),
                AppType = appType,
                AutoNotify = true,
                GlobalMetadata = new KeyValuePair<string, object>[]
                {
                    new ("Is64BitProcess", Environment.Is64BitProcess),
                    new ("FrameworkVer", FileVersionInfo.GetVersionInfo(typeof(int).Assembly.Location).FileVersion)
                }
            };
            BugSnagClient = new Client(config);
        }

        public static void SendUnhandled(Exception ex, string? appType = null)
        {
            if (BugSnagClient == null)
            {
                Init(appType);
            }
            // The report is marked as an unhandled exception, which sets its severity accordingly.
            BugSnagClient!.Notify(ex, HandledState.ForUnhandledException());
        }

        public class BreadcrumbsLog : ILog
        {
            /// <summary>
            /// At most this many notifications are sent per exception key within one window of
            /// _rateLimitInterval.
            /// </summary>
            private const int MaxReportsPerRateLimit = 3;

            private readonly ILog _decorated;
            private readonly IDateTime _dateTime;

            private readonly TimeSpan _rateLimitInterval = TimeSpan.FromHours(3);

            /// <summary>
            /// Maps a key from CalculateKey to the start of its current window and the number of
            /// reports seen in it, including skipped ones.
            /// </summary>
            private readonly ConcurrentDictionary<string, (DateTime FirstReported, int Count)> _recentExceptions = new();
            /// <summary>
            /// Until Init is called, breadcrumbs are labelled "Unknown".
            /// </summary>
            private string _context = "Unknown";

            public BreadcrumbsLog(ILog decorated, IDateTime dateTime)
            {
                _decorated = decorated;
                _dateTime = dateTime;
            }

            public void Init(string context)
            {
                _context = context;
                _decorated.Init(context);
            }

            public void Info(string? message = null, Exception? exception = null)
            {
                BreadcrumbLog(_decorated.Info, message, exception);
            }

            public void Warn(string? message = null, Exception? exception = null)
            {
                BreadcrumbLog(_decorated.Warn, message, exception);
            }

            public void Error(string? message = null, Exception? exception = null)
            {
                BreadcrumbLog(_decorated.Error, message, exception, notifyAsHandledException: true);
            }

            public void Fatal(string? message = null, Exception? exception = null)
            {
                BreadcrumbLog(_decorated.Fatal, message, exception, notifyAsHandledException: true);
            }

            public Task Dispose() => _decorated.Dispose();

            private void BreadcrumbLog(Action<string?, Exception?> decoratedAction,
                string? message, Exception? ex, bool notifyAsHandledException = false)
            {
                // Paths are hidden before forwarding, so the decorated log and the breadcrumb
                // receive the same cleaned text.
                message = Depersonalizer.HideFilePaths(message);
                decoratedAction(message, ex);

                var crumbDescription = CreateDefaultInfo();
                // The breadcrumb entry is keyed by the decorated method's name in lower case, for
                // example "warn" for the Warn path.
                crumbDescription.Add(decoratedAction.Method.Name.ToLower(), message);
                if (ex != null)
                {
                    crumbDescription.Add("exception", ex.ToString());
                }

                BugSnagClient!.Breadcrumbs.Leave(message, BreadcrumbType.Manual, crumbDescription);

                // Info and Warn never notify. Error and Fatal notify only when an exception is
                // passed.
                if (ex != null && notifyAsHandledException)
                {
                    RateLimitedNotify(ex);
                }
            }

            private Dictionary<string, string> CreateDefaultInfo() =>
                new()
                {
                    { "context", _context },
                };

            private void RateLimitedNotify(Exception ex)
            {
                var key = CalculateKey(ex);
                // A new key starts at (now, 1). Within three hours of FirstReported, the count is
                // incremented. After that, the window restarts through LogAndReturnNew. Example:
                // five matching errors in one hour notify for the first three and skip the fourth
                // and fifth.
                var value = _recentExceptions.AddOrUpdate(key, (_dateTime.Now, 1), (_, v) =>
                    _dateTime.Now - v.FirstReported < _rateLimitInterval
                        ? (v.FirstReported, v.Count + 1)
                        : LogAndReturnNew(v.Count));
                if (value.Count <= MaxReportsPerRateLimit)
                {
                    BugSnagClient!.Notify(ex);
                }
            }

            /// <summary>
            /// On reset, if the old window exceeded the limit, a warning is written through this
            /// decorator's own Warn. For example, count 5 reports 2 skipped. Warn only leaves a
            /// breadcrumb, so this cannot recurse into notifying.
            /// </summary>
            private (DateTime FirstReported, int Count) LogAndReturnNew(int count)
            {
                if (count > MaxReportsPerRateLimit)
                    Warn($"Previous exception happened {count} times in the last {_rateLimitInterval}, " +
                         $"so notification to BugSnag was skipped {count - MaxReportsPerRateLimit} times");
                return (_dateTime.Now, 1);
            }

            /// <summary>
            /// The key concatenates "Type(Left(10) of message)&gt;" for the exception and each
            /// InnerException, outermost first. Exceptions with the same chain of types and
            /// shortened messages share one rate-limit entry.
            /// </summary>
            private static string CalculateKey(Exception ex)
            {
                var sb = new StringBuilder();
                for (; ex != null; ex = ex.InnerException)
                {
                    sb.Append(ex.GetType().Name);
                    sb.Append('(');
                    sb.Append(ex.Message.Left(10));
                    sb.Append(")>");
                }

                return sb.ToString();
            }
        }
    }
}
