/*
 * Stand-in for Exiled's Toolkit, another plug-in that applies settings while the game runs: Watch
 * applies now and again whenever one of the given entries changes its value.
 */
using System;
using BepInEx.Configuration;

namespace ExiledToolkit;

public static class LiveSettings
{
    public static void Watch(Action apply, params ConfigEntryBase[] entries)
    {
        apply();
        foreach (ConfigEntryBase entry in entries)
            entry.SettingChanged += (_, _) => apply();
    }
}
