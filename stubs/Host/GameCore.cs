/*
 * Stand-in for the game's global objects and its recommend bar: one candidate per item slot, and a
 * refresh that sorts them by score, takes the top three and keeps the playable ones.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace GameCore.HotUpdate;

public abstract class BaseSingleton<T> where T : BaseSingleton<T>, new()
{
    private static T? _instance;

    public static bool IsInstanceCreated => _instance is not null;

    /// <summary>The global object, created on first read.</summary>
    public static T Instance => _instance ??= new T();
}

/// <summary>What the bar knows of one item slot's action.</summary>
public sealed class RecommendCandidate
{
    public int Kind;
    public string ActionName = string.Empty;
    public string IconPath = string.Empty;
    public int ActionId;
    public int FurnitureFuncId;
    public int ItemConfigId;
    public float Score;
    public bool IsDance;
    public bool IsPlayable;
}

public sealed class RecommendBar : BaseSingleton<RecommendBar>
{
    public List<RecommendCandidate> Candidates { get; } = new();

    /// <summary>The chips the bar shows, in order.</summary>
    public List<RecommendCandidate> Shown { get; } = new();

    // Kept out of line, as the game's compiled method is, so that a hook on it always runs.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Refresh()
    {
        Shown.Clear();
        Shown.AddRange(Candidates.OrderByDescending(candidate => candidate.Score).Take(3)
            .Where(candidate => candidate.IsPlayable));
    }
}
