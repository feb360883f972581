/*
 * The main window. Start opens a session: each timer tick makes the saved display settings
 * borderless until they are, attaches to the game once its window is there (opening its process
 * and locating the engine's metadata on a background task), drives the live window through
 * BorderlessWindowSession, and keeps an overlay over the game's client area with one label per
 * glass. Clicking a label opens GlassEditorForm for that glass. Stop, or closing the window, ends
 * the session. Changed status lines and edit results go into session.log with the time.
 */
using System.Diagnostics;
using EvdaVo.GlassHelper.Core;

namespace EvdaVo.GlassHelper;

public partial class GlassHelperForm : Form
{
    /// <summary>
    /// After each attempt to open the process, the next one waits this long.
    /// </summary>
    private static readonly TimeSpan AttachRetry = TimeSpan.FromSeconds(3);
    /// <summary>
    /// The same instance drives BorderlessWindowSession and measures the client area for the
    /// overlay.
    /// </summary>
    private readonly Win32GameWindow gameWindow = new();
    /// <summary>
    /// Labels are reused from tick to tick, and label i shows snapshot.Glasses[i].
    /// </summary>
    private readonly List<Label> glassLabels = new();
    private BoundedSessionLog? log;
    private CancellationTokenSource? session;
    /// <summary>
    /// It restarts with each session, so attach retries and window-session timing count from Start.
    /// </summary>
    private Stopwatch clock = new();
    private BorderlessWindowSession? windowSession;
    private GameProcess? process;
    /// <summary>
    /// It is non-null while the background search runs, and until a later tick turns its result
    /// into a reader.
    /// </summary>
    private Task<EngineGlobals>? locating;
    private GameReader? reader;
    /// <summary>
    /// This is the window seen on the previous tick. A different handle, including zero, drops the
    /// open process.
    /// </summary>
    private IntPtr attachedWindow;
    /// <summary>
    /// This is the earliest clock time at which Attach may open the process again.
    /// </summary>
    private TimeSpan attachAt;
    /// <summary>
    /// After AlreadyBorderless or Updated, the settings file is not read again during this session.
    /// </summary>
    private bool settingsDone;
    private string settingsLine = "", attachLine = "";
    /// <summary>
    /// These are the lines shown on the last tick, so only new ones are logged.
    /// </summary>
    private string[] shownLines = [];
    private OverlayForm? overlay;

    public GlassHelperForm()
    {
        InitializeComponent();
    }

    private void Start_Click(object? sender, EventArgs e)
    {
        if (session is null) StartSession();
        else StopSession();
    }

    private void StartSession()
    {
        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EvdaVo", "GlassHelper");
        Directory.CreateDirectory(folder);
        log = new BoundedSessionLog(Path.Combine(folder, "session.log"));
        session = new CancellationTokenSource();
        // With a fresh clock and attachAt at zero, the first attach happens on the first tick that
        // finds the window.
        clock = Stopwatch.StartNew();
        windowSession = new BorderlessWindowSession(gameWindow);
        settingsDone = false;
        settingsLine = attachLine = "";
        attachAt = TimeSpan.Zero;
        startButton.Text = "Stop";
        Log("Session started.");
        sessionTimer.Start();
    }

    private void StopSession()
    {
        sessionTimer.Stop();
        // Cancelling ends the background metadata search. Locating is then dropped without waiting
        // for it.
        session?.Cancel();
        overlay?.Close();
        overlay = null;
        glassLabels.Clear();
        process?.Dispose();
        process = null;
        locating = null;
        reader = null;
        // This is written before the log is disposed, so the stop line is kept.
        Log("Session stopped.");
        log?.Dispose();
        log = null;
        session?.Dispose();
        session = null;
        shownLines = [];
        startButton.Text = "Start";
        statusLabel.Text = "Stopped. Click Start to prepare the game again.";
    }

