/*
 * Holds a list of RecoveryCode entries, each a single Code string; the list starts empty rather
 * than null.
 */
using System.Collections.Generic;

namespace CalsaTra.Infrastructure.Api.Models
{
    internal class MfaVerifyResponse
    {
        public List<RecoveryCode> RecoveryCodes { get; set; } = new List<RecoveryCode>();
    }

    internal class RecoveryCode
    {
        public string Code { get; set; }
    }
}
