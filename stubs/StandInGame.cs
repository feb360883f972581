/*
 * Stand-in for the running game's memory, which these machines can't have. One byte array mapped
 * at Base holds what UnrealMemory reads: a 64-bit PE header with one writable data section holding
 * the name pool and the object registry, then the objects, classes and reflected properties of a
 * small bar scene: a world, its level, a camera manager, the game's user settings and three
 * glasses in front of the camera. Reads outside the array throw IOException.
 */
using System.Buffers.Binary;
using System.Text;
using EvdaVo.GlassHelper.Core;

namespace EvdaVo.GlassHelper;

internal sealed class StandInGame : IGlassMemoryWriter
{
    public const ulong Base = 0x1_4000_0000;
    private const int DataSection = 0x1000;
    private const int RegistrySlots = 128;
    private readonly byte[] memory = new byte[0x10000];
    private readonly Dictionary<string, int> names = new();
    private readonly Dictionary<string, ulong> fieldClasses = new();
    private readonly ulong nameBlock, chunk, classClass, core;
    private int used = 0x2000, nameCursor, objectCount;

    /// <summary>
    /// Address of the settings object's FullscreenMode int, which the game writes when its window
    /// mode changes.
    /// </summary>
    public ulong FullscreenModeAddress { get; }

    public StandInGame()
    {
        // The PE header: MZ, the PE offset at 60, the signature, one section and the 64-bit magic,
        // then the section table after a 240-byte optional header.
        Put(Base, 0x5A4D, 2);
        Put(Base + 60, 0x80, 4);
        Put(Base + 0x80, 0x4550, 4);
        Put(Base + 0x80 + 6, 1, 2);
        Put(Base + 0x80 + 20, 240, 2);
        Put(Base + 0x80 + 24, 0x20B, 2);
        ulong section = Base + 0x80 + 24 + 240;
        Encoding.ASCII.GetBytes(".data").CopyTo(memory, (int)(section - Base));
        Put(section + 8, 0x100, 4);
        Put(section + 12, DataSection, 4);
        Put(section + 36, 0xC0000040, 4);

        // The name pool: a lock, the current block and its cursor, then the block pointers.
        ulong pool = Base + DataSection;
        nameBlock = Allocate(0x1000);
        Put(pool + 12, 0x1000, 4);
        Put(pool + 16, nameBlock, 8);
        Name("None");
        // The registry: chunk table pointer, count, max, chunk count and allocated chunks.
        ulong registry = pool + 0x40;
        chunk = Allocate(RegistrySlots * 24);
        ulong table = Allocate(8);
        Put(table, chunk, 8);
        Put(registry, table, 8);
        Put(registry + 8, RegistrySlots, 4);
        Put(registry + 12, 65536, 4);
        Put(registry + 16, 1, 4);
        Put(registry + 20, 1, 4);

        core = Object("/Script/CoreUObject", 0, 0);
        classClass = Object("Class", 0, core, 0x60);
        Put(classClass + 16, classClass, 8);
        ulong objectClass = Class("Object", 0);
        ulong packageClass = Class("Package", objectClass);
        Put(core + 16, packageClass, 8);
        ulong structClass = Class("ScriptStruct", objectClass);

        ulong vector = Object("Vector", structClass, core, 0x60);
        Property(vector, "X", "DoubleProperty", 0, 8);
        Property(vector, "Y", "DoubleProperty", 8, 8);
        Property(vector, "Z", "DoubleProperty", 16, 8);
        ulong rotator = Object("Rotator", structClass, core, 0x60);
        Property(rotator, "Pitch", "DoubleProperty", 0, 8);
        Property(rotator, "Yaw", "DoubleProperty", 8, 8);
        Property(rotator, "Roll", "DoubleProperty", 16, 8);
        ulong view = Object("MinimalViewInfo", structClass, core, 0x60);
        Put(Property(view, "Location", "StructProperty", 0, 24) + 112, vector, 8);
        Put(Property(view, "Rotation", "StructProperty", 24, 24) + 112, rotator, 8);
        Property(view, "FOV", "FloatProperty", 48, 4);
        Property(view, "AspectRatio", "FloatProperty", 52, 4);
        // Bool bytes: field size, byte offset, byte mask, field mask.
        Put(Property(view, "bConstrainAspectRatio", "BoolProperty", 56, 1) + 112, 0x04040001, 4);
        ulong cacheEntry = Object("CameraCacheEntry", structClass, core, 0x60);
        Property(cacheEntry, "Timestamp", "FloatProperty", 0, 4);
        Put(Property(cacheEntry, "POV", "StructProperty", 16, 64) + 112, view, 8);

        ulong actorClass = Class("Actor", objectClass);
        Property(actorClass, "RootComponent", "ObjectProperty", 0x30, 8);
        ulong sceneComponentClass = Class("SceneComponent", objectClass);
        Put(Property(sceneComponentClass, "RelativeLocation", "StructProperty", 0x30, 24) + 112, vector, 8);
        ulong cameraManagerClass = Class("PlayerCameraManager", actorClass);
        Put(Property(cameraManagerClass, "CameraCachePrivate", "StructProperty", 0x40, 80) + 112, cacheEntry, 8);
        ulong glassClass = Class("BCS_Glass", actorClass);
        Property(glassClass, "Alcohol", "FloatProperty", 0x40, 4);
        ulong userSettingsClass = Class("GameUserSettings", objectClass);
        Property(userSettingsClass, "FullscreenMode", "IntProperty", 0x30, 4);
        ulong gameSettingsClass = Class("BCS_GameUserSettings", userSettingsClass);
        Property(gameSettingsClass, "Difficulty", "ByteProperty", 0x38, 1);
        ulong worldClass = Class("World", objectClass);
        ulong levelClass = Class("Level", objectClass);
        ArrayOf(levelClass, "Actors", 0x30, "ObjectProperty", 8);
        Put(ArrayOf(levelClass, "ActorLocations", 0x40, "StructProperty", 24) + 112, vector, 8);

        ulong map = Object("/Game/Maps/Bar", packageClass, 0);
        ulong world = Object("Bar", worldClass, map, 0x40);
        ulong level = Object("PersistentLevel", levelClass, world, 0x60);
        ulong cameraManager = Object("PlayerCameraManager", cameraManagerClass, level, 0xA0);
        ulong pov = cameraManager + 0x40 + 16;
        PutDoubles(pov, 0, 0, 150);
        WriteFloat(pov + 48, 90);
        WriteFloat(pov + 52, 16f / 9);

        ulong transient = Object("/Engine/Transient", packageClass, 0);
        // Class default objects carry flag 0x10, so FindInstances skips them.
        Put(Object("Default__BCS_GameUserSettings", gameSettingsClass, core, 0x40, flags: 0x10) + 0x30, 2, 4);
        ulong settings = Object("BCS_GameUserSettings", gameSettingsClass, transient, 0x40);
        FullscreenModeAddress = settings + 0x30;
        Put(settings + 0x38, 1, 1);

        Object("Default__BCS_Glass", glassClass, core, 0x50, flags: 0x10);
        var locations = new[] { (300.0, -120.0, 140.0), (320.0, 0.0, 130.0), (300.0, 120.0, 140.0) };
        float[] alcohol = [12, 30.4f, -5];
        ulong actors = Allocate(8 * 4), points = Allocate(24 * 3);
        Put(actors, cameraManager, 8);
        for (int i = 0; i < 3; i++)
        {
            ulong glass = Object("BCS_Glass", glassClass, level, 0x50, number: i + 1);
            ulong root = Object("DefaultSceneRoot", sceneComponentClass, glass, 0x50);
            Put(glass + 0x30, root, 8);
            WriteFloat(glass + 0x40, alcohol[i]);
            PutDoubles(root + 0x30, locations[i].Item1, locations[i].Item2, locations[i].Item3);
            PutDoubles(points + (ulong)i * 24, locations[i].Item1, locations[i].Item2, locations[i].Item3);
            Put(actors + (ulong)(i + 1) * 8, glass, 8);
        }
        PutArray(level + 0x30, actors, 4);
        PutArray(level + 0x40, points, 3);
    }

