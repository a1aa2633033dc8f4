/*
 * Checks that the page script stays installed. One test runs it through the loaded plug-in, with
 * engine frames and the stubbed web UI. Two test a ScriptWatch alone, stepped at chosen
 * milliseconds with chosen answers.
 */
using System;
using System.Linq;
using GameCore.HotUpdate;
using QuickActions.Adapters;
using QuickActions.Core;
using UnityEngine;
using Xunit;

namespace QuickActions.Tests;

public sealed class WebPageTests : HostTest
{
    [Fact]
    public void The_ticker_installs_the_script_when_missing_leaves_it_while_ok_and_installs_it_after_navigation()
    {
        Load();
        WebUI page = WebUI.Instance;
        page.Navigate();

        // The first frame sends the probe. The second frame passes the probe's tagged console
        // answer to the watch, which then installs the script.
        MonoBehaviour.RunFrame();
        MonoBehaviour.RunFrame();
        Assert.Equal(1, Installs());
        Assert.Equal(true, page.Run("window.__slquickactions === true"));

        // One check interval past the current tick count. The probe sent here finds the script, so
        // no second install follows.
        long now = Environment.TickCount64 + ScriptWatch.CheckMilliseconds;
        PageTicker.Page!.KeepInstalled(now);
        PageTicker.Page.KeepInstalled(now + 1);
        Assert.Equal(1, Installs());

        page.Navigate();
        PageTicker.Page.KeepInstalled(now + 2 * ScriptWatch.CheckMilliseconds);
        PageTicker.Page.KeepInstalled(now + 2 * ScriptWatch.CheckMilliseconds + 1);
        Assert.Equal(2, Installs());
        Assert.Equal(true, page.Run("window.__slquickactions === true"));
    }

    [Fact]
    public void No_answer_waits_until_the_deadline_then_installs_nothing_and_probes_again_two_seconds_later()
    {
        var watch = new ScriptWatch();

        Assert.Equal(PageCall.Probe, watch.Step(1000, null));
        Assert.Equal(PageCall.Nothing, watch.Step(5999, null));
        // After the probe at 1000, the step at 6000 installs nothing. A late 'missing' at 7999 is
        // ignored, and the next probe comes at 8000.
        Assert.Equal(PageCall.Nothing, watch.Step(6000, null));
        Assert.Equal(PageCall.Nothing, watch.Step(7999, "missing"));
        Assert.Equal(PageCall.Probe, watch.Step(8000, null));
    }

    [Fact]
    public void A_probe_not_sent_is_tried_again_two_seconds_later()
    {
        var watch = new ScriptWatch();

        Assert.Equal(PageCall.Probe, watch.Step(1000, null));
        watch.NotSent(1000);
        Assert.Equal(PageCall.Nothing, watch.Step(2999, "missing"));
        Assert.Equal(PageCall.Probe, watch.Step(3000, null));
    }

    private int Installs() => ConsoleText.Split('\n').Count(line => line.Contains("installed the page script"));
}
