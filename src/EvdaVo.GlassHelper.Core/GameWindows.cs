/*
 * Declares window modes, display-settings outcomes, and the interface for inspecting a game window
 * and making it windowed or borderless.
 */
namespace EvdaVo.GlassHelper.Core;

public enum GameWindowMode
{
    ExclusiveFullscreen,
    Borderless,
    Windowed,
}
public enum DisplaySettingsStatus
{
    AlreadyBorderless,
    Updated,
    Missing,
    WaitingForGameExit,
}

public interface IGameWindow
{
    GameWindowState? Inspect(IntPtr window);
    void RequestWindowed(IntPtr window);
    void ApplyBorderless(IntPtr window, WindowArea monitor);
}