    public byte[] Read(ulong address, int length)
    {
        if (address < Base || length < 0 || address - Base + (ulong)length > (ulong)memory.Length)
            throw new IOException($"The stand-in game has no memory at 0x{address:X}.");
        return memory.AsSpan((int)(address - Base), length).ToArray();
    }

    public void Write(ulong address, byte[] bytes)
    {
        Read(address, bytes.Length);
        bytes.CopyTo(memory, (int)(address - Base));
    }

    public void WriteFloat(ulong address, float value) => Write(address, BitConverter.GetBytes(value));

    private ulong Allocate(int size)
    {
        ulong address = Base + (uint)used;
        used += (size + 15) & ~15;
        return address;
    }

    private void Put(ulong address, ulong value, int size)
    {
        for (int i = 0; i < size; i++) memory[(int)(address - Base) + i] = (byte)(value >> (8 * i));
    }

    private void PutDoubles(ulong address, double x, double y, double z)
    {
        Write(address, BitConverter.GetBytes(x));
        Write(address + 8, BitConverter.GetBytes(y));
        Write(address + 16, BitConverter.GetBytes(z));
    }

    private void PutArray(ulong address, ulong data, int count)
    {
        Put(address, data, 8);
        Put(address + 8, (uint)count, 4);
        Put(address + 12, (uint)count, 4);
    }

