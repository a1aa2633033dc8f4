/*
 * Lets the patches fail quietly in two ways. Patch wraps the hooking of one game method and
 * returns whether it took. Fail reports a repeating runtime error only the first time. Both write
 * through Log, which the plugin points at its own log at start.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using QuickActions.Core;

namespace QuickActions.Adapters;

/// <summary>
/// Shared, IL2CPP-boundary-safe helpers for the patches that hook the game's methods.
/// </summary>
/// <remarks>
/// Failures are written to the log, so an update that changes the game cannot throw an
/// exception across the IL2CPP boundary.
/// </remarks>
internal static class PatchKit
{
    // Each kind of failure is reported once; a failure in a per-frame hook would
    // otherwise fill the log.
    private static readonly HashSet<string> ReportedFailures = new();

    /// <summary>
    /// Until the plugin sets this, messages are discarded.
    /// </summary>
    public static Action<string> Log { get; set; } = _ => { };

    /// <summary>
    /// Hooks a method, reporting the result instead of throwing.
    /// </summary>
    /// <remarks>
    /// AccessTools.Method throws when an update moves or renames the method, and
    /// Harmony.Patch throws when the target does not link. Both end up in the log here.
    /// </remarks>
    public static bool Patch(
        Harmony harmony,
        Type hooks,
        Type type,
        string method,
        string postfix,
        string done,
        string consequence)
    {
        try
        {
            // Only a postfix is attached, so the game's method always runs first and the hook runs
            // after it.
            harmony.Patch(AccessTools.Method(type, method), postfix: new HarmonyMethod(hooks, postfix));
            Log(done);
            return true;
        }
        catch (Exception exception)
        {
            // Starting with HookFailure.Prefix makes the log show this line as an error.
            Log($"{HookFailure.Prefix} {type.Name}.{method}, {consequence}: {exception.Message}");
            return false;
        }
    }

    /// <summary>
    /// Logs a failure once per doing-string, non-fatal.
    /// </summary>
    public static void Fail(string doing, Exception ex)
    {
        // The key is the doing text alone, so a different exception reported under the same text
        // is never logged.
        if (ReportedFailures.Add(doing))
            Log($"failed {doing} (reported once): {ex}");
    }
}
