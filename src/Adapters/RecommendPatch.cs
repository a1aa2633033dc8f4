/*
 * Hooks the game's recommend refresh with a postfix that reads the bar's whole candidate list into
 * chips, lets ChipSelection choose, and puts the chosen candidates, best first, in place of what
 * the bar shows. UseMaxChips sets the cap the next refresh uses.
 */
using System;
using System.Collections.Generic;
using GameCore.HotUpdate;
using HarmonyLib;
using QuickActions.Core;

namespace QuickActions.Adapters;

/// <summary>
/// Gives the recommend bar every available action instead of the game's three.
/// </summary>
internal static class RecommendPatch
{
    // Reused on every refresh, so the hook allocates nothing once the lists have grown.
    private static readonly ChipSelection Selection = new();

    private static readonly List<Chip> Chips = new();

    private static int _maxChips;

    /// <summary>
    /// Hooks the refresh, reporting whether the hook took.
    /// </summary>
    public static bool Apply(Harmony harmony) =>
        PatchKit.Patch(
            harmony,
            typeof(RecommendPatch),
            typeof(RecommendBar),
            nameof(RecommendBar.Refresh),
            nameof(Postfix),
            "hooked the recommend bar",
            "the row keeps the game's own three chips");

    /// <summary>
    /// The cap for the next refresh; 0 or less shows all.
    /// </summary>
    public static void UseMaxChips(int max) => _maxChips = max;

    private static void Postfix(RecommendBar __instance)
    {
        try
        {
            List<RecommendCandidate> candidates = __instance.Candidates;
            Chips.Clear();
            foreach (RecommendCandidate candidate in candidates)
            {
                Chips.Add(new Chip(
                    (ChipKind)candidate.Kind,
                    candidate.ActionName,
                    candidate.IconPath,
                    candidate.ActionId,
                    candidate.FurnitureFuncId,
                    candidate.ItemConfigId,
                    candidate.Score,
                    candidate.IsDance,
                    candidate.IsPlayable));
            }

            IReadOnlyList<int> chosen = Selection.Choose(Chips, _maxChips);
            __instance.Shown.Clear();
            foreach (int index in chosen)
                __instance.Shown.Add(candidates[index]);
        }
        catch (Exception exception)
        {
            PatchKit.Fail("filling the recommend row, the row may stay as the game left it", exception);
        }
    }
}
