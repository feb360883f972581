/*
 * Runs one full session through the real GlassHelperForm: Start rewrites the display settings
 * file, the overlay shows the glasses, and clicking a glass label opens the editor, which applies
 * 42. A second Start click stops the session, and the test then checks the session log. The work
 * completes through the message loop, so PumpUntil drives Application.DoEvents until the expected
 * text appears.
 */
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using EvdaVo.GlassHelper.Core;
using Xunit;

namespace EvdaVo.GlassHelper.Tests;

/// <summary>
/// The program's session over the stand-in build, with the user's data folder moved to a temp
/// folder (Mono takes it from XDG_DATA_HOME).
/// </summary>
public sealed class GlassHelperFormTests
{
    /// <summary>
    /// Pumps the WinForms message loop every 20 ms for up to 20 seconds, then checks once more, so
    /// a condition met on the last pass still counts.
    /// </summary>
    private static bool PumpUntil(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed < TimeSpan.FromSeconds(20))
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
        return done();
    }

    [Fact]
    public void StartPreparesTheGameShowsTheGlassesAndAppliesAnEdit()
    {
        // A unique temp folder per run keeps the ini file, its backup and the log apart from the
        // user's real data and from earlier runs.
        string data = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "glass-user-" + Guid.NewGuid().ToString("N"))).FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
        try
        {
            string ini = GameDisplaySettings.DefaultPath;
            Directory.CreateDirectory(Path.GetDirectoryName(ini)!);
            // Starts from FullscreenMode=0 so the test can see Start change it to 1 and keep the
            // old file as a .glasshelper.bak backup.
            File.WriteAllText(ini, "[/Script/Bacchus.BCS_GameUserSettings]\r\nFullscreenMode=0\r\n");
            using var form = new GlassHelperForm();
            form.Show();
            var status = form.Controls.Find("statusLabel", true).Single();
            var start = (Button)form.Controls.Find("startButton", true).Single();
            start.PerformClick();

            Assert.True(PumpUntil(() => status.Text.Contains("covers the current monitor") && status.Text.Contains("3 glasses in Bar.")), status.Text);
            Assert.Contains("FullscreenMode=1", File.ReadAllText(ini));
            Assert.True(File.Exists(ini + ".glasshelper.bak"));
            // Finds the overlay's glass label by its GlassValue tag among all open forms.
            var label = Application.OpenForms.Cast<Form>().SelectMany(open => open.Controls.OfType<Label>()).First(glass => glass.Tag is GlassValue);

            // The editor only exists after the label click, so this UI-thread timer polls every
            // 100 ms, fills in 42 and applies once the editor appears, then stops itself.
            var driver = new System.Windows.Forms.Timer { Interval = 100 };
            driver.Tick += (_, _) =>
            {
                if (Application.OpenForms.OfType<GlassEditorForm>().FirstOrDefault() is not { } editor) return;
                driver.Stop();
                editor.Controls.Find("valueBox", true).Single().Text = "42";
                ((Button)editor.Controls.Find("applyButton", true).Single()).PerformClick();
            };
            driver.Start();
            // Label has no PerformClick, so the protected OnClick is called through reflection to
            // raise the click.
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(label, [EventArgs.Empty]);
            Assert.True(PumpUntil(() => label.Text == "42"), label.Text);

            // The second click stops the session, which turns the button back to "Start" and
            // writes "Session stopped." to the log.
            start.PerformClick();
            Assert.Equal("Start", start.Text);
            string log = File.ReadAllText(Path.Combine(data, "EvdaVo", "GlassHelper", "session.log"));
            Assert.Contains("alcohol set to 42.", log);
            Assert.Contains("Session stopped.", log);
        }
        finally
        {
            // Clears the variable before deleting the folder so later tests don't resolve paths
            // into a folder that is gone.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Directory.Delete(data, true);
        }
    }
}
