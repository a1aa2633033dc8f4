/*
 * Schedules page checks from a millisecond clock, with at most one probe outstanding at a time.
 * Each Step returns nothing to do, a probe or a reinstall, and the caller performs it and passes
 * the page's answer into later steps.
 */
namespace QuickActions.Core;

/// <summary>A call to make against the web page.</summary>
public enum PageCall
{
    Nothing,

    Probe,

    Install,
}

/// <summary>
/// Keeps the script running in the web page, including after the page navigates.
/// </summary>
/// <remarks>
/// Navigating the page unloads it and everything installed on it, so the script is
/// gone and the row quietly goes back to three cells.
///
/// So after installing, a probe goes out every two seconds that asks whether the
/// script is still there, and the script is installed again once the page answers
/// that it is missing. A page that gives no answer within five seconds is left alone
/// until the next probe.
/// </remarks>
public sealed class ScriptWatch
{
    public const long CheckMilliseconds = 2000;

    public const long AnswerWaitMilliseconds = 5000;

    /// <summary>
    /// Evaluates to 'ok' when the installed script has set window.__slquickactions, and to
    /// 'missing' otherwise.
    /// </summary>
    public const string Probe = "window.__slquickactions?'ok':'missing'";

    public const string Present = "ok";

    private bool _isAwaitingAnswer;

    private long _answerDueAt;

    private long _nextProbeAt;

    /// <summary>
    /// The answer is read only while a probe is pending and is ignored at other times; because
    /// _nextProbeAt starts at 0, the first call with a non-negative now probes at once.
    /// </summary>
    public PageCall Step(long now, string? answer)
    {
        if (_isAwaitingAnswer)
            return Settle(now, answer);
        if (now < _nextProbeAt)
            return PageCall.Nothing;

        _isAwaitingAnswer = true;
        _answerDueAt = now + AnswerWaitMilliseconds;
        return PageCall.Probe;
    }

    /// <summary>
    /// Starts over when the probe could not be sent at all.
    /// </summary>
    /// <remarks>
    /// A probe that was never sent is no evidence, and waiting five seconds for an answer
    /// could only end in another attempt that also fails.
    /// </remarks>
    public void NotSent(long now)
    {
        _isAwaitingAnswer = false;
        _nextProbeAt = now + CheckMilliseconds;
    }

    private PageCall Settle(long now, string? answer)
    {
        // The answer travels as a console message, so the game reads it on a later frame.
        // Until the deadline, no answer only means it has not arrived yet.
        if (answer is null && now < _answerDueAt)
            return PageCall.Nothing;

        _isAwaitingAnswer = false;
        _nextProbeAt = now + CheckMilliseconds;

        // For a probe sent at 1000, an answer of 'missing' at 1100 returns Install and sets the
        // next probe at 3100; no answer by 6000 returns Nothing and sets the next probe at 8000.
        if (answer is not null && answer != Present)
            return PageCall.Install;

        // An answer other than "ok" means the page navigated and took the script with it.
        // No answer at all means the page is not answering yet, so the next probe asks again.
        return PageCall.Nothing;
    }
}
