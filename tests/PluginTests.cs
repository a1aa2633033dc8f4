/*
 * Starts the plug-in through HostTest against the stubbed host and checks its effect on the
 * recommend bar, the engine's components, the log file and the console. The cases are enabled and
 * disabled start-up, a hook that cannot be applied, repeated failures, and MaxChips with and
 * without Exiled's Toolkit listed. Each test reads the row through Refresh, so the same five
 * candidates show either the game's own choice or the plug-in's.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BepInEx.Unity.IL2CPP;
using GameCore.HotUpdate;
using HarmonyLib;
using QuickActions.Adapters;
using UnityEngine;
using Xunit;

namespace QuickActions.Tests;

public sealed class PluginTests : HostTest
{
    /// <summary>
    /// Sit has the top score but is not playable. The game's own top three are Sit, Wave and Chat,
    /// so it shows only Wave and Chat.
    /// </summary>
    private static readonly (string, float, bool)[] FiveActions =
    [
        ("Sit", 9, false), ("Wave", 8, true), ("Chat", 7, true), ("Hug", 6, true), ("Cheer", 5, true),
    ];

    /// <summary>
    /// Read by the static transpiler below, which Harmony calls without an instance.
    /// </summary>
    private static bool _isGameChanged;

    [Fact]
    public void Enabled_gives_the_bar_every_available_action_and_adds_the_page_ticker()
    {
        int components = MonoBehaviour.Added.Count;

        Load();

        // Every playable candidate is shown, best first, and the unplayable Sit is left out.
        Assert.Equal(["Wave", "Chat", "Hug", "Cheer"], Refresh(FiveActions));
        Assert.Equal(components + 1, MonoBehaviour.Added.Count);
        Assert.IsType<PageTicker>(MonoBehaviour.Added[^1]);
        WaitForLog("max chips no limit");
    }

    [Fact]
    public void Disabled_patches_nothing_and_adds_no_component()
    {
        int components = MonoBehaviour.Added.Count;

        Load("Enabled = false\n");

        Assert.Equal(["Wave", "Chat"], Refresh(FiveActions));
        Assert.Equal(components, MonoBehaviour.Added.Count);
        Assert.EndsWith("===== Quick Actions 0.2.2 started: off" + Environment.NewLine, WaitForLog("started: off"));
    }

    [Fact]
    public void A_log_over_a_megabyte_is_trimmed_at_start_to_its_tail_from_a_line_start()
    {
        var old = new StringBuilder();
        // Builds a little over 1,100,000 characters of numbered lines, so that the plug-in finds a
        // log larger than a megabyte when it starts.
        for (int line = 0; old.Length <= 1_100_000; line++)
            old.Append($"old line {line}\n");
        File.WriteAllText(LogPath, old.ToString());

        Load("Enabled = false\n");

        string log = WaitForLog("started: off");
        Assert.InRange(log.Length, 200_000, 205_000);
        Assert.StartsWith("old line ", log);
        Assert.EndsWith("started: off" + Environment.NewLine, log);
    }

    [Fact]
    public void A_hook_that_cannot_be_applied_is_logged_as_an_error_and_setup_stops()
    {
        // Another patch on the refresh that breaks once the game has changed, so hooking it throws.
        new Harmony("tests").Patch(
            AccessTools.Method(typeof(RecommendBar), nameof(RecommendBar.Refresh)),
            transpiler: new HarmonyMethod(typeof(PluginTests), nameof(BreaksOnceTheGameChanged)));
        // Once Harmony holds this transpiler, patching Refresh again reruns it, so the plug-in's
        // own hook throws while the flag is set.
        _isGameChanged = true;
        int components = MonoBehaviour.Added.Count;
        try
        {
            Load();
        }
        finally
        {
            _isGameChanged = false;
        }

        Assert.Contains("[Error  :Quick Actions] could not hook RecommendBar.Refresh", ConsoleText);
        Assert.DoesNotContain("max chips", ConsoleText);
        Assert.Equal(components, MonoBehaviour.Added.Count);
        WaitForLog("could not hook RecommendBar.Refresh");
    }

    [Fact]
    public void A_failure_repeated_under_one_doing_text_is_reported_once()
    {
        Load("Enabled = false\n");

        PatchKit.Fail("testing a repeated failure", new InvalidOperationException("first"));
        PatchKit.Fail("testing a repeated failure", new InvalidOperationException("second"));

        Assert.Single(ConsoleText.Split('\n'), line => line.Contains("failed testing a repeated failure"));
        Assert.DoesNotContain("second", ConsoleText);
    }

    [Fact]
    public void Without_the_Toolkit_the_note_is_logged_and_MaxChips_is_applied_once()
    {
        Plugin plugin = Load("MaxChips = 2\n");
        // Bind hands back the entry already bound under the same section and key, so setting it
        // raises SettingChanged as a settings screen would.
        plugin.Config.Bind("General", "MaxChips", 0).Value = 3;

        Assert.Contains(OptionalLive.MissingNote, ConsoleText);
        Assert.Contains("max chips 2", ConsoleText);
        Assert.DoesNotContain("max chips 3", ConsoleText);
        // The cap of 2 from start-up still holds, so the four playable actions are cut to Wave and
        // Chat.
        Assert.Equal(["Wave", "Chat"], Refresh(FiveActions));
    }

    [Fact]
    public void With_the_Toolkit_a_change_to_MaxChips_is_applied_again_and_the_next_refresh_keeps_to_it()
    {
        // Listing the Toolkit's GUID with the chainloader makes the plug-in re-apply MaxChips when
        // its value changes.
        IL2CPPChainloader.Instance.Plugins[OptionalLive.ToolkitGuid] = "Exiled's Toolkit";
        Plugin plugin = Load();

        plugin.Config.Bind("General", "MaxChips", 0).Value = 3;

        Assert.DoesNotContain(OptionalLive.MissingNote, ConsoleText);
        // The default, no limit, is applied at start, and 3 is applied after it.
        Assert.True(ConsoleText.IndexOf("max chips no limit") < ConsoleText.IndexOf("max chips 3"));
        Assert.Equal(["Wave", "Chat", "Hug"], Refresh(FiveActions));
    }

    [Fact]
    public void An_apply_that_throws_is_logged_as_an_error_and_start_up_goes_on()
    {
        // Called directly, with no plug-in loaded; the test also fails if the exception escapes
        // Watch.
        OptionalLive.Watch(() => throw new InvalidOperationException("no such value"));

        Assert.Contains("[Error  :QuickActions] could not apply a setting", ConsoleText);
    }

    private static IEnumerable<CodeInstruction> BreaksOnceTheGameChanged(IEnumerable<CodeInstruction> code) =>
        _isGameChanged ? throw new InvalidOperationException("the game changed") : code;
}
