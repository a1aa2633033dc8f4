/*
 * Plays BepInEx's part for the tests that start the plug-in: a new game folder, no other plug-in
 * listed, nothing patched, the console captured, and Load called as the chainloader calls it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using GameCore.HotUpdate;
using HarmonyLib;
using Xunit;

// The host is one process-wide state, as in the game.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuickActions.Tests;

public abstract class HostTest : IDisposable
{
    private readonly TextWriter _console = Console.Out;

    private readonly StringWriter _captured = new();

    protected HostTest()
    {
        Paths.BepInExRootPath = Path.Combine(Directory.CreateTempSubdirectory("quick-actions").FullName, "BepInEx");
        Directory.CreateDirectory(Path.Combine(Paths.BepInExRootPath, "config"));
        IL2CPPChainloader.Instance.Plugins.Clear();
        new Harmony("tests").UnpatchAll();
        Console.SetOut(_captured);
    }

    protected string ConsoleText => _captured.ToString();

    protected static string LogPath => Path.Combine(Paths.BepInExRootPath, "quick-actions.log");

    protected static Plugin Load(string settings = "")
    {
        File.WriteAllText(
            Path.Combine(Paths.BepInExRootPath, "config", "com.dev.survivallog.quickactions.cfg"),
            "[General]\n" + settings);
        var plugin = new Plugin();
        plugin.Load();
        return plugin;
    }

    /// <summary>The log file once it holds the text; it is written on a worker.</summary>
    protected static string WaitForLog(string text)
    {
        for (int attempt = 0; attempt < 100; attempt++)
        {
            string log = File.Exists(LogPath) ? File.ReadAllText(LogPath) : string.Empty;
            if (log.Contains(text))
                return log;
            Thread.Sleep(50);
        }
        throw new Xunit.Sdk.XunitException($"the log never got '{text}'");
    }

    /// <summary>Fills the game's bar with named social actions, refreshes it and reads what it shows.</summary>
    protected static List<string> Refresh(params (string Name, float Score, bool Playable)[] candidates)
    {
        RecommendBar bar = RecommendBar.Instance;
        bar.Candidates.Clear();
        bar.Candidates.AddRange(candidates.Select(candidate => new RecommendCandidate
        {
            ActionName = candidate.Name,
            Score = candidate.Score,
            IsPlayable = candidate.Playable,
        }));
        bar.Refresh();
        return bar.Shown.Select(shown => shown.ActionName).ToList();
    }

    public void Dispose()
    {
        Console.SetOut(_console);
        try
        {
            Directory.Delete(Path.GetDirectoryName(Paths.BepInExRootPath)!, true);
        }
        catch (IOException)
        {
        }
    }
}
