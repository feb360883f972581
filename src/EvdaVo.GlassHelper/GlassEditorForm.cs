/*
 * Lets the user edit a whole number from -99 to 99 and passes it to an async apply callback
 * supplied through Configure; until Configure runs, Apply and the presets do nothing. Stepping
 * goes through AdjustValue into SetValue. Holding a step button starts repeatTimer, and
 * repeatedClickButton lets the Click that ends a hold be skipped instead of adding one more step.
 * Typed text is filtered on KeyPress and checked again on TextChanged, which rolls back to
 * lastValidInput. While ApplyAsync awaits the callback, busy blocks edits, repeats and user
 * closing; success closes the form and failure shows a message.
 */
using System.Globalization;
using EvdaVo.GlassHelper.Core;

namespace EvdaVo.GlassHelper;

public partial class GlassEditorForm : Form
{
    private const int MinimumAlcohol = -99;
    private const int MaximumAlcohol = 99;
    private const string InputHint = "Hold -/+ to adjust. Enter to apply. Esc to cancel.";

    /// <summary>
    /// Null until Configure runs; ApplyAsync and the presets return early while it is null.
    /// </summary>
    private Func<int, Task<GlassEditResult>>? apply;
    /// <summary>
    /// busy is true only while the callback is awaited. restoringInput keeps ValueBox_TextChanged
    /// from handling its own rollback write.
    /// </summary>
    private bool busy, restoringInput;
    private string lastValidInput = "";
    /// <summary>
    /// Set in OnFormClosing to whether this form was the foreground window when the close went
    /// ahead.
    /// </summary>
    internal bool ReturnFocusOnClose { get; private set; }
    /// <summary>
    /// repeatingButton is the button the timer steps for. repeatedClickButton is set only after a
    /// tick has fired, so AdjustClick can tell a hold from a plain click.
    /// </summary>
    private Button? repeatingButton, repeatedClickButton;
    private int repeatDelta;

    public GlassEditorForm()
    {
        InitializeComponent();
    }

    internal void Configure(int current, Func<int, Task<GlassEditResult>> apply)
    {
        this.apply = apply;
        valueBox.Text = current.ToString(CultureInfo.InvariantCulture);
        valueBox.SelectAll();
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        KeepInsideWorkingArea();
        valueBox.Focus();
        valueBox.SelectAll();
    }

    protected override void OnSizeChanged(EventArgs e)
    {
        base.OnSizeChanged(e);
        KeepInsideWorkingArea();
    }

    /// <summary>
    /// Math.Max keeps each upper bound at or above its lower bound when the form is larger than the
    /// working area, because Math.Clamp throws when min exceeds max. Example: area 0–1920, Width
    /// 400, Left 1700 gives Left 1520.
    /// </summary>
    private void KeepInsideWorkingArea()
    {
        if (!Visible || Opacity == 0 || DesignMode)
        {
            return;
        }

        var workingArea = Screen.FromControl(this).WorkingArea;
        Location = new Point(
            Math.Clamp(Left, workingArea.Left, Math.Max(workingArea.Left,
                workingArea.Right - Width)),
            Math.Clamp(Top, workingArea.Top, Math.Max(workingArea.Top,
                workingArea.Bottom - Height)));
    }

    private async void Minimum_Click(object? sender, EventArgs e)
    {
        await ApplyPresetAsync(MinimumAlcohol);
    }

    private void Decrease_Click(object? sender, EventArgs e)
    {
        AdjustClick(decreaseButton, -1, e);
    }

    private void Zero_Click(object? sender, EventArgs e)
    {
        SetValue(0);
    }

    private void Increase_Click(object? sender, EventArgs e)
    {
        AdjustClick(increaseButton, 1, e);
    }

    private async void Maximum_Click(object? sender, EventArgs e)
    {
        await ApplyPresetAsync(MaximumAlcohol);
    }

