/*
 * Persisted time of the last install attempt, checked on startup to avoid update retry loops.
 */
using System;


namespace CalsaTra.Service.Update.Models;

public class UpdateLoopingPreventionInfo
{
    public DateTime InstallLastTriedAt { get; set; }
}
