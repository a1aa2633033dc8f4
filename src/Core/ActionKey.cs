/*
 * Builds the key ChipSelection uses to show each action once; as a record struct, two keys match
 * only when every field matches, with names compared as exact, case-sensitive strings.
 */
namespace QuickActions.Core;

/// <summary>
/// Identifies one action, so the row shows each action only once.
/// </summary>
/// <remarks>
/// A named action is known by its trimmed name and its icon. An action without a
/// name is known by its kind and its numbers. The game's bar keeps one candidate per
/// item slot, and a house often holds the same furniture twice; only a shared action
/// identifies them.
/// </remarks>
public readonly record struct ActionKey(
    string Name,
    string IconPath,
    int Kind,
    int ActionId,
    int FurnitureFuncId,
    int ItemConfigId)
{
    /// <summary>
    /// Marks keys built from a name; unnamed keys carry the chip's kind here instead.
    /// </summary>
    private const int NamedKind = -1;

    /// <summary>
    /// The identity of a chip, knowing only the chip: name and icon when it has a name,
    /// otherwise kind, action, furniture behavior and item.
    /// </summary>
    public static ActionKey Of(Chip chip) =>
        !string.IsNullOrWhiteSpace(chip.ActionName)
            ? new ActionKey(chip.ActionName.Trim(), chip.IconPath, NamedKind, 0, 0, 0)
            : new ActionKey(
                string.Empty,
                string.Empty,
                (int)chip.Kind,
                chip.ActionId,
                chip.FurnitureFuncId,
                chip.ItemConfigId);
}
