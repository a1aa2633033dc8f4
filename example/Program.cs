/*
 * Does the host's part for one run of Quick Actions. BepInEx's: its folder, the chainloader's list
 * of plug-ins, creating the plug-in and calling Load. The game's: about seven seconds of frames in
 * which the web UI loads its page, the recommend bar is filled from CANDIDATES_CSV and refreshed,
 * and the page navigates once. With --toolkit N, Exiled's Toolkit is listed as loaded and its
 * settings screen sets MaxChips to N midway.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using GameCore.HotUpdate;
using QuickActions;
using QuickActions.Core;
using UnityEngine;

if (args.Length != 2 && (args.Length != 4 || args[2] != "--toolkit"))
{
    Console.Error.WriteLine("usage: dotnet run --project example -- GAME_DIR CANDIDATES_CSV [--toolkit N]");
    return 2;
}

Paths.BepInExRootPath = Path.Combine(args[0], "BepInEx");
Directory.CreateDirectory(Paths.BepInExRootPath);
if (args.Length == 4)
    IL2CPPChainloader.Instance.Plugins["com.dev.survivallog.exiledtoolkit"] = "Exiled's Toolkit";
var plugin = new Plugin();
plugin.Load();

RecommendBar bar = RecommendBar.Instance;
foreach (string line in File.ReadLines(args[1]).Skip(1).Where(line => line.Trim().Length > 0))
{
    string[] field = line.Split(',');
    bar.Candidates.Add(new RecommendCandidate
    {
        Kind = (int)Enum.Parse<ChipKind>(field[0]),
        ActionName = field[1],
        IconPath = field[2],
        ActionId = int.Parse(field[3], CultureInfo.InvariantCulture),
        FurnitureFuncId = int.Parse(field[4], CultureInfo.InvariantCulture),
        ItemConfigId = int.Parse(field[5], CultureInfo.InvariantCulture),
        Score = float.Parse(field[6], CultureInfo.InvariantCulture),
        IsDance = bool.Parse(field[7]),
        IsPlayable = bool.Parse(field[8]),
    });
}

// What the game does, at these milliseconds into the run.
var steps = new List<(long At, Action Act)>
{
    (300, () => WebUI.Instance.Navigate()),
    (600, ShowRow),
    (3000, () =>
    {
        WebUI.Instance.Navigate();
        Console.WriteLine("the page navigated");
    }),
};
if (args.Length == 4)
{
    steps.Add((3500, () =>
    {
        plugin.Config.Bind("General", "MaxChips", 0).Value = int.Parse(args[3], CultureInfo.InvariantCulture);
        ShowRow();
    }));
}

var clock = Stopwatch.StartNew();
while (clock.ElapsedMilliseconds < 7000)
{
    while (steps.Count > 0 && clock.ElapsedMilliseconds >= steps[0].At)
    {
        steps[0].Act();
        steps.RemoveAt(0);
    }
    MonoBehaviour.RunFrame();
    Thread.Sleep(16);
}
return 0;

void ShowRow()
{
    bar.Refresh();
    Console.WriteLine("row: " + string.Join(", ", bar.Shown.Select(candidate =>
        string.IsNullOrWhiteSpace(candidate.ActionName) ? ((ChipKind)candidate.Kind).ToString() : candidate.ActionName)));
}
