/*
 * Decides which chips the row shows. Candidates are ranked by score into _bestFirst, then walked
 * in that order and filtered into _chosen by availability, the cap, duplicate actions and the
 * dance rule. All three collections are reused, so the list Choose returns is overwritten by the
 * next call.
 */
using System.Collections.Generic;

namespace QuickActions.Core;

/// <summary>
/// Picks which live chips the row shows, keeping the game's own order.
/// </summary>
/// <remarks>
/// The game's bar keeps one candidate per item slot, takes at most three of them
/// from the top of its sorted list, then keeps only those whose action is playable
/// right away. A house often holds the same furniture twice, so the ones it takes
/// can already be used up while the same action further down the list is still
/// playable, and the bar is empty. <see cref="ChipSelection.Choose"/> runs instead on
/// the whole list, against which action is still available.
/// </remarks>
public sealed class ChipSelection
{
    // Indices into `candidates`, kept woven into best-score-first order as they arrive.
    private readonly List<int> _bestFirst = new();

    // Indices into `candidates`, in the order they were kept.
    private readonly List<int> _chosen = new();

    // Actions the row is already showing, compared by their ActionKey.
    private readonly HashSet<ActionKey> _shownActions = new();

    /// <summary>
    /// Which candidates to show, best first.
    /// </summary>
    /// <remarks>
    /// A candidate is dropped when its action is not available to play right now, or
    /// when that action is already in the row. At most maxChips are kept, in the game's
    /// own order, or every one when maxChips is 0 or less.
    ///
    /// Once a dance is chosen, every daily-furniture chip already kept is dropped and
    /// none is taken after it. A dance takes over the player, so furniture actions
    /// cannot be played alongside it.
    /// </remarks>
    public IReadOnlyList<int> Choose(
        IReadOnlyList<Chip> candidates,
        int maxChips)
    {
        bool hasDance = false;
        _chosen.Clear();
        _shownActions.Clear();

        // Ties keep list order: for scores 3, 5, 5, 1 at indices 0 to 3, the walk order is 1, 2,
        // 0, 3.
        SortBestFirst(candidates);

        foreach (int index in _bestFirst)
        {
            Chip chip = candidates[index];
            // The cap is checked against the kept count, which a dance can shrink: with a cap of
            // 2, a furniture chip followed by a dance leaves one chip, so a third available chip
            // is still taken.
            if (maxChips > 0 && _chosen.Count >= maxChips)
                break;

            if (!chip.IsAvailable)
                continue;

            if (hasDance && chip.Kind == ChipKind.DailyFurniture)
                continue;

            // Add fails for a key already present, so the later, lower-ranked duplicate is
            // skipped; keys of chips that a dance later drops stay in the set.
            if (!_shownActions.Add(ActionKey.Of(chip)))
                continue;

            _chosen.Add(index);

            if (chip.IsDance)
            {
                hasDance = true;
                DropDailyFurniture(candidates);
            }
        }
        return _chosen;
    }

    // Keeps the game's own order, best first. Equal scores stay in list order, because
    // a strict less-than never moves an earlier entry past a later one.
    private void SortBestFirst(IReadOnlyList<Chip> candidates)
    {
        _bestFirst.Clear();
        for (int index = 0; index < candidates.Count; index++)
        {
            float score = candidates[index].Score;
            int rank = _bestFirst.Count;
            // float.CompareTo ranks NaN below every number, so a NaN score sinks to the end.
            while (rank > 0 && candidates[_bestFirst[rank - 1]].Score.CompareTo(score) < 0)
                rank--;
            _bestFirst.Insert(rank, index);
        }
    }

    // Runs once per dance found.
    private void DropDailyFurniture(IReadOnlyList<Chip> candidates)
    {
        // Walks backward so RemoveAt does not shift entries not yet checked.
        for (int rank = _chosen.Count - 1; rank >= 0; rank--)
        {
            if (candidates[_chosen[rank]].Kind == ChipKind.DailyFurniture)
                _chosen.RemoveAt(rank);
        }
    }
}