    /// <summary>
    /// Presets set the text and apply it at once, and skip both steps if an apply cannot run.
    /// </summary>
    private async Task ApplyPresetAsync(int value)
    {
        if (busy || apply is null)
        {
            return;
        }

        SetValue(value);
        await ApplyAsync();
    }

    private void SetValue(int value, bool focusInput = true)
    {
        if (busy)
        {
            return;
        }

        valueBox.Text = value.ToString(CultureInfo.InvariantCulture);
        statusLabel.Text = InputHint;
        if (focusInput)
        {
            valueBox.Focus();
        }
        valueBox.SelectAll();
    }

    /// <summary>
    /// Unparsable text such as "" or "-" stops any hold and shows the range message instead of
    /// stepping.
    /// </summary>
    private void AdjustValue(int delta, bool focusInput = true)
    {
        if (busy)
        {
            return;
        }

        if (!int.TryParse(valueBox.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var current))
        {
            StopRepeating();
            ShowInvalidValue();
            return;
        }

        // Adding in long rules out overflow before the clamp, and out-of-range text is pulled back
        // in: "9999" plus 1 gives 99, which also ends the hold below.
        var next = (int)Math.Clamp((long)current + delta, MinimumAlcohol, MaximumAlcohol);
        SetValue(next, focusInput);
        if (delta < 0 && next == MinimumAlcohol || delta > 0 && next == MaximumAlcohol)
        {
            StopRepeating();
        }
    }

    /// <summary>
    /// A left mouse Click on the button whose hold already repeated only refocuses the box, so a
    /// hold does not get one extra step. A Click without mouse arguments, such as one from the
    /// keyboard, always steps.
    /// </summary>
    private void AdjustClick(Button button, int delta, EventArgs e)
    {
        var repeatedClick =
            ReferenceEquals(repeatedClickButton, button)
            && e is MouseEventArgs { Button: MouseButtons.Left };
        StopRepeating();
        repeatedClickButton = null;
        if (repeatedClick)
        {
            valueBox.Focus();
            valueBox.SelectAll();
        }
        else
        {
            AdjustValue(delta);
        }
    }

    /// <summary>
    /// The first repeat waits 400 ms. Each later step comes 75 ms after the previous one (see
    /// Tick), so a one-second hold steps about nine times.
    /// </summary>
    private void Adjust_MouseDown(object? sender, MouseEventArgs e)
    {
        if (busy || e.Button != MouseButtons.Left
            || sender is not Button button || !button.Enabled)
        {
            return;
        }

        StopRepeating();
        repeatedClickButton = null;
        repeatingButton = button;
        repeatDelta = ReferenceEquals(button, decreaseButton) ? -1 : 1;
        repeatTimer.Interval = 400;
        repeatTimer.Start();
    }

    /// <summary>
    /// The tick marks the button as repeated before stepping, and it keeps focus on the held
    /// button.
    /// </summary>
    private void RepeatTimer_Tick(object? sender, EventArgs e)
    {
        if (busy || repeatingButton is not { Enabled: true })
        {
            StopRepeating();
            return;
        }

        repeatedClickButton = repeatingButton;
        repeatTimer.Interval = 75;
        AdjustValue(repeatDelta, focusInput: false);
    }

    private void Adjust_MouseUp(object? sender, MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Left)
        {
            return;
        }

