/*
 * Tests GlassEditorForm's value entry: the step and limit buttons, typed text, range checking, and
 * handling of a failing callback. WithEditor configures and shows a real form, then hands the test
 * a lookup that searches child controls by name. The callback records what the form passes to it,
 * so each test can check both the form's state and how often apply ran.
 */
using EvdaVo.GlassHelper.Core;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvdaVo.GlassHelper.Tests;

public sealed class GlassEditorFormTests
{
    private const string RangeMessage = "Enter a whole number from -99 to 99.";

    private static void WithEditor(int current, Func<int, Task<GlassEditResult>> apply, Action<GlassEditorForm, Func<string, Control>> act)
    {
        var form = new GlassEditorForm();
        try
        {
            form.Configure(current, apply);
            form.Show();
            // The lookup searches nested controls and uses Single, so a missing or duplicated
            // control name fails the test.
            act(form, name => form.Controls.Find(name, true).Single());
        }
        finally { form.Dispose(); }
    }

    private static void Click(Func<string, Control> control, string name) => ((Button)control(name)).PerformClick();

    [Theory]
    [InlineData("increaseButton", 6)]
    [InlineData("decreaseButton", 4)]
    [InlineData("maximumButton", 99)]
    [InlineData("minimumButton", -99)]
    public void AppliesTheEditedValueAndCloses(string button, int expected)
    {
        var applied = new List<int>();
        WithEditor(5, value => { applied.Add(value); return Task.FromResult(new GlassEditResult("Glass", value)); }, (form, control) =>
        {
            Click(control, button);
            // The maximum and minimum buttons apply at once; the increase and decrease buttons
            // only step 5 to 6 or 4 and need applyButton.
            if (!button.StartsWith("m")) Click(control, "applyButton");
            Assert.Equal(new[] { expected }, applied);
            // A successful apply hides the form.
            Assert.False(form.Visible);
        });
    }

    [Fact]
    public void AppliesTypedText()
    {
        int? applied = null;
        WithEditor(0, value => Task.FromResult(new GlassEditResult("Glass", (int)(applied = value))), (form, control) =>
        {
            control("valueBox").Text = "-42";
            Click(control, "applyButton");
            Assert.Equal(-42, applied);
        });
    }

    [Theory]
    [InlineData("-")]
    [InlineData("150")]
    public void RejectsUnparsableOrOutOfRangeValues(string text)
    {
        int calls = 0;
        WithEditor(0, value => { calls++; return Task.FromResult(new GlassEditResult("Glass", value)); }, (form, control) =>
        {
            control("valueBox").Text = text;
            Click(control, "applyButton");
            Assert.Equal(RangeMessage, control("statusLabel").Text);
            Assert.Equal(0, calls);
            Assert.True(form.Visible);
        });
    }

    [Fact]
    public void AThrowingCallbackShowsItsMessageAndReenablesTheControls()
    {
        // The callback throws directly instead of returning a faulted task, and the form must
        // still catch the exception, show its message and re-enable its controls.
        WithEditor(3, value => throw new InvalidDataException("The glass is gone."), (form, control) =>
        {
            Click(control, "applyButton");
            Assert.Equal("The glass is gone.", control("statusLabel").Text);
            Assert.True(control("applyButton").Enabled && control("valueBox").Enabled);
            Assert.True(form.Visible);
        });
    }
}
