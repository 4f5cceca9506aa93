/*
 * Answers file_exists rules by asking an adapter whether the rule's path exists and wrapping the
 * answer as a bool result. The platform-specific file check lives behind
 * IFileExistsCheckerAdapter.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api.Models.DeviceSecurityPosture;
using CalsaTra.Domain.DeviceSecurityPosture.CheckResults;

namespace CalsaTra.Domain.DeviceSecurityPosture.Checkers
{
    public class FileExistsChecker : DspRuleCheckerBase
    {
        public interface IFileExistsCheckerAdapter
        {
            Task<bool> FileExists(string path);
        }

        private readonly ILog _log;
        private readonly IFileExistsCheckerAdapter _adapter;

        public FileExistsChecker(IFileExistsCheckerAdapter adapter, ILog log) : base("file_exists")
        {
            _adapter = adapter;
            _log = log;
        }

        protected override async Task<DspRuleResult> GetResultInternal(DspRule rule)
        {
            // A rule of any other type throws InvalidCastException here.
            var criteria = (StringCriteriaDspRule)rule;

            var exists = await _adapter.FileExists(criteria.Path);
            return new BoolCriteriaDspRuleValueResult(exists, Identifier);
        }
    }
}
