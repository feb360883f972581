/*
 * Runs GameDisplaySettings.EnsureBorderless on a GameUserSettings.ini in a fresh temporary folder,
 * which Dispose deletes. Only the Bacchus settings section may change: FullscreenMode becomes 1
 * and two more keys are added. Comments, spacing, trailing text, line endings and a UTF-16 byte
 * order mark must survive, and the old file is saved as a backup. A missing file and a running
 * game are reported; a missing section and UTF-32 text throw.
 */
using System.Text;
using EvdaVo.GlassHelper.Core;
using Xunit;

namespace EvdaVo.GlassHelper.Tests;

public sealed class GameDisplaySettingsTests : IDisposable
{
    private const string Section = "[/Script/Bacchus.BCS_GameUserSettings]";
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder.
    /// </summary>
    private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "glass-ini-" + Guid.NewGuid().ToString("N"))).FullName;
    private string Ini => Path.Combine(folder, "GameUserSettings.ini");

    public void Dispose() => Directory.Delete(folder, true);

    /// <summary>
    /// The running flag reaches EnsureBorderless as a callback.
    /// </summary>
    private DisplaySettingsResult Ensure(bool running = false) => new GameDisplaySettings(Ini).EnsureBorderless(() => running, CancellationToken.None);

    [Fact]
    public void UpdatesTheSectionKeepingCommentsAndLineEndingsAndWritesABackup()
    {
        string original = "[/Script/Engine.GameUserSettings]\r\nFullscreenMode=0\r\n" + Section + "\r\n; keep me\r\nFullscreenMode = 2 ;x\r\n[Other]\r\nA=0";
        File.WriteAllText(Ini, original);

        var result = Ensure();

        Assert.Equal(DisplaySettingsStatus.Updated, result.Status);
        // The engine section's FullscreenMode=0 is left alone. In the target section, only the
        // value in "FullscreenMode = 2 ;x" changes, and the two new keys go in before [Other].
        Assert.Equal("[/Script/Engine.GameUserSettings]\r\nFullscreenMode=0\r\n" + Section + "\r\n; keep me\r\nFullscreenMode = 1 ;x\r\nLastConfirmedFullscreenMode=1\r\nPreferredFullscreenMode=1\r\n[Other]\r\nA=0", File.ReadAllText(Ini));
        Assert.Equal(original, File.ReadAllText(result.BackupPath!));
        // A second run finds nothing to change and reports it.
        Assert.Equal(DisplaySettingsStatus.AlreadyBorderless, Ensure().Status);
    }

    [Fact]
    public void LeavesTheFileWhileTheGameRunsAndReportsAMissingFile()
    {
        Assert.Equal(DisplaySettingsStatus.Missing, Ensure().Status);
        string original = Section + "\nFullscreenMode=0\n";
        File.WriteAllText(Ini, original);
        Assert.Equal(DisplaySettingsStatus.WaitingForGameExit, Ensure(running: true).Status);
        Assert.Equal(original, File.ReadAllText(Ini));
        // The single file shows that no backup was written while the game ran.
        Assert.Single(Directory.GetFiles(folder));
    }

    [Fact]
    public void RejectsAMissingSectionAndUtf32()
    {
        File.WriteAllText(Ini, "[/Script/Engine.GameUserSettings]\nFullscreenMode=0\n");
        Assert.Throws<InvalidDataException>(() => Ensure());
        // This encoding writes a little-endian UTF-32 byte order mark, which must be rejected.
        File.WriteAllText(Ini, Section + "\nFullscreenMode=0\n", new UTF32Encoding(false, true));
        Assert.Throws<InvalidDataException>(() => Ensure());
    }

    [Fact]
    public void KeepsTheUtf16ByteOrderMark()
    {
        // UnicodeEncoding(false, true) writes little-endian UTF-16 with its FF FE mark, which the
        // rewrite must keep.
        File.WriteAllText(Ini, Section + "\r\nFullscreenMode=0\r\n", new UnicodeEncoding(false, true));
        Assert.Equal(DisplaySettingsStatus.Updated, Ensure().Status);
        var bytes = File.ReadAllBytes(Ini);
        Assert.Equal(new byte[] { 0xFF, 0xFE }, bytes.Take(2));
        Assert.Equal(Section + "\r\nFullscreenMode=1\r\nLastConfirmedFullscreenMode=1\r\nPreferredFullscreenMode=1\r\n", Encoding.Unicode.GetString(bytes, 2, bytes.Length - 2));
    }
}
