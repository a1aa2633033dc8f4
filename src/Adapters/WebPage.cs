/*
 * Carries out ScriptWatch's calls against the game's web UI, once the game has one: a probe that
 * logs its answer to the page's console behind a tag, and the page script, read from this
 * assembly. The latest tagged console message is the answer for the next step.
 */
using System;
using System.IO;
using GameCore.HotUpdate;
using QuickActions.Core;

namespace QuickActions.Adapters;

/// <summary>
/// Keeps the page script in the game's web page, putting it back after the page navigates.
/// </summary>
internal sealed class WebPage
{
    private const string AnswerTag = "[quickactions] ";

    private static readonly string Script = ReadScript();

    private readonly Action<string> _log;

    private readonly ScriptWatch _watch = new();

    private WebUI? _ui;

    private string? _answer;

    public WebPage(Action<string> log) => _log = log;

    /// <summary>
    /// One step of the watch; does nothing while the game has no web UI.
    /// </summary>
    public void KeepInstalled(long now)
    {
        WebUI? ui = GameSingleton.Existing<WebUI>();
        if (ui is null)
            return;
        if (ui != _ui)
        {
            ui.ConsoleMessage += OnConsoleMessage;
            _ui = ui;
        }

        // An answer is used once, so a later probe never reads an earlier probe's answer.
        string? answer = _answer;
        _answer = null;
        switch (_watch.Step(now, answer))
        {
            case PageCall.Probe:
                try
                {
                    ui.Run($"console.log('{AnswerTag}' + ({ScriptWatch.Probe}))");
                }
                catch (Exception)
                {
                    _watch.NotSent(now);
                }
                break;
            case PageCall.Install:
                ui.Run(Script);
                _log("installed the page script");
                break;
        }
    }

    private void OnConsoleMessage(string message)
    {
        if (message.StartsWith(AnswerTag, StringComparison.Ordinal))
            _answer = message[AnswerTag.Length..];
    }

    private static string ReadScript()
    {
        using var reader = new StreamReader(typeof(WebPage).Assembly.GetManifestResourceStream("page-script.js")!);
        return reader.ReadToEnd();
    }
}
