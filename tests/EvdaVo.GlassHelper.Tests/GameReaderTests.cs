/*
 * Tests GameReader against a fresh StandInGame that each test builds, so memory writes never leak
 * between tests. The constructor locates the engine globals once and hands the same globals to a
 * GameReader and an UnrealMemory. The tests change the game through UnrealMemory addresses, then
 * check what GameReader reports: projected glass positions, window mode, status text, and whether
 * Apply accepts or refuses an edit.
 */
using EvdaVo.GlassHelper.Core;
using Xunit;

namespace EvdaVo.GlassHelper.Tests;

public sealed class GameReaderTests
{
    private static readonly CancellationToken None = CancellationToken.None;
    private readonly StandInGame game = new();
    /// <summary>
    /// Shares the located globals with memory, so addresses that memory resolves point at the same
    /// objects the reader reads.
    /// </summary>
    private readonly GameReader reader;
    private readonly UnrealMemory memory;

    public GameReaderTests()
    {
        var globals = UnrealMemory.Locate(game, StandInGame.Base, None);
        reader = new GameReader(game, globals);
        memory = new UnrealMemory(game, globals);
    }

    [Fact]
    public void ReadsTheSceneAndTheProjectedGlasses()
    {
        // X and Y are fractions of the 1600x900 viewport: glass 0 sits at 0.3 × 1600 = 480 pixels
        // across and 450 + 80/3 ≈ 476.67 pixels down.
        var result = reader.Read(1600, 900, None);
        Assert.Equal("3 glasses in Bar.", result.Status);
        Assert.Equal(("Bar", 1600, 900), (result.Snapshot.Scene, result.Snapshot.Width, result.Snapshot.Height));
        var glasses = result.Snapshot.Glasses;
        Assert.Equal([12, 30, -5], glasses.Select(glass => glass.Alcohol));
        Assert.Equal(0.3, glasses[0].X, 9);
        Assert.Equal((450 + 80.0 / 3) / 900, glasses[0].Y, 9);
        Assert.Equal((0.5, 500.0 / 900), (glasses[1].X, glasses[1].Y));
        Assert.All(glasses, glass => Assert.Equal(glass.Id, glass.EditToken!.Id));
    }

    [Fact]
    public void LeavesOutAGlassBehindTheCamera()
    {
        // Takes the second glass, the one with alcohol 30, and follows its RootComponent object to
        // its location struct.
        var root = memory.Value(memory.Object(memory.FindInstances("BCS_Glass", None)[1], "RootComponent"));
        // The location's X is written as an 8-byte double; -300 puts the glass behind the camera,
        // so only 12 and -5 remain.
        game.Write(memory.Address(memory.Struct(root, "RelativeLocation"), "X"), BitConverter.GetBytes(-300.0));
        Assert.Equal([12, -5], reader.Read(1600, 900, None).Snapshot.Glasses.Select(glass => glass.Alcohol));
    }

    [Fact]
    public void ReadsTheWindowModeAndWaitsWhileObjectsAreMissing()
    {
        Assert.Equal(GameWindowMode.ExclusiveFullscreen, reader.ReadWindowMode());
        game.Write(game.FullscreenModeAddress, BitConverter.GetBytes(2));
        Assert.Equal(GameWindowMode.Windowed, reader.ReadWindowMode());
        // Flag 0x8000 marks an object as unreachable, so the reader no longer finds it.
        foreach (var type in new[] { "GameUserSettings", "PlayerCameraManager" })
            game.Write(memory.FindInstances(type, None)[0] + 8, BitConverter.GetBytes(0x8000));
        Assert.Null(reader.ReadWindowMode());
        Assert.Equal("Waiting for the game's camera manager...", reader.Read(1600, 900, None).Status);
    }

    [Fact]
    public void ApplyWritesTheAlcoholThatTheNextReadShows()
    {
        var token = reader.Read(1600, 900, None).Snapshot.Glasses[2].EditToken!;
        // Apply returns the glass id with the value written, and the next Read confirms that the
        // value reached game memory.
        Assert.Equal(new GlassEditResult(token.Id, 42), reader.Apply(token, 42, None));
        Assert.Equal(42, reader.Read(1600, 900, None).Snapshot.Glasses[2].Alcohol);
    }

    [Fact]
    public void ApplyRefusesAStaleTokenOrACancelledSession()
    {
        var token = reader.Read(1600, 900, None).Snapshot.Glasses[0].EditToken!;
        Assert.Throws<InvalidDataException>(() => reader.Apply(token with { Id = "BCS_Glass:1:9" }, 42, None));
        Assert.Throws<OperationCanceledException>(() => reader.Apply(token, 42, new CancellationToken(true)));
        // Changing the flags word at offset 8 of the glass object makes the token no longer match
        // a live glass.
        game.Write(token.Glass + 8, BitConverter.GetBytes(0x10000));
        Assert.Throws<InvalidDataException>(() => reader.Apply(token, 42, None));
        // Checks that none of the three refused calls wrote anything, because glass 0 still holds
        // 12.
        Assert.Equal(12, MemoryValues.Float(game, token.Alcohol));
    }
}