    private void SessionTimer_Tick(object? sender, EventArgs e)
    {
        // A tick already queued after StopSession finds session null and does nothing.
        if (session is null || windowSession is null) return;
        var token = session.Token;
        var lines = new List<string>();
        try
        {
            // Until it succeeds, the settings file is tried again on every 250 ms tick.
            if (!settingsDone) settingsLine = EnsureSettings(token);
            lines.Add(settingsLine);
            IntPtr window = Win32GameWindow.Find();
            if (window != attachedWindow)
            {
                // A closed or restarted game leaves nothing to read in the process opened before.
                attachedWindow = window;
                process?.Dispose();
                process = null;
                locating = null;
                reader = null;
            }
            if (window != IntPtr.Zero && reader is null) Attach(window, token);
            if (attachLine.Length > 0) lines.Add(attachLine);
            // With no reader yet, the window session gets a null mode.
            lines.Add(windowSession.Tick(window, reader?.ReadWindowMode(), clock.Elapsed, token));
            // Glasses are read only when a reader exists and the window can be inspected.
            if (window != IntPtr.Zero && reader is not null && gameWindow.Inspect(window) is { } state)
            {
                var result = reader.Read(state.Client.Width, state.Client.Height, token);
                ShowGlasses(result.Snapshot, state.Client);
                lines.Add(result.Status);
            }
        }
        catch (OperationCanceledException) { return; }
        catch (Exception exception) { lines.Add(exception.Message); }
        ShowStatus(lines);
    }

    private string EnsureSettings(CancellationToken token)
    {
        try
        {
            var result = new GameDisplaySettings(GameDisplaySettings.DefaultPath).EnsureBorderless(() => Win32GameWindow.Find() != IntPtr.Zero, token);
            // Missing, waiting, or an exception leaves settingsDone false, so the next tick
            // retries.
            settingsDone = result.Status is DisplaySettingsStatus.AlreadyBorderless or DisplaySettingsStatus.Updated;
            return result.Status switch
            {
                DisplaySettingsStatus.AlreadyBorderless => "Saved settings: already borderless.",
                DisplaySettingsStatus.Updated => "Saved settings: set to borderless. The previous file is kept as " + result.BackupPath + ".",
                DisplaySettingsStatus.Missing => "Saved settings: waiting for the game to create " + result.ConfigPath + ".",
                _ => "Saved settings: waiting for the game to close before they are made borderless.",
            };
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            return "Saved settings: " + exception.Message;
        }
    }

    /// <summary>
    /// Opens the game's process and locates the engine's metadata on a background task; a later
    /// tick makes the reader from its result, or shows its failure and tries again a few seconds
    /// later.
    /// </summary>
    private void Attach(IntPtr window, CancellationToken token)
    {
        if (locating is null)
        {
            // For example, an attempt at 10 s sets attachAt to 13 s, and ticks before then return
            // here.
            if (clock.Elapsed < attachAt) return;
            attachAt = clock.Elapsed + AttachRetry;
            try { process = new GameProcess(window); }
            catch (Exception exception) { attachLine = "Game memory: " + exception.Message; return; }
            // The lambda captures this local, so it is not affected when the field is later nulled
            // or replaced.
            var opened = process;
            // Locate reports lines from a worker thread, and BeginInvoke moves each one to the UI
            // thread before it reaches the log.
            locating = Task.Run(() => UnrealMemory.Locate(opened, opened.ModuleBase, token, line => BeginInvoke(new Action(() => Log(line)))), token);
            attachLine = "Game memory: locating the engine's metadata...";
            return;
        }
        // Until the task finishes, each tick returns and keeps showing the "locating" line.
        if (!locating.IsCompleted) return;
        try
        {
            // GetResult rethrows the task's own exception rather than an AggregateException.
            reader = new GameReader(process!, locating.GetAwaiter().GetResult());
            attachLine = "";
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception exception)
        {
            attachLine = "Game memory: " + exception.Message + " Trying again shortly.";
            process?.Dispose();
            process = null;
        }
        finally { locating = null; }
    }

