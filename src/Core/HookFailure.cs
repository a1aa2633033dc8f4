/*
 * Marks hook-failure log lines with a shared prefix, which PatchKit writes and QuickActionsLog
 * checks so it can log them as errors.
 */
using System;

namespace QuickActions.Core;

/// <summary>
/// Recognizes the log line written when a hook could not be applied.
/// </summary>
public static class HookFailure
{
    public const string Prefix = "could not hook";

    public static bool Is(string message) =>
        message.StartsWith(Prefix, StringComparison.Ordinal);
}
