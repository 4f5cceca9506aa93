/*
 * Event for app start that carries a version. Its label is null, so ToString appends the version
 * right after "App: App start" with no separator.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public class AppLaunched : AnalyticEventBase
    {
        private readonly string _version;

        public AppLaunched(string version) => _version = version;

        public override string Category => "App";
        public override string Action => "App start";
        public override string Label => null;

        public override string ToString() => $"{base.ToString()}{_version}";
    }
}
