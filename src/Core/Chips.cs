/*
 * Holds what each recommended action carries. ChipSelection ranks chips by Score and drops those
 * whose IsAvailable is false. It treats IsDance, apart from Kind, as the trigger for dropping
 * furniture chips.
 */
namespace QuickActions.Core;

/// <summary>What sort of action a chip shows.</summary>
public enum ChipKind
{
    Social,

    DailyFurniture,

    Feeling,

    Movement,

    Gesture,
}

/// <summary>
/// One recommended-action item, read out of the game's own recommend list.
/// </summary>
public readonly record struct Chip(
    ChipKind Kind,
    string ActionName,
    string IconPath,
    int ActionId,
    int FurnitureFuncId,
    int ItemConfigId,
    float Score,
    bool IsDance,
    bool IsAvailable);
