/*
 * Drives a game window toward borderless fullscreen and keeps a size-capped session log.
 * BorderlessWindowSession is polled through Tick, which reads window state from IGameWindow and
 * reports each stage as a status string. It acts only once the window is visible, focused,
 * input-idle and unchanged for half a second, then either asks the game to leave exclusive
 * fullscreen or applies borderless geometry. BoundedSessionLog is a TextWriter over a newly
 * created file that drops older whole lines before a write would pass its cap.
 */
using System.Text;

namespace EvdaVo.GlassHelper.Core;

public readonly record struct WindowArea(int X, int Y, int Width, int Height);

public sealed record GameWindowState(WindowArea Client, WindowArea Monitor,
    bool HasFrame, bool Visible, bool Minimized, bool Foreground, bool InputIdle)
{
    // Requires positive dimensions so invalid geometry can never look complete.
    public bool CoversMonitor =>
        !HasFrame && Client == Monitor && Monitor.Width > 0 && Monitor.Height > 0;
}

public sealed class BorderlessWindowSession
{
    private readonly IGameWindow window;
    private nint current;
    private bool toggleRequested;
    private bool frameRequested;
    private bool completed;
    private TimeSpan toggleAt;
    private TimeSpan frameAt;
    private TimeSpan stableSince;
    private (WindowArea Client, WindowArea Monitor, GameWindowMode Mode)? previous;
    private string? failure;

    public BorderlessWindowSession(IGameWindow windowApi) => window = windowApi;

    public string Tick(nint handle, GameWindowMode? mode, TimeSpan now, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        // Failure is never cleared, so once Fail has run every later tick returns the same
        // message.
        if (failure is not null) return failure;
        if (handle == 0) return "Live display: waiting for the game window.";
        if (current != handle)
        {
            current = handle;
            previous = null;
            completed = frameRequested = toggleRequested = false;
        }
        var state = window.Inspect(handle);
        if (state is null || !state.Visible || state.Minimized)
        {
            previous = null;
            return "Live display: waiting for the game window to be visible.";
        }
        if (mode is null)
            return "Live display: waiting for the game's display-mode information.";
        if (!Enum.IsDefined(mode.Value)) return Fail("The game's display mode is unsupported.");
        // Success is judged from the current geometry rather than from the request flags, so a
        // window that already covers its monitor finishes with no request.
        if (mode != GameWindowMode.ExclusiveFullscreen && state.CoversMonitor)
        {
            completed = true;
            return "Live display: borderless window covers the current monitor. No restart is needed.";
        }
        if (completed)
            return "Live display: the window changed after setup. Click Stop, then Start to prepare it again.";
        if (toggleRequested && mode == GameWindowMode.ExclusiveFullscreen)
            return now - toggleAt < TimeSpan.FromSeconds(5)
                ? "Live display: waiting for the game to leave exclusive fullscreen..."
                : Fail("The game did not confirm leaving exclusive fullscreen.");
        // frameRequested is cleared only by a new handle, so after a borderless request the
        // session ends either in the covering success above or in this failure.
        if (frameRequested)
            return now - frameAt < TimeSpan.FromSeconds(5)
                ? "Live display: checking the new window size..."
                : Fail("The game did not keep the requested borderless window size.");
        if (!state.Foreground || !state.InputIdle)
        {
            previous = null;
            return state.Foreground ? "Live display: release the mouse and modifier keys to finish setup."
                : "Live display: return focus to the game to finish setup.";
        }
        var key = (state.Client, state.Monitor, mode.Value);
        // Example: a key first seen at 10.0 s sets stableSince to 10.0; a tick at 10.3 s still
        // waits, and the first tick at or after 10.5 s with the same key proceeds.
        if (previous != key) { previous = key; stableSince = now; }
        if (now - stableSince < TimeSpan.FromMilliseconds(500))
            return "Live display: waiting for the window to settle...";
        token.ThrowIfCancellationRequested();
        // Cancellation from the calls below reaches the caller; any other exception becomes the
        // permanent failure message.
        try
        {
            if (mode == GameWindowMode.ExclusiveFullscreen)
            {
                toggleRequested = true;
                toggleAt = now;
                window.RequestWindowed(handle);
                // Cleared so the windowed geometry the game reports next must settle for another
                // 500 ms before borderless is applied.
                previous = null;
                return "Live display: requested the game's fullscreen toggle. Waiting for windowed mode...";
            }
            frameRequested = true;
            frameAt = now;
            window.ApplyBorderless(handle, state.Monitor);
            return "Live display: borderless window requested; checking the result...";
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception exception) { return Fail(exception.Message); }
    }

