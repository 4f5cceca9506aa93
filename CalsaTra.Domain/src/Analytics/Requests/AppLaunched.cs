/*
 * Analytics event for app start in the App category with no label, whose text form carries the
 * version.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public class AppLaunched : AnalyticEventBase
    {
        private readonly string _version;

        public AppLaunched(string version)
        {
            _version = version;
        }

        public override string Category => "App";

        public override string Action => "App start";

        public override string Label => null;

        public override string ToString()
        {
            // The version is appended with no separator; a null version adds nothing.
            return base.ToString() + _version;
        }
    }
}
