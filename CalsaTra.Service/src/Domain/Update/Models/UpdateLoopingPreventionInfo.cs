/*
 * Holds the time an update install was last tried.
 */
using System;

namespace CalsaTra.Service.Domain.Update.Models
{
    public class UpdateLoopingPreventionInfo
    {
        public DateTime InstallLastTriedAt { get; set; }
    }
}
