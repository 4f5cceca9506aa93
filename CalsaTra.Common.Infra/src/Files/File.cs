/*
 * Checks whether a file exists by running System.IO.File.Exists under a retry policy and wrapping
 * access or I/O failures in FileException.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Common.Domain.Files;
using CalsaTra.Common.Domain.Log;

namespace CalsaTra.Common.Infra.Files
{
    public class File : IFile
    {
        private readonly Retry _fileOperationRetry;
        private readonly ILog _log;

        public File(ILog log)
        {
            _log = log;
            // Only IOException matches the retry predicate; the policy is built once and shared by
            // all calls on this instance.
            _fileOperationRetry = new Retry()
                .SetNumOfRetries(5)
                .SetSleepInBetween(TimeSpan.FromMilliseconds(500))
                .RetryOn(ex => ex is IOException);
        }

        public async Task<bool> Exists(string path)
        {
            try
            {
                return await _fileOperationRetry.ThrowIfAllFail(() => Task.Run(() => System.IO.File.Exists(path)));
            }
            catch (Exception e) when (e is UnauthorizedAccessException or IOException)
            {
                // Exceptions of other types do not match the filter and propagate unwrapped.
                throw new FileException($"Failed to check if '{path}' exists.", e, _log.Warn);
            }
        }
    }
}
