/*
 * Drives BorderlessWindowSession through its Tick method and checks the status text it returns.
 * Time advances only through the seconds each test passes. FakeWindow answers Inspect with
 * whatever State the test last set and counts RequestWindowed and ApplyBorderless calls. Tests
 * change State between ticks to mimic how the game reacts. They cover the path from exclusive
 * fullscreen to a confirmed borderless window, the waits for focus, idle input and a visible
 * window, and a timeout whose failure persists.
 */
using EvdaVo.GlassHelper.Core;
using Xunit;

namespace EvdaVo.GlassHelper.Tests;

public sealed class BorderlessWindowSessionTests
{
    private static readonly WindowArea Monitor = new(0, 0, 1920, 1080);
    /// <summary>
    /// The arguments follow Inspect's order: client area, monitor, frame, visible, minimized,
    /// foreground, idle input. The client area fills the monitor, there is no frame, and the window
    /// is visible, not minimized, focused and idle.
    /// </summary>
    private static readonly GameWindowState Fullscreen = new(Monitor, Monitor, false, true, false, true, true);
    /// <summary>
    /// A 1280x720 framed window at (100,100) on the same monitor, which is what the game shows
    /// after leaving exclusive fullscreen.
    /// </summary>
    private static readonly GameWindowState Framed = Fullscreen with { Client = new WindowArea(100, 100, 1280, 720), HasFrame = true };

    private sealed class FakeWindow : IGameWindow
    {
        public GameWindowState? State = Fullscreen;
        public int Toggles, Borderless;
        public GameWindowState? Inspect(IntPtr window) => State;
        public void RequestWindowed(IntPtr window) => Toggles++;
        public void ApplyBorderless(IntPtr window, WindowArea monitor) => Borderless++;
    }

    /// <summary>
    /// Handle defaults to 1; passing another handle makes the session treat it as a new game
    /// window.
    /// </summary>
    private static string Tick(BorderlessWindowSession session, GameWindowMode? mode, double seconds, nint handle = 1) =>
        session.Tick(handle, mode, TimeSpan.FromSeconds(seconds), CancellationToken.None);

    [Fact]
    public void LeavesExclusiveFullscreenThenAppliesBorderless()
    {
        var window = new FakeWindow();
        var session = new BorderlessWindowSession(window);
        Assert.EndsWith("waiting for the window to settle...", Tick(session, GameWindowMode.ExclusiveFullscreen, 10));
        Assert.EndsWith("Waiting for windowed mode...", Tick(session, GameWindowMode.ExclusiveFullscreen, 10.5));
        Assert.EndsWith("leave exclusive fullscreen...", Tick(session, GameWindowMode.ExclusiveFullscreen, 11));
        // Switching to Framed mimics the game obeying Alt+Enter.
        window.State = Framed;
        Assert.EndsWith("settle...", Tick(session, GameWindowMode.Windowed, 11.2));
        Assert.EndsWith("checking the result...", Tick(session, GameWindowMode.Windowed, 11.7));
        // After ApplyBorderless, the client area covering the whole frameless monitor is what the
        // final check accepts.
        window.State = Fullscreen;
        Assert.Equal("Live display: borderless window covers the current monitor. No restart is needed.", Tick(session, GameWindowMode.Borderless, 12));
        // The whole sequence sent exactly one Alt+Enter and one borderless change.
        Assert.Equal((1, 1), (window.Toggles, window.Borderless));

        // The game restarts in exclusive fullscreen: its new window gets a toggle of its own.
        Assert.EndsWith("settle...", Tick(session, GameWindowMode.ExclusiveFullscreen, 30, handle: 2));
        Assert.EndsWith("Waiting for windowed mode...", Tick(session, GameWindowMode.ExclusiveFullscreen, 30.5, handle: 2));
        Assert.Equal(2, window.Toggles);
    }

    [Fact]
    public void WaitsForFocusAndIdleInput()
    {
        // The window is already framed and windowed but not focused, so setup pauses before any
        // change.
        var window = new FakeWindow { State = Framed with { Foreground = false } };
        var session = new BorderlessWindowSession(window);
        Assert.EndsWith("return focus to the game to finish setup.", Tick(session, GameWindowMode.Windowed, 0));
        window.State = Framed with { InputIdle = false };
        Assert.EndsWith("release the mouse and modifier keys to finish setup.", Tick(session, GameWindowMode.Windowed, 1));
        // Null is Inspect's answer for a handle that no longer names a window.
        window.State = null;
        Assert.EndsWith("waiting for the game window to be visible.", Tick(session, GameWindowMode.Windowed, 2));
        Assert.Equal(0, window.Borderless);
    }

    [Fact]
    public void FailsAfterFiveSecondsAndTheFailureSticks()
    {
        var window = new FakeWindow();
        var session = new BorderlessWindowSession(window);
        Tick(session, GameWindowMode.ExclusiveFullscreen, 0);
        Tick(session, GameWindowMode.ExclusiveFullscreen, 0.5);
        // The 5.5-second tick still sees exclusive fullscreen, so the session gives up. The next
        // tick keeps failing even though the mode then reads Borderless.
        Assert.StartsWith("Live display unavailable: The game did not confirm leaving exclusive fullscreen.", Tick(session, GameWindowMode.ExclusiveFullscreen, 5.5));
        Assert.StartsWith("Live display unavailable: The game did not confirm", Tick(session, GameWindowMode.Borderless, 6));

        // A fresh session that starts windowed never toggles. Inspect keeps returning the 1280x720
        // frame after the borderless change, so the size check fails once five seconds pass.
        window = new FakeWindow { State = Framed };
        session = new BorderlessWindowSession(window);
        Tick(session, GameWindowMode.Windowed, 0);
        Tick(session, GameWindowMode.Windowed, 0.5);
        Assert.EndsWith("checking the new window size...", Tick(session, GameWindowMode.Windowed, 5));
        Assert.StartsWith("Live display unavailable: The game did not keep the requested borderless window size.", Tick(session, GameWindowMode.Windowed, 5.5));
    }
}
