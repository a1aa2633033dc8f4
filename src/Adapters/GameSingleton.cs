using GameCore.HotUpdate;

namespace QuickActions.Adapters;

/// <summary>
/// Reads the game's own global objects without asking them to be created.
/// </summary>
internal static class GameSingleton
{
    /// <summary>
    /// The live global object, or null when the game has not created one yet.
    /// </summary>
    /// <remarks>
    /// Reading Instance on a singleton that does not exist yet makes it construct itself.
    /// </remarks>
    public static T? Existing<T>() where T : BaseSingleton<T>, new() =>
        BaseSingleton<T>.IsInstanceCreated ? BaseSingleton<T>.Instance : null;
}
