/*
 * Sends each message to the BepInEx console at once and queues a timestamped copy for the file. A
 * single thread-pool worker appends the queued lines in batches. The _isAppending flag keeps that
 * worker alone, and _gate keeps it from touching the file while the start-up trim does.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using BepInEx.Logging;
using QuickActions.Core;

namespace QuickActions.Adapters;

/// <summary>
/// Writes to the BepInEx console and, on a background thread, to our own file next to the game.
/// </summary>
/// <remarks>
/// Hooks call this on Unity's main thread, where a synchronous file write would stall the
/// game, so lines are queued and appended by one worker on the thread pool.
/// </remarks>
internal sealed class QuickActionsLog
{
    // Trim the file once it is over 1 MB, keeping about the last 200 KB.
    private const long TrimAboveBytes = 1_048_576L;

    private const int KeepBytes = 204_800;

    private readonly ManualLogSource _bepinex;

    private readonly string _path;

    // Cached so each queued append does not allocate a new delegate.
    private readonly WaitCallback _appendPending;

    // Set and cleared from different threads through Interlocked, which has no bool overload;
    // 1 means a worker is appending.
    private int _isAppending;

    public QuickActionsLog(ManualLogSource bepinex, string path)
    {
        _bepinex = bepinex;
        _path = path;
        _appendPending = AppendPending;
    }

    private readonly object _gate = new();

    private readonly ConcurrentQueue<string> _pending = new();

    public void Write(string message)
    {
        // A console logger that throws must not take the caller down with it.
        try
        {
            // Hook failures go out as errors so they stand out from routine lines.
            if (HookFailure.Is(message))
                _bepinex.LogError(message);
            else
                _bepinex.LogInfo(message);
        }
        catch (Exception)
        {
        }

        // Lines carry the local time of the call rather than of the write, so they stay correct
        // however late the worker runs.
        _pending.Enqueue($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}");
        // Only the caller that flips the flag from 0 to 1 queues a worker; other callers leave
        // their line for the worker already running.
        if (Interlocked.CompareExchange(ref _isAppending, 1, 0) == 0)
            ThreadPool.UnsafeQueueUserWorkItem(_appendPending, null);
    }

    /// <summary>
    /// Trims the file once at start when it has grown past about a megabyte.
    /// </summary>
    public void TrimIfLarge()
    {
        // Holding _gate keeps an append from writing while the file is read and rewritten; any
        // exception is swallowed, so a failed trim never stops start-up.
        lock (_gate)
        {
            try
            {
                FileInfo info = new(_path);
                if (!info.Exists || info.Length <= TrimAboveBytes)
                    return;

                // Keep only the recent tail, starting at a line boundary.
                byte[] bytes = File.ReadAllBytes(_path);
                // For a 1,572,864-byte file, cut is 1,368,064; the kept part starts after the
                // first newline at or past that byte, or at cut itself when there is no newline.
                int cut = Math.Max(0, bytes.Length - KeepBytes);
                int newline = Array.IndexOf(bytes, (byte)'\n', cut);
                File.WriteAllBytes(_path, bytes[(newline < 0 ? cut : newline + 1)..]);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Drains the queue in batches until the game thread stops enqueueing.
    /// </summary>
    /// <remarks>
    /// The TryDequeue that broke out ends with nothing queued, so without the re-check an
    /// entry that raced the flag off would sit until some later message woke the worker again.
    /// </remarks>
    private void AppendPending(object? _)
    {
        do
        {
            lock (_gate)
            {
                AppendQueuedLines();
            }
            // If another writer takes the flag between this write and the loop condition, that
            // writer's worker takes over and this one exits.
            Volatile.Write(ref _isAppending, 0);
        }
        while (!_pending.IsEmpty && Interlocked.CompareExchange(ref _isAppending, 1, 0) == 0);
    }

    private void AppendQueuedLines()
    {
        try
        {
            using StreamWriter writer = new(
                new FileStream(_path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
            // Lines enqueued during the drain are written in the same pass, since TryDequeue keeps
            // going until the queue is empty.
            while (_pending.TryDequeue(out string? line))
            {
                writer.Write(line);
            }
        }
        catch (Exception)
        {
            // The file being locked or full must not take the game down; drop the queue.
            while (_pending.TryDequeue(out _))
            {
            }
        }
    }
}
