/*
 * Drives the page watch from Unity's frame loop, passing the millisecond tick count to the shared
 * WebPage each frame and reporting an exception once instead of letting it escape.
 */
using System;
using UnityEngine;

namespace QuickActions.Adapters;

/// <summary>
/// Puts the script back if the game's web page has navigated away from it.
/// </summary>
public sealed class PageTicker : MonoBehaviour
{
    /// <summary>
    /// Set once the plugin is running, before the game can create this.
    /// </summary>
    internal static WebPage? Page;

    /// <summary>
    /// IL2CPP-injected types need this pointer constructor so that the game can create the
    /// component.
    /// </summary>
    public PageTicker(IntPtr pointer) : base(pointer)
    {
    }

    private void Update()
    {
        try
        {
            Page?.KeepInstalled(Environment.TickCount64);
        }
        catch (Exception exception)
        {
            PatchKit.Fail("keeping the page script in the web UI, the row may not scroll", exception);
        }
    }
}
