/*
 * Checks ChipSelection.Choose against hand-worked lists of the indices it returns, best first, for
 * a list of chips and a cap. Named builds social chips that differ in name, score, kind, dance
 * flag and availability. Unnamed builds chips with no name or icon that differ only in kind, score
 * and item config id.
 */
using QuickActions.Core;
using Xunit;

namespace QuickActions.Tests;

public sealed class ChipSelectionTests
{
    private readonly ChipSelection _selection = new();

    [Fact]
    public void Equal_scores_keep_list_order_and_NaN_sinks_last()
    {
        Chip[] chips = [Named("a", 3), Named("b", 5), Named("c", float.NaN), Named("d", 5), Named("e", 1)];

        // The scores are 3, 5, NaN, 5 and 1. The two 5s come first in list order (b at 1, then d
        // at 3), then a and e, and c, with NaN, goes last.
        Assert.Equal([1, 3, 0, 4, 2], _selection.Choose(chips, 0));
    }

    [Fact]
    public void An_unavailable_chip_is_skipped_while_the_same_action_lower_down_is_taken()
    {
        Chip[] chips =
        [
            Named("Sit", 9, ChipKind.DailyFurniture, isAvailable: false),
            Named("Sit", 8, ChipKind.DailyFurniture),
        ];

        Assert.Equal([1], _selection.Choose(chips, 0));
    }

    [Fact]
    public void A_named_action_is_shown_once_and_unnamed_ones_are_told_apart_by_kind_and_numbers()
    {
        Chip[] chips =
        [
            Named("Wave", 9),
            Named(" Wave ", 8),
            Named("Wave", 7) with { IconPath = "other.png" },
            Unnamed(ChipKind.Gesture, 6, itemConfigId: 1),
            Unnamed(ChipKind.Gesture, 5, itemConfigId: 1),
            Unnamed(ChipKind.Gesture, 4, itemConfigId: 2),
            Unnamed(ChipKind.Feeling, 3, itemConfigId: 1),
        ];

        // Index 1 is dropped because ' Wave ' matches 'Wave' once trimmed, while index 2 stays
        // because its icon differs. Of the unnamed chips, index 4 repeats index 3's kind and item
        // config id, so it goes; index 6 differs from index 3 by kind, so it stays.
        Assert.Equal([0, 2, 3, 5, 6], _selection.Choose(chips, 0));
    }

    [Fact]
    public void A_dance_drops_the_daily_furniture_before_it_and_refuses_it_after()
    {
        Chip[] chips =
        [
            Named("Sit", 9, ChipKind.DailyFurniture),
            Named("Dance", 8, isDance: true),
            Named("Wave", 7),
            Named("Lie down", 6, ChipKind.DailyFurniture),
            Named("Chat", 5),
        ];

        Assert.Equal([1, 2, 4], _selection.Choose(chips, 0));
        // The cap counts what is kept after the drop.
        Assert.Equal([1, 2], _selection.Choose(chips, 2));
    }

    [Fact]
    public void A_cap_below_one_shows_all()
    {
        Chip[] chips = [Named("a", 4), Named("b", 3), Named("c", 2), Named("d", 1)];

        Assert.Equal([0, 1, 2, 3], _selection.Choose(chips, -1));
    }

    private static Chip Named(
        string name,
        float score,
        ChipKind kind = ChipKind.Social,
        bool isDance = false,
        bool isAvailable = true) =>
        new(kind, name, "icon.png", 0, 0, 0, score, isDance, isAvailable);

    private static Chip Unnamed(ChipKind kind, float score, int itemConfigId) =>
        new(kind, string.Empty, string.Empty, 0, 0, itemConfigId, score, false, true);
}
