/*
 * Sets three display keys in one settings section to 1, writing to disk only when a value actually
 * changes. EnsureBorderless reads the file under a size cap, decodes it by its byte-order mark,
 * and has SetBorderless rewrite the lines in memory. Before swapping in a temp file and keeping a
 * backup, it checks that the game is closed and that the file's bytes are unchanged.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace EvdaVo.GlassHelper.Core;

public sealed class GameDisplaySettings
{
    private static readonly string[] Keys = ["FullscreenMode", "LastConfirmedFullscreenMode", "PreferredFullscreenMode"];
    private static readonly Regex Header = new(@"^\s*\[([^\]]+)\]\s*(?:[;#].*)?$", RegexOptions.CultureInvariant);
    /// <summary>
    /// Group 1 keeps the key, spacing and equals sign, group 3 the value up to any ';' or '#', and
    /// group 4 the trailing comment, so only the value gets replaced.
    /// </summary>
    private static readonly Regex Setting = new(@"^(\s*(FullscreenMode|LastConfirmedFullscreenMode|PreferredFullscreenMode)\s*=\s*)([^;#]*)(.*)$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
    private const string Section = "/Script/Bacchus.BCS_GameUserSettings";
    private const int MaximumBytes = 1024 * 1024;
    private readonly string path;
    public GameDisplaySettings(string configPath) => path = Path.GetFullPath(configPath);
    public static string DefaultPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PUKEY_GODDESS_SHOT_TRICK", "Saved", "Config", "Windows", "GameUserSettings.ini");

    public DisplaySettingsResult EnsureBorderless(Func<bool> isGameRunning, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        byte[] bytes;
        try { bytes = ReadBounded(); }
        catch (Exception exception) when (exception is FileNotFoundException or DirectoryNotFoundException) { return Result(DisplaySettingsStatus.Missing); }
        (var encoding, int preamble) = DetectEncoding(bytes);
        // These decoders throw on invalid bytes, so a damaged file fails here instead of being
        // rewritten with replacement characters.
        string text = encoding.GetString(bytes, preamble, bytes.Length - preamble);
        if (text.Contains('\0')) throw new InvalidDataException("The game settings contain unsupported null characters.");
        string updated = SetBorderless(text);
        if (updated == text) return Result(DisplaySettingsStatus.AlreadyBorderless);
        if (isGameRunning()) return Result(DisplaySettingsStatus.WaitingForGameExit);
        token.ThrowIfCancellationRequested();
        string temp = path + ".glasshelper-" + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            using (var output = new FileStream(temp, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                // The original marker bytes are copied verbatim and GetBytes adds none, so the
                // file keeps its exact encoding.
                output.Write(bytes.AsSpan(0, preamble));
                output.Write(encoding.GetBytes(updated));
                output.Flush(flushToDisk: true);
            }
            if (isGameRunning()) return Result(DisplaySettingsStatus.WaitingForGameExit);
            // Any edit made since the first read aborts the update before replacement.
            if (!ReadBounded().AsSpan().SequenceEqual(bytes)) throw new IOException("The game settings changed during preparation. No settings were replaced.");
            token.ThrowIfCancellationRequested();
            // The temp file is moved over the target and the old content becomes the backup, so
            // the finally block finds no temp file. On an early return or an exception, the
            // finally block removes the leftover.
            File.Replace(temp, path, path + ".glasshelper.bak");
            return Result(DisplaySettingsStatus.Updated);
        }
        finally { if (File.Exists(temp)) File.Delete(temp); }
    }

    private DisplaySettingsResult Result(DisplaySettingsStatus status) => new(status, path, path + ".glasshelper.bak");

    private byte[] ReadBounded()
    {
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        // The 1 MiB cap also keeps the int cast below in range.
        if (stream.Length > MaximumBytes) throw new InvalidDataException("The game settings exceed the supported size.");
        var bytes = new byte[(int)stream.Length];
        stream.ReadExactly(bytes);
        // A byte past the measured length means the file grew during the read.
        if (stream.ReadByte() >= 0) throw new IOException("The game settings changed while being read.");
        return bytes;
    }

    private static (Encoding Encoding, int Preamble) DetectEncoding(byte[] bytes)
    {
        var data = (ReadOnlySpan<byte>)bytes;
        // UTF-32 is tested first because the UTF-16 little-endian marker is a prefix of one of
        // these.
        if (data.StartsWith(new byte[] { 0xFF, 0xFE, 0x00, 0x00 }) || data.StartsWith(new byte[] { 0x00, 0x00, 0xFE, 0xFF })) throw new InvalidDataException("UTF-32 game settings are not supported.");
        if (data.StartsWith(new byte[] { 0xEF, 0xBB, 0xBF })) return (new UTF8Encoding(false, true), 3);
        if (data.StartsWith(new byte[] { 0xFF, 0xFE })) return (new UnicodeEncoding(false, false, true), 2);
        if (data.StartsWith(new byte[] { 0xFE, 0xFF })) return (new UnicodeEncoding(true, false, true), 2);
        return (new UTF8Encoding(false, true), 0);
    }

    private static string SetBorderless(string text)
    {
        // Each match becomes a pair of body and line terminator, so joining the pairs restores the
        // text exactly. The final empty match is dropped, so "a\r\nb" gives ("a","\r\n") and
        // ("b","").
        var lines = Regex.Matches(text, @"([^\r\n]*)(\r\n|\r|\n|$)").Cast<Match>().Where(static match => match.Length > 0).Select(static match => (Body: match.Groups[1].Value, Newline: match.Groups[2].Value)).ToList();
        // A default tuple has a null Newline, so a file without any terminator falls back to the
        // platform's.
        string newline = lines.FirstOrDefault(static line => line.Newline.Length > 0).Newline ?? Environment.NewLine;
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        bool inside = false;
        int sectionEnd = lines.Count;
        bool found = false;
        for (int i = 0; i < lines.Count; i++)
        {
            var header = Header.Match(lines[i].Body);
            if (header.Success)
            {
                // A header following the target section marks where missing keys are inserted.
                if (inside) sectionEnd = i;
                inside = header.Groups[1].Value.Equals(Section, StringComparison.OrdinalIgnoreCase);
                found |= inside;
            }
            else if (inside && Setting.Match(lines[i].Body) is { Success: true } match)
            {
                seen.Add(match.Groups[2].Value);
                string current = match.Groups[3].Value;
                // Trailing spaces and the comment survive: "FullscreenMode = 2 ;x" becomes
                // "FullscreenMode = 1 ;x", while " 1 " is left alone.
                if (current.Trim() != "1") lines[i] = (match.Groups[1].Value + "1" + current[current.TrimEnd().Length..] + match.Groups[4].Value, lines[i].Newline);
            }
        }
        if (!found) throw new InvalidDataException("The game's display-settings section is missing. Waiting for a game-generated profile.");
        if (inside) sectionEnd = lines.Count;
        var missing = Keys.Where(key => !seen.Contains(key)).ToArray();
        if (missing.Length > 0)
        {
            // Only the file's last line can lack a terminator, so one is added there. Otherwise
            // "x=0" would merge with the first inserted key as "x=0FullscreenMode=1".
            if (sectionEnd > 0 && lines[sectionEnd - 1].Newline.Length == 0) lines[sectionEnd - 1] = (lines[sectionEnd - 1].Body, newline);
            lines.InsertRange(sectionEnd, missing.Select(key => (key + "=1", newline)));
        }
        return string.Concat(lines.Select(static line => line.Body + line.Newline));
    }
}
public sealed record GlassValue(string Id, double X, double Y, int Alcohol, GlassEditToken? EditToken = null);
/// <summary>
/// Record equality compares the Glasses array by reference, not element by element.
/// </summary>
public sealed record GameSnapshot(string Scene, int Width, int Height, GlassValue[] Glasses);
public sealed record GameReadResult(GameSnapshot Snapshot, string Status);
