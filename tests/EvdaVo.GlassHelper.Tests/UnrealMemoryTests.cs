/*
 * Tests UnrealMemory against a fresh StandInGame built for each test. The constructor locates the
 * globals from the module base; the tests then find objects by class, read typed fields, booleans,
 * structs and arrays, and corrupt chosen bytes to check that bad input raises
 * InvalidDataException.
 */
using EvdaVo.GlassHelper.Core;
using Xunit;

namespace EvdaVo.GlassHelper.Tests;

public sealed class UnrealMemoryTests
{
    private static readonly CancellationToken None = CancellationToken.None;
    private readonly StandInGame game = new();
    private readonly UnrealMemory memory;

    public UnrealMemoryTests() => memory = new UnrealMemory(game, UnrealMemory.Locate(game, StandInGame.Base, None));

    /// <summary>
    /// Returns the first live instance of the class; it throws if there is none.
    /// </summary>
    private ulong First(string className) => memory.FindInstances(className, None)[0];

    [Fact]
    public void LocateFindsTheNamePoolAndTheRegistry()
    {
        var globals = UnrealMemory.Locate(game, StandInGame.Base, None);
        Assert.Equal(6, globals.NameLengthShift);
        Assert.Equal("None", memory.Name(0));
        // Name index 0 must resolve to "None" and the registry must hold over 100 objects, which
        // shows that Locate found real tables.
        Assert.True(memory.ObjectCount > 100);
    }

    [Theory]
    [InlineData(0UL, 0)]
    [InlineData(0x80UL + 24, 0x10B)]
    public void LocateRejectsAModuleThatIsNotA64BitImage(ulong offset, short value)
    {
        // Each case overwrites two bytes of the module image, and Locate must refuse the result
        // rather than read on.
        game.Write(StandInGame.Base + offset, BitConverter.GetBytes(value));
        Assert.Throws<InvalidDataException>(() => UnrealMemory.Locate(game, StandInGame.Base, None));
    }

    [Fact]
    public void LocateRejectsAModuleWithoutARegistry()
    {
        // Zeroes the four bytes at offset 8 of the located object array; Locate then finds no
        // usable registry and throws.
        game.Write(UnrealMemory.Locate(game, StandInGame.Base, None).ObjectArray + 8, BitConverter.GetBytes(0));
        Assert.Throws<InvalidDataException>(() => UnrealMemory.Locate(game, StandInGame.Base, None));
    }

    [Fact]
    public void FindsInstancesByAncestryAndSkipsClassDefaults()
    {
        var glasses = memory.FindInstances("BCS_Glass", None);
        Assert.Equal(3, glasses.Count);
        Assert.Equal("BCS_Glass", memory.ObjectName(glasses[0]));
        Assert.EndsWith(":3", memory.ObjectId(glasses[2]));
        // Ancestry matching ignores case, since "actor" in lower case still matches.
        Assert.True(memory.IsA(glasses[0], "actor"));
        Assert.False(memory.IsA(glasses[0], "PlayerCameraManager"));
        // GameUserSettings yields exactly one instance, which shows that class default objects are
        // left out.
        Assert.Single(memory.FindInstances("GameUserSettings", None));
    }

    [Fact]
    public void ReadsEachNumericKindAndStructs()
    {
        var settings = memory.Value(First("GameUserSettings"));
        Assert.Equal("IntProperty", memory.Field(settings.Type, "FullscreenMode").Kind);
        Assert.Equal(0, memory.Number(settings, "FullscreenMode"));
        Assert.Equal(1, memory.Number(settings, "Difficulty"));
        var glass = memory.Value(First("BCS_Glass"));
        Assert.Equal(12, memory.Number(glass, "Alcohol"));
        var root = memory.Value(memory.Object(glass, "RootComponent"));
        Assert.Equal(new Vector3D(300, -120, 140), memory.Vector(memory.Struct(root, "RelativeLocation")));
        // Number refuses an object property, and Field refuses an unknown name; neither returns a
        // default.
        Assert.Throws<InvalidDataException>(() => memory.Number(glass, "RootComponent"));
        Assert.Throws<InvalidDataException>(() => memory.Field(glass.Type, "Missing"));
    }

    [Fact]
    public void ReadsABooleanThroughItsMask()
    {
        var view = memory.Struct(memory.Struct(memory.Value(First("PlayerCameraManager")), "CameraCachePrivate"), "POV");
        Assert.False(memory.Boolean(view, "bConstrainAspectRatio"));
        game.Write(memory.Address(view, "bConstrainAspectRatio"), [0x04]);
        Assert.True(memory.Boolean(view, "bConstrainAspectRatio"));
        // The field's mask is 0x04: 0x0B is 0b1011, so bit 0x04 is clear and the result is false
        // although other bits are set.
        game.Write(memory.Address(view, "bConstrainAspectRatio"), [0x0B]);
        Assert.False(memory.Boolean(view, "bConstrainAspectRatio"));
    }

    [Fact]
    public void ReadsObjectAndStructArraysAndRejectsBadCounts()
    {
        ulong manager = First("PlayerCameraManager");
        var level = memory.Value(memory.Outer(manager));
        // The manager's outer is the level, whose Actors array lists the manager followed by the
        // three glasses in registry order.
        Assert.Equal([manager, .. memory.FindInstances("BCS_Glass", None)], memory.Objects(level, "Actors"));
        var points = memory.Structures(level, "ActorLocations");
        Assert.Equal(3, points.Length);
        Assert.Equal(new Vector3D(320, 0, 130), memory.Vector(points[1]));
        // The count at offset 8 is raised past what the array holds (33 actors, then 4 locations
        // where 3 exist), and both readers throw instead of reading past the data.
        game.Write(memory.Address(level, "Actors") + 8, BitConverter.GetBytes(33));
        Assert.Throws<InvalidDataException>(() => memory.Objects(level, "Actors"));
        game.Write(memory.Address(level, "ActorLocations") + 8, BitConverter.GetBytes(4));
        Assert.Throws<InvalidDataException>(() => memory.Structures(level, "ActorLocations"));
    }
}
