/*
 * Starts the mod under BepInEx by binding the Enabled and MaxChips settings, opening the mod's own
 * log and routing PatchKit's reporting into it. Only when the mod is enabled and the recommend
 * hook applies does it go on to watch MaxChips and add a per-frame page ticker. PatchKit.Log must
 * be set before any patching so that hook failures are recorded.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using QuickActions.Adapters;
using System;
using System.IO;

namespace QuickActions;

/// <summary>
/// Shows every action the recommend bar suggests in one scrolling line.
/// </summary>
/// <remarks>
/// On its own the game sizes the line for three cells and the row cannot scroll.
/// The patch makes the row as long as the actions it was given and scrolls with the
/// wheel.
///
/// Removing this plugin puts the game back to three cells.
/// </remarks>
[BepInPlugin(Guid, "Quick Actions", Version)]
[BepInDependency(OptionalLive.ToolkitGuid, BepInDependency.DependencyFlags.SoftDependency)]
public sealed class Plugin : BasePlugin
{
    private const string Guid = "com.dev.survivallog.quickactions";
    private const string Version = "0.2.2";

    public override void Load()
    {
        // The Toolkit is optional; without it settings are read once, and this line says so in the
        // console.
        if (!OptionalLive.IsToolkitInstalled)
            Log.LogInfo(OptionalLive.MissingNote);

        ConfigEntry<bool> isEnabled = Config.Bind(
            "General",
            "Enabled",
            true,
            new ConfigDescription(
                "Show every action the game suggests in one row, one chip per action. " +
                "Scroll the row sideways with the mouse wheel. The game on its own shows " +
                "at most three. Set to false to keep the game's own row. " +
                "Takes effect at the next game start.\n" +
                "在一行里显示游戏推荐的所有行为，每个行为一个推荐项，鼠标放在这一行上用滚轮左右滚动。" +
                "游戏自己最多只显示三个。设为 false 则保留游戏自带的那一行。下次启动游戏时生效。",
                null, "ModManager.Restart"));

        ConfigEntry<int> maxChips = Config.Bind(
            "General",
            "MaxChips",
            0,
            new ConfigDescription(
                "The most chips the row shows, in the game's order, best first. 0 shows " +
                "them all. Numbers below 0 count as 0.\n" +
                "这一行最多显示几个推荐项，按游戏的推荐顺序排列，最好的在最前。" +
                "0 表示全部显示，小于 0 的数按 0 处理。",
                null, "ModManager.ShowWhen=Enabled"));

        var quickLog = new QuickActionsLog(
            Log,
            Path.Combine(Paths.BepInExRootPath, "quick-actions.log"));
        PatchKit.Log = quickLog.Write;
        quickLog.TrimIfLarge();
        // Trimming has already run, so this start line is appended to the shortened file.
        quickLog.Write($"===== Quick Actions {Version} started: {(isEnabled.Value ? "on" : "off")}");
        // Enabled is read only here, so a change needs a restart; when it is false nothing is
        // patched and no component is added.
        if (!isEnabled.Value)
            return;

        var harmony = new Harmony(Guid);
        // When the hook cannot be applied, setup stops here, so no cap is watched and no page
        // ticker is added.
        if (!RecommendPatch.Apply(harmony))
            return;

        // The callback runs once now and, with the Toolkit, again on each change; a value of 0 or
        // less is logged as no limit.
        OptionalLive.Watch(maxChips, max =>
        {
            RecommendPatch.UseMaxChips(max);
            quickLog.Write($"max chips {(max > 0 ? max.ToString() : "no limit")}");
        });

        // A script the game loaded once stops answering when that page unloads,
        // and the row silently goes back to three.
        PageTicker.Page = new WebPage(quickLog.Write);
        // PageTicker.Page is set just above, so the component's first Update already finds the
        // page.
        AddComponent<PageTicker>();
    }
}
