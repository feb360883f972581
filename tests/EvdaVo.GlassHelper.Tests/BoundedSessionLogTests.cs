/*
 * Checks that BoundedSessionLog keeps its file within the byte cap passed to its constructor while
 * keeping the newest text. After 300 writes, the file must start on a whole line and end with the
 * last one. Characters, char arrays and WriteLine must all reach the file unchanged. A single
 * entry larger than the cap must be cut down to its tail behind a marker line.
 */
using System.Text;
using EvdaVo.GlassHelper.Core;
using Xunit;

namespace EvdaVo.GlassHelper.Tests;

public sealed class BoundedSessionLogTests
{
    [Fact]
    public void StaysUnderItsCapStartingWithAWholeLine()
    {
        string path = Path.GetTempFileName();
        using (var log = new BoundedSessionLog(path, 1000, 400))
            for (int i = 0; i < 300; i++) log.Write($"line {i} of the session\r\n");
        var text = File.ReadAllText(path);
        File.Delete(path);
        // The cap is checked in UTF-8 bytes; the lower bound of 1 rules out an empty file.
        Assert.InRange(Encoding.UTF8.GetByteCount(text), 1, 1000);
        Assert.StartsWith("line ", text);
        Assert.EndsWith("line 299 of the session\r\n", text);
    }

    [Fact]
    public void KeepsCharactersCharArraysAndLineBreaks()
    {
        string path = Path.GetTempFileName();
        using (var log = new BoundedSessionLog(path, 1000, 400))
        {
            log.Write('a');
            // \U0001F37A is a surrogate pair, which tests that both halves reach the file intact.
            log.Write("b\U0001F37A".ToCharArray());
            log.WriteLine();
            log.WriteLine("c");
        }
        var text = File.ReadAllText(path);
        File.Delete(path);
        Assert.Equal("ab\U0001F37A" + Environment.NewLine + "c" + Environment.NewLine, text);
    }

    [Fact]
    public void KeepsTheTailOfAnOversizedEntryBehindTheMarker()
    {
        string path = Path.GetTempFileName();
        using (var log = new BoundedSessionLog(path, 1000, 400))
            log.Write(new string('a', 1500) + new string('z', 400));
        var text = File.ReadAllText(path);
        File.Delete(path);
        // Of the 1900-character entry, only the final 400 'z' characters survive, after the marker
        // and a CRLF.
        Assert.Equal("[Earlier text in this oversized log entry was removed.]\r\n" + new string('z', 400), text);
    }
}
