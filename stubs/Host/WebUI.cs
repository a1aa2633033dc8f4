/*
 * Stand-in for the game's web UI: it loads its page (page.html) into AngleSharp with scripting,
 * runs scripts in it and hands on the page's console messages. Navigating loads the page anew,
 * which drops whatever a script installed.
 */
using System;
using System.IO;
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Js;

namespace GameCore.HotUpdate;

public sealed class WebUI : BaseSingleton<WebUI>, IConsoleLogger
{
    private readonly IBrowsingContext _browser;

    private IDocument? _page;

    public WebUI() => _browser = BrowsingContext.New(Configuration.Default.WithJs().WithConsoleLogger(_ => this));

    /// <summary>Each console.log of the page, its values joined by spaces.</summary>
    public event Action<string>? ConsoleMessage;

    public void Navigate()
    {
        using var reader = new StreamReader(typeof(WebUI).Assembly.GetManifestResourceStream("page.html")!);
        string html = reader.ReadToEnd();
        _page = _browser.OpenAsync(request => request.Content(html)).GetAwaiter().GetResult();
    }

    /// <summary>Runs a script in the page; throws while no page is loaded.</summary>
    public object? Run(string script) =>
        (_page ?? throw new InvalidOperationException("no page is loaded")).ExecuteScript(script);

    void IConsoleLogger.Log(object[] values) => ConsoleMessage?.Invoke(string.Join(" ", values));
}