    private int Name(string text)
    {
        if (names.TryGetValue(text, out int index)) return index;
        var bytes = Encoding.UTF8.GetBytes(text);
        index = nameCursor / 2;
        Put(nameBlock + (uint)nameCursor, (ulong)bytes.Length << 6, 2);
        bytes.CopyTo(memory, (int)(nameBlock - Base) + nameCursor + 2);
        nameCursor += (2 + bytes.Length + 1) & ~1;
        return names[text] = index;
    }

    /// <summary>
    /// An object: flags +8, registry index +12, class +16, name +24, number +28, outer +32.
    /// </summary>
    private ulong Object(string name, ulong type, ulong outer, int size = 0x40, int flags = 0, int number = 0)
    {
        ulong address = Allocate(size);
        int index = objectCount++;
        Put(address + 8, (uint)flags, 4);
        Put(address + 12, (uint)index, 4);
        Put(address + 16, type, 8);
        Put(address + 24, (uint)Name(name), 4);
        Put(address + 28, (uint)number, 4);
        Put(address + 32, outer, 8);
        Put(chunk + (ulong)index * 24 + 8, address, 8);
        return address;
    }

    /// <summary>
    /// A class: its super at +64 and its property list at +80.
    /// </summary>
    private ulong Class(string name, ulong super)
    {
        ulong type = Object(name, classClass, core, 0x60);
        Put(type + 64, super, 8);
        return type;
    }

    /// <summary>
    /// A property: field class +8, next +24, name +32, size +52, offset +68; it goes to the head
    /// of its owner's list.
    /// </summary>
    private ulong Property(ulong owner, string name, string kind, int offset, int size)
    {
        ulong property = Field(kind, size);
        Put(property + 24, MemoryValues.Pointer(this, owner + 80), 8);
        Put(property + 32, (uint)Name(name), 4);
        Put(property + 68, (uint)offset, 4);
        Put(owner + 80, property, 8);
        return property;
    }

    /// <summary>
    /// An array property whose element property, returned, sits at +120.
    /// </summary>
    private ulong ArrayOf(ulong owner, string name, int offset, string kind, int size)
    {
        ulong inner = Field(kind, size);
        Put(Property(owner, name, "ArrayProperty", offset, 16) + 120, inner, 8);
        return inner;
    }

    /// <summary>
    /// A property's field class, whose name sits at +8, and its size.
    /// </summary>
    private ulong Field(string kind, int size)
    {
        ulong property = Allocate(128);
        if (!fieldClasses.TryGetValue(kind, out ulong fieldClass))
        {
            fieldClasses[kind] = fieldClass = Allocate(16);
            Put(fieldClass + 8, (uint)Name(kind), 4);
        }
        Put(property + 8, fieldClass, 8);
        Put(property + 52, (uint)size, 4);
        return property;
    }
}
