/*
 * Runs a setting's apply callback once at start, or through the Toolkit plugin, which calls it
 * again on each change. Watch tries the Toolkit only when the chainloader lists it, and falls back
 * to a single guarded call when the Toolkit's API is missing. Logging goes through a lazily
 * created source, so nothing is created until a warning or error occurs.
 */
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using BepInEx.Logging;
using System;
using System.Runtime.CompilerServices;

namespace QuickActions.Adapters;

/// <summary>
/// Applies settings live through Exiled's Toolkit when it is installed, and once at start
/// otherwise. The fallback is safe when the Toolkit is absent or incompatible.
/// </summary>
internal static class OptionalLive
{
    public const string ToolkitGuid = "com.dev.survivallog.exiledtoolkit";

    public const string MissingNote =
        "Exiled's Toolkit is not installed, so settings are read once at start. " +
        "Install Toolkit 0.4.0 or newer to change settings in game without a restart.";

    // One instance outlives every caller, so log lines are tagged with the plugin the
    // failure came from instead of with this class.
    private static readonly Lazy<ManualLogSource> Log = new(() => Logger.CreateLogSource(
        typeof(OptionalLive).Assembly.GetName().Name ?? "Settings"));

    /// <summary>
    /// Presence is looked up by GUID in the chainloader's table of loaded plugins, so this check
    /// says nothing about the Toolkit's version.
    /// </summary>
    public static bool IsToolkitInstalled =>
        IL2CPPChainloader.Instance.Plugins.ContainsKey(ToolkitGuid);

    /// <summary>
    /// Applies now, and again whenever the Toolkit notices a settings entry changed.
    /// </summary>
    public static void Watch<T>(ConfigEntry<T> entry, Action<T> apply) =>
        Watch(() => apply(entry.Value), entry);

    /// <summary>
    /// Applies once now, and then on every change to the given entries when Toolkit 0.4.0+
    /// is installed.
    /// </summary>
    public static void Watch(Action apply, params ConfigEntryBase[] entries)
    {
        // The fallback also runs when the Toolkit is loaded but lacks the API, so apply still
        // happens once.
        if (IsToolkitInstalled && TryWatchWithToolkit(apply, entries))
            return;

        ApplyOnce(apply);
    }

    /// <summary>
    /// Subscribes through the Toolkit, when the installed one is new enough to have the API.
    /// </summary>
    private static bool TryWatchWithToolkit(Action apply, ConfigEntryBase[] entries)
    {
        try
        {
            // The Toolkit type is first resolved when this call is compiled, so a missing assembly
            // or member throws here inside the try, not while this method itself is compiled.
            WatchWithToolkit(apply, entries);
            return true;
        }
        catch (Exception exception) when (exception is TypeLoadException
            or MissingMethodException
            or System.IO.FileNotFoundException
            or System.IO.FileLoadException)
        {
            Log.Value.LogWarning("Exiled's Toolkit is older than 0.4.0, so settings are read once at start: " +
                exception.Message);
            return false;
        }
    }

    // Kept in its own method so the metadata query for the Toolkit type does not run
    // unless WatchWithToolkit is actually called, which it never is without the plugin.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void WatchWithToolkit(Action apply, ConfigEntryBase[] entries) =>
        ExiledToolkit.LiveSettings.Watch(apply, entries);

    private static void ApplyOnce(Action apply)
    {
        try
        {
            // An exception from apply is logged as an error and not rethrown, so the plugin's
            // start continues.
            apply();
        }
        catch (Exception exception)
        {
            Log.Value.LogError($"could not apply a setting: {exception}");
        }
    }
}