    private string Fail(string reason) => failure =
        "Live display unavailable: " + reason +
        " Select Windowed or Borderless in the game's settings, then click Stop and Start. No game restart is required.";
}

public sealed class BoundedSessionLog : TextWriter
{
    public const int MaximumBytes = 5 * 1024 * 1024;
    public const int RetainedBytes = 2 * 1024 * 1024;
    private static readonly UTF8Encoding Utf8 = new(false);
    private readonly FileStream file;
    private readonly int maximumBytes;
    private readonly int retainedBytes;

    public BoundedSessionLog(string path) : this(path, MaximumBytes, RetainedBytes) { }

    internal BoundedSessionLog(string path, int maximumBytes, int retainedBytes)
    {
        if (retainedBytes < 128 || maximumBytes <= retainedBytes)
            throw new ArgumentOutOfRangeException(nameof(retainedBytes));
        this.maximumBytes = maximumBytes;
        this.retainedBytes = retainedBytes;
        // FileMode.Create truncates any existing file, so each session log starts empty.
        file = new(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
    }

    public override Encoding Encoding => Utf8;
    public override void Write(string? value)
    {
        if (string.IsNullOrEmpty(value)) return;
        var bytes = Utf8.GetBytes(value);
        if (bytes.Length > maximumBytes)
        {
            var marker = Utf8.GetBytes(
                "[Earlier text in this oversized log entry was removed.]\r\n");
            // Keeps only the tail that fits beside the 57-byte marker: with maximum 200 and
            // retained 150, min(150, 143) keeps the last 143 bytes, 200 in total.
            int start = bytes.Length - Math.Min(retainedBytes, maximumBytes - marker.Length);
            while (start < bytes.Length && (bytes[start] & 0xC0) == 0x80) start++;
            var bounded = new byte[marker.Length + bytes.Length - start];
            marker.CopyTo(bounded, 0);
            bytes.AsSpan(start).CopyTo(bounded.AsSpan(marker.Length));
            bytes = bounded;
        }
        if (file.Length + bytes.Length > maximumBytes)
            // Leave enough room for this complete write before storing it.
            Trim(Math.Min(retainedBytes, maximumBytes - bytes.Length));
        file.Position = file.Length;
        file.Write(bytes);
        file.Flush();
    }
    public override void Write(char value) => Write(value.ToString());
    public override void Write(char[] buffer, int index, int count) => Write(new string(buffer, index, count));

    /// <summary>
    /// Keeps at most budget bytes from the end and drops any partial first line. Example: file
    /// ab\ncd\n with budget 4 gives cut 2; byte 1 is b, not a newline, so the leading \n fragment
    /// goes and cd\n (3 bytes) moves to the start.
    /// </summary>
    private void Trim(int budget)
    {
        long cut = Math.Max(0, file.Length - budget);
        // Reading the byte before cut shows whether cut starts a line and leaves the position at
        // cut for the read below; when cut is 0 nothing is read.
        file.Position = cut > 0 ? cut - 1 : 0;
        bool isLine = cut == 0 || file.ReadByte() == '\n';
        var bytes = new byte[checked((int)(file.Length - cut))];
        file.ReadExactly(bytes);
        int firstLine = isLine ? 0 : Array.IndexOf(bytes, (byte)'\n') + 1;
        // With no newline in the kept tail, it is all one partial line and the file is emptied.
        if (!isLine && firstLine == 0) firstLine = bytes.Length;
        file.Position = 0;
        file.Write(bytes.AsSpan(firstLine));
        file.SetLength(bytes.Length - firstLine);
    }
    public override void Flush() => file.Flush();
    protected override void Dispose(bool disposing)
    {
        if (disposing) file.Dispose();
        base.Dispose(disposing);
    }
}