        StopRepeating();
        repeatedClickButton = null;
    }

    private void Adjust_MouseLeave(object? sender, EventArgs e)
    {
        StopRepeating();
    }

    /// <summary>
    /// Losing mouse capture ends the hold even when no MouseUp arrives.
    /// </summary>
    private void Adjust_MouseCaptureChanged(object? sender, EventArgs e)
    {
        if (sender is Button { Capture: false })
        {
            StopRepeating();
        }
    }

    private void StopRepeating()
    {
        repeatTimer.Stop();
        repeatingButton = null;
    }

    /// <summary>
    /// Ends any hold and the skip marker, so stepping does not go on while another window is
    /// active.
    /// </summary>
    protected override void OnDeactivate(EventArgs e)
    {
        StopRepeating();
        repeatedClickButton = null;
        base.OnDeactivate(e);
    }

    /// <summary>
    /// Accepts digits with an optional minus at index 0. "", "-" and "-12" pass, and "1-2" fails,
    /// so partial entries are allowed; ApplyAsync still parses the text and checks its range.
    /// </summary>
    private static bool IsValidInput(string text)
    {
        for (var i = 0; i < text.Length; i++)
        {
            var c = text[i];
            if (c < '0' || c > '9')
            {
                if (i != 0 || c != '-') return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Checks the text the key would produce by replacing the selection. With "12" and the "1"
    /// selected, "-" gives "-2" and is allowed. Control characters pass, so pasted text is checked
    /// in TextChanged.
    /// </summary>
    private void ValueBox_KeyPress(object? sender, KeyPressEventArgs e)
    {
        if (char.IsControl(e.KeyChar))
        {
            return;
        }

        var text = valueBox.Text.Remove(valueBox.SelectionStart, valueBox.SelectionLength)
            .Insert(valueBox.SelectionStart, e.KeyChar.ToString());
        e.Handled = !IsValidInput(text);
    }

    private void ValueBox_TextChanged(object? sender, EventArgs e)
    {
        if (restoringInput)
        {
            return;
        }

        if (IsValidInput(valueBox.Text))
        {
            lastValidInput = valueBox.Text;
            if (!busy)
            {
                statusLabel.Text = InputHint;
            }
            return;
        }

        // The caret is limited to the length of the restored text.
        var selection = Math.Min(valueBox.SelectionStart, lastValidInput.Length);
        restoringInput = true;
        try
        {
            valueBox.Text = lastValidInput;
            valueBox.Select(selection, 0);
        }
        finally
        {
            restoringInput = false;
        }
        statusLabel.Text = "Use digits and one leading minus sign only.";
    }

    private void ShowInvalidValue()
    {
        statusLabel.Text = "Enter a whole number from -99 to 99.";
        valueBox.Focus();
    }

    private async void Apply_Click(object? sender, EventArgs e)
    {
        await ApplyAsync();
    }

    /// <summary>
    /// Disables the controls and awaits the callback with the parsed value.
    /// </summary>
    private async Task ApplyAsync()
    {
        if (busy || apply is null)
        {
            return;
        }

        var valid = int.TryParse(valueBox.Text, NumberStyles.Integer,
            CultureInfo.InvariantCulture, out var next)
            && next is >= MinimumAlcohol and <= MaximumAlcohol;
        if (!valid)
        {
            ShowInvalidValue();
            return;
        }

        StopRepeating();
        busy = true;
        valueBox.Enabled = shortcutPanel.Enabled = applyButton.Enabled
            = cancelButton.Enabled = false;
        statusLabel.Text = "Checking the current glass and applying...";
        try
        {
            await apply(next);
            // busy is cleared before Close; otherwise OnFormClosing would cancel this close, since
            // Close reports UserClosing.
            busy = false;
            if (!IsDisposed)
            {
                Close();
            }
        }
        catch (Exception ex)
        {
            if (!IsDisposed)
            {
                statusLabel.Text =
                    ex is OperationCanceledException
                    ? "Edit canceled. Reopen the current label to try again."
                    : ex.Message;
            }
        }
        finally
        {
            // Re-enables the controls after a failure so the user can retry or cancel.
            busy = false;
            if (!IsDisposed)
            {
                valueBox.Enabled = shortcutPanel.Enabled = applyButton.Enabled
                    = cancelButton.Enabled = true;
            }
        }
    }

    private void Cancel_Click(object? sender, EventArgs e)
    {
        Close();
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        StopRepeating();
        // While an apply runs, closing by the user is refused; other close reasons go ahead.
        if (busy && e.CloseReason == CloseReason.UserClosing)
        {
            e.Cancel = true;
        }

        if (!e.Cancel)
        {
            ReturnFocusOnClose =
                NativeMethods.GetForegroundWindow() == Handle;
        }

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
}
