/*
 * Reads a preset organization ID from a file. The read is bounded in size, decoded as UTF-8 and
 * checked against the length and pattern rules of IOrgIdValidation. A missing file gives an empty
 * string without logging. Every other failure also gives an empty string, after logging the raw
 * bytes read.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using CalsaTra.Domain2.LoginFlow.Organization;
using CalsaTra.Common.Domain.Log;

#nullable enable
namespace CalsaTra.Infra.LoginFlow.Organization
{
    public class PresetOrgIdFromFile : IPresetOrgId
    {
        private readonly string _fileName;
        private readonly IOrgIdValidation _validation;
        private readonly ILog _log;

        public PresetOrgIdFromFile(
            string fileName,
            IOrgIdValidation validation,
            ILog log
        )
        {
            _fileName = fileName;
            _validation = validation;
            _log = log;
        }

        public async Task<string?> Get()
        {
            return await ReadOrgIdFromFileAndValidate();
        }

        private async Task<string> ReadOrgIdFromFileAndValidate()
        {
            const string invalidOrgIDMessage = "Organization ID loaded from file does not match the pattern";

            if (!File.Exists(_fileName))
            {
                return string.Empty;
            }

            var encoding = Encoding.UTF8;
            // The buffer holds the most UTF-8 bytes MaxLength characters can take plus a byte
            // order mark. For example, MaxLength 10 gives (10 + 1) * 3 = 33 plus 3, so 36 bytes.
            var maxOrgIdBuffer = new byte[encoding.GetMaxByteCount(_validation.MaxLength) + encoding.GetPreamble().Length];
            var bytesRead = 0;
            string? orgId = null;

            try
            {
                using var fileStream = new FileStream(_fileName, FileMode.Open, FileAccess.Read,
                    FileShare.Read, maxOrgIdBuffer.Length, useAsync: true);

                // Only the first bytesRead bytes of the buffer are decoded and logged.
                bytesRead = await fileStream.ReadAsync(maxOrgIdBuffer, 0, maxOrgIdBuffer.Length);

                // if file is bigger..
                if (fileStream.ReadByte() != -1)
                {
                    return LogReadFailure($"File containing organization ID is too long ({fileStream.Length})");
                }

                // The StreamReader detects and drops a UTF-8 byte order mark, which is why the
                // buffer leaves room for one.
                using (var memoryStream = new MemoryStream(maxOrgIdBuffer, 0, bytesRead))
                using (var streamReader = new StreamReader(memoryStream, encoding))
                {
                    orgId = await streamReader.ReadToEndAsync();
                }

                // The byte limit is looser than the character limit, so the decoded length is
                // checked again.
                if (orgId.Length > _validation.MaxLength)
                {
                    return LogReadFailure($"Organization ID is too long ({orgId.Length})");
                }

                if (!_validation.DoesMatchPattern(orgId))
                {
                    return LogReadFailure(invalidOrgIDMessage);
                }

                return orgId;
            }
            catch (Exception ex)
            {
                // Errors from opening, reading or validating are logged and turned into the same
                // empty result.
                return LogReadFailure("Loading organization ID failed with exception", ex);
            }

            // Logs the message with the bytes read as hex, such as "[41-42]", and the decoded ID
            // when there is one, then returns the empty string each failure path returns.
            string LogReadFailure(string message, Exception? ex = null)
            {
                _log.Error($"{message}: [{BitConverter.ToString(maxOrgIdBuffer, 0, bytesRead)}]"
                                        + (orgId != null ? $" ({orgId})" : ""), ex);

                return string.Empty;
            }
        }
    }
}