    private void ShowGlasses(GameSnapshot snapshot, WindowArea client)
    {
        if (overlay is null)
        {
            // The overlay is created on first use and owned by the main window.
            overlay = new OverlayForm();
            overlay.Show(this);
        }
        overlay.Bounds = new Rectangle(client.X, client.Y, client.Width, client.Height);
        // Labels are only ever added. When there are fewer glasses, the extra labels are hidden.
        while (glassLabels.Count < snapshot.Glasses.Length)
        {
            var label = new Label
            {
                AutoSize = true,
                BackColor = Color.FromArgb(247, 121, 177),
                ForeColor = Color.FromArgb(18, 21, 31),
                Font = new Font("Segoe UI", 12F, FontStyle.Bold),
                Cursor = Cursors.Hand,
                Padding = new Padding(4, 2, 4, 2),
            };
            label.Click += Glass_Click;
            glassLabels.Add(label);
            overlay.Controls.Add(label);
        }
        for (int i = 0; i < glassLabels.Count; i++)
        {
            var label = glassLabels[i];
            label.Visible = i < snapshot.Glasses.Length;
            if (!label.Visible) continue;
            var glass = snapshot.Glasses[i];
            label.Tag = glass;
            label.Text = glass.Alcohol.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // For example, X 0.5 in a 1280-wide client gives left 640.
            label.Location = new Point((int)(glass.X * snapshot.Width), (int)(glass.Y * snapshot.Height));
        }
    }

    /// <summary>
    /// Runs on the UI thread, since UnrealMemory's caches are not thread-safe.
    /// </summary>
    private void Glass_Click(object? sender, EventArgs e)
    {
        // Glasses without an edit token, stale labels and clicks after Stop do nothing.
        if (sender is not Label { Tag: GlassValue { EditToken: { } editToken } glass } label || reader is null || session is null) return;
        // The reader and token are captured at click time, so the callback keeps using them even
        // if the fields change during the dialog.
        var current = reader;
        var token = session.Token;
        // The game window is found before the dialog opens, so focus can return to it afterwards.
        IntPtr window = Win32GameWindow.Find();
        using var editor = new GlassEditorForm { Location = label.PointToScreen(new Point(0, label.Height)) };
        editor.Configure(glass.Alcohol, value =>
        {
            try
            {
                var result = current.Apply(editToken, value, token);
                Log($"Glass {result.Id}: alcohol set to {result.Alcohol}.");
                // Apply is synchronous, so its result is wrapped in a task that has already
                // completed.
                return Task.FromResult(result);
            }
            catch (Exception exception)
            {
                Log($"Glass {glass.Id}: edit failed. {exception.Message}");
                // The failure is logged and then rethrown, so the callback's caller still sees it.
                throw;
            }
        });
        editor.ShowDialog(this);
        if (editor.ReturnFocusOnClose) NativeMethods.SetForegroundWindow(window);
    }

    private void ShowStatus(List<string> lines)
    {
        // Except gives distinct lines not shown last time. For example, going from [A, B] to [A,
        // C] logs only C.
        foreach (var line in lines.Except(shownLines)) Log(line);
        shownLines = lines.ToArray();
        statusLabel.Text = string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// Outside a session the log is null and nothing is written.
    /// </summary>
    private void Log(string line) => log?.Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + line + "\r\n");

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // Closing the window with a session running releases the process handle and the overlay.
        if (session is not null) StopSession();
        base.OnFormClosing(e);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            components?.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Borderless, topmost and without a taskbar entry; it is shown without activation, so it
    /// never takes focus from the game.
    /// </summary>
    private sealed class OverlayForm : Form
    {
        public OverlayForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            // The background colour is also the transparency key, so only the labels appear over
            // the game.
            BackColor = TransparencyKey = Color.FromArgb(1, 1, 1);
        }

        protected override bool ShowWithoutActivation => true;
    }
}
