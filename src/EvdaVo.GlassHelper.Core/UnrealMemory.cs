/*
 * Reads engine metadata from another process through an IMemoryReader. Locate scans the module's
 * writable, non-executable PE sections for a name pool and an object registry, checks them and
 * returns EngineGlobals. An UnrealMemory built from those globals then resolves names, checks
 * objects and class ancestry, lists instances and reads typed fields by name from reflected
 * property metadata. Names, ancestry chains and field layouts are cached per instance; the class
 * caches are keyed by class address and rebuilt when that address's identity stamp changes. Failed
 * checks throw InvalidDataException.
 */
using System.Buffers.Binary;

namespace EvdaVo.GlassHelper.Core;

public sealed class UnrealMemory
{
    /// <summary>
    /// Reader passed to the constructor; every read in this class goes through it.
    /// </summary>
    private readonly IMemoryReader memory;
    /// <summary>
    /// Name pool, object registry and name length shift, normally produced by Locate; fixed for the
    /// life of this instance.
    /// </summary>
    private readonly EngineGlobals globals;
    public UnrealMemory(IMemoryReader memory, EngineGlobals globals)
    {
        this.memory = memory;
        this.globals = globals;
    }

    /// <summary>
    /// Only the first 4096 bytes of the module are read, so the PE headers and the whole section
    /// table must fit there. Each eligible section is scanned 8 bytes at a time, and the method
    /// returns as soon as both candidates are found and pass the identity check. It throws if no
    /// section yields both.
    /// </summary>
    public static EngineGlobals Locate(IMemoryReader memory, ulong moduleBase, CancellationToken cancellationToken, Action<string>? log = null)
    {
        var header = memory.Read(moduleBase, 4096);
        if (BinaryPrimitives.ReadUInt16LittleEndian(header) != 0x5A4D)
            throw new InvalidDataException("The game module is not a PE image.");

        // Offset 60 holds the PE header offset; capping it at 2048 keeps the fixed reads below
        // inside the 4096-byte buffer.
        int peOffset = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(60));
        if (peOffset < 0 || peOffset > 2048 || BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(peOffset)) != 0x4550
            || BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(peOffset + 24)) != 0x20B)
            throw new InvalidDataException("Only the 64-bit game build is supported.");

        // The section table follows the optional header, with 40 bytes per entry. For example,
        // peOffset 256, optional size 240 and 6 sections end at 256+24+240+240 = 760, well within
        // 4096.
        ushort sectionCount = BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(peOffset + 6));
        ushort optionalSize = BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(peOffset + 20));
        if (sectionCount > 32 || peOffset + 24 + optionalSize + (sectionCount * 40) > header.Length)
            throw new InvalidDataException("Invalid PE section table.");

        ulong namePool = 0;
        ulong objectArray = 0;
        int lengthShift = 0;
        for (int i = 0; i < sectionCount; i++)
        {
            int section = peOffset + 24 + optionalSize + (i * 40);
            // Virtual size at +8, RVA at +12 and characteristics at +36 of the section entry.
            int size = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(section + 8));
            uint rva = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(section + 12));
            uint flags = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(section + 36));
            const uint memoryExecute = 0x20000000;
            // Sections must have the write bit set and the execute bit clear. Sizes under
            // 32 or over 64 MiB are skipped, so one read per section stays bounded.
            bool writableData = (flags & 0x80000000) != 0 && (flags & memoryExecute) == 0;
            if (!writableData || size < 32 || size > 64 * 1024 * 1024)
                continue;

            log?.Invoke("Scanning writable game data for the current name pool and object registry...");
            var data = memory.Read(moduleBase + rva, size);
            // The loop stops while 32 bytes remain, because up to 24 bytes past each offset are
            // decoded.
            for (int offset = 0; offset + 32 <= data.Length; offset += 8)
            {
                // Cancellation is polled once per 65536 bytes of offset rather than every step.
                if ((offset & 0xFFFF) == 0) cancellationToken.ThrowIfCancellationRequested();
                var candidate = data.AsSpan(offset);
                // The same 24 bytes are decoded for both searches. For the registry they hold a
                // chunk table pointer, count, capacity, chunk count and allocated chunks. The name
                // pool reuses count and max.
                ulong pool = BinaryPrimitives.ReadUInt64LittleEndian(candidate);
                int count = BinaryPrimitives.ReadInt32LittleEndian(candidate[8..]);
                int max = BinaryPrimitives.ReadInt32LittleEndian(candidate[12..]);
                int blocks = BinaryPrimitives.ReadInt32LittleEndian(candidate[16..]);
                int allocated = BinaryPrimitives.ReadInt32LittleEndian(candidate[20..]);
                // A registry candidate must be consistent in 65536-element chunks. For example,
                // count 150000 needs (150000+65535)/65536 = 3 chunks, and max must equal
                // allocated*65536 with at most 512 allocated. Only the first match is kept.
                if (objectArray == 0 && MemoryValues.IsPointer(pool) && count > 100 && count <= 16_000_000
                    && count <= max && blocks > 0 && blocks <= allocated && allocated <= 512
                    && (count + 65535) / 65536 == blocks && max == allocated * 65536)
                {
                    // The candidate's first pointer is followed to chunk 0, whose 24-byte elements
                    // hold the object pointer at +8. So table+8 and table+32 give objects 0 and 1,
                    // whose indexes at +12 must read 0 and 1. Object 0 also needs a class pointer
                    // at +16. An unreadable pointer rejects just this candidate.
                    try
                    {
                        ulong table = MemoryValues.Pointer(memory, pool);
                        ulong block = MemoryValues.Pointer(memory, table + 8);
                        ulong item = MemoryValues.Pointer(memory, table + 32);
                        if (MemoryValues.IsPointer(block) && MemoryValues.IsPointer(item)
                            && MemoryValues.Int32(memory, block + 12) == 0
                            && MemoryValues.Int32(memory, item + 12) == 1
                            && MemoryValues.IsPointer(MemoryValues.Pointer(memory, block + 16)))
                            objectArray = moduleBase + rva + (uint)offset;
                    }
                    catch (IOException)
                    {
                    }
                }

                // Taken as the first name block pointer, matching Name, which reads block pointers
                // from NamePool + 16.
                ulong pointer = BinaryPrimitives.ReadUInt64LittleEndian(candidate[16..]);

                if (namePool == 0 && count is >= 0 and < 512 && max > 0 && max <= 128 * 1024
                    && MemoryValues.IsPointer(pointer))
                {
                    try
                    {
                        var header8 = memory.Read(pointer, 8);
                        ushort entry = BinaryPrimitives.ReadUInt16LittleEndian(header8);
                        // The first entry must be a 2-byte header followed by None, and its length
                        // of 4 fixes the shift. Header 0x0100 >> 6 = 4 gives shift 6, and 0x0008
                        // >> 1 = 4 gives shift 1. Any other header rejects the candidate.
                        if (header8.AsSpan(2, 4).SequenceEqual("None"u8))
                        {
                            int shift = entry >> 6 == 4 ? 6 : entry >> 1 == 4 ? 1 : 0;
                            if (shift != 0)
                            {
                                namePool = moduleBase + rva + (uint)offset;
                                lengthShift = shift;
                            }
                        }
                    }
                    catch (IOException)
                    {
                    }
                }

                if (namePool != 0 && objectArray != 0)
                {
                    var globals = new EngineGlobals(namePool, objectArray, lengthShift);
                    var probe = new UnrealMemory(memory, globals);
                    // Object 0 is read from chunk 0 at +8. Name 0 must be None, and the class of
                    // object 0 must be named Package. A mismatch throws instead of resuming the
                    // scan.
                    ulong outer = MemoryValues.Pointer(memory, MemoryValues.Pointer(memory, MemoryValues.Pointer(memory, objectArray)) + 8);
                    if (probe.Name(0) != "None" || probe.ObjectName(MemoryValues.Pointer(memory, outer + 16)) != "Package")
                        throw new InvalidDataException("The engine registry did not pass identity validation.");
                    log?.Invoke($"Resolved live engine metadata: {probe.ObjectCount:N0} objects. No saved addresses used.");
                    return globals;
                }
            }
        }

        // Reached only when the scan ends without both candidates.
        throw new InvalidDataException("Engine metadata is not ready or this game build is unsupported.");
    }

    public int ObjectCount
    {
        get
        {
            // Re-read on every access, so it follows the live registry.
            int count = MemoryValues.Int32(memory, globals.ObjectArray + 8);
            if (count is < 0 or > 16_000_000)
                throw new InvalidDataException("Invalid object registry size.");
            return count;
        }
    }

    /// <summary>
    /// The index splits into a block number (upper bits, below 512) and a 2-byte slot (lower 16
    /// bits). For index 0x00030010, the block pointer is read at NamePool + 16 + 3*8 and the entry
    /// at block + 0x20. The header gives the length (1..1023) via NameLengthShift, and bit 0
    /// selects UTF-16 over UTF-8.
    /// </summary>
    public string Name(int index)
    {
        if (index < 0 || (index >> 16) >= 512)
            throw new InvalidDataException("Invalid engine name index.");
        if (names.TryGetValue(index, out string? cached))
            return cached;
        ulong block = MemoryValues.Pointer(memory, globals.NamePool + 16 + ((ulong)index >> 16) * 8);
        ulong entry = block + (uint)(index & 0xFFFF) * 2;
        ushort header = BinaryPrimitives.ReadUInt16LittleEndian(memory.Read(entry, 2));
        int length = header >> globals.NameLengthShift;
        if (length is < 1 or > 1023)
            throw new InvalidDataException("Invalid engine name length.");
        bool encodedUnicode = (header & 1) != 0;
        var bytes = memory.Read(entry + 2, length * (encodedUnicode ? 2 : 1));
        string value = (encodedUnicode ? System.Text.Encoding.Unicode : System.Text.Encoding.UTF8).GetString(bytes);
        names[index] = value;
        return value;
    }
    /// <summary>
    /// Decoded names by index; entries are never removed.
    /// </summary>
    private readonly Dictionary<int, string> names = new();
    /// <summary>
    /// Class address mapped to its ancestry name chain and the identity stamp it was built under.
    /// </summary>
    private readonly Dictionary<ulong, (long Stamp, string[] Chain)> inheritance = new();
    public string ObjectName(ulong address)
    {
        // The name index sits at object + 24.
        return Name(MemoryValues.Int32(memory, address + 24));
    }

    public string ObjectId(ulong address)
    {
        // Joins the name, the registry index at +12 and the value at +28 with colons.
        return ObjectName(address) + ":" + MemoryValues.Int32(memory, address + 12) + ":" + MemoryValues.Int32(memory, address + 28);
    }

    public ulong Class(ulong address)
    {
        return MemoryValues.Pointer(memory, address + 16);
    }

    public ulong Outer(ulong address)
    {
        return MemoryValues.Pointer(memory, address + 32);
    }

    private long Identity(ulong address)
    {
        // Packs the registry index at +12 into the high half and the name index at +24 into the
        // low half. The (uint) cast stops sign extension from overwriting the high half.
        return ((long)MemoryValues.Int32(memory, address + 12) << 32) | (uint)MemoryValues.Int32(memory, address + 24);
    }

    /// <summary>
    /// The index at +12 must be in range, and neither tested flag bit at +8 may be set. The
    /// registry slot must also point back to the same address. For example, index 70000 reads chunk
    /// 1, element 4464, at offset 4464*24+8.
    /// </summary>
    public bool IsValid(ulong address)
    {
        if (!MemoryValues.IsPointer(address))
            return false;
        int index = MemoryValues.Int32(memory, address + 12);
        if (index < 0 || index >= ObjectCount || (MemoryValues.Int32(memory, address + 8) & (0x00008000 | 0x00010000)) != 0)
            return false;

        ulong table = MemoryValues.Pointer(memory, globals.ObjectArray);
        ulong block = MemoryValues.Pointer(memory, table + (ulong)(index / 65536) * 8);
        return MemoryValues.Pointer(memory, block + (ulong)(index % 65536) * 24 + 8) == address;
    }

    public bool IsA(ulong address, string className)
    {
        // The chain starts with the class itself and follows the pointer at +64, up to 64 levels.
        // className matches case-insensitively anywhere in it.
        ulong type = Class(address);
        long stamp = Identity(type);
        if (!inheritance.TryGetValue(type, out var cached) || cached.Stamp != stamp)
        {
            var chain = new List<string>();
            ulong current = type;
            for (int depth = 0; MemoryValues.IsPointer(current) && depth < 64; depth++)
            {
                chain.Add(ObjectName(current));
                current = MemoryValues.Pointer(memory, current + 64);
            }

            cached = (stamp, chain.ToArray());
            inheritance[type] = cached;
        }
        return cached.Chain.Contains(className, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Each chunk is fetched with one read, and the object pointer is taken from +8 of each 24-byte
    /// element. Objects with any of three flag bits at +8 set are skipped, and the rest are kept
    /// when IsA matches. Errors on one object skip it, while a failed chunk read propagates.
    /// </summary>
    public IReadOnlyList<ulong> FindInstances(string className, CancellationToken cancellationToken)
    {
        var results = new List<ulong>();
        int count = ObjectCount;
        ulong table = MemoryValues.Pointer(memory, globals.ObjectArray);
        for (int index = 0; index < count; index += 65536)
        {
            ulong block = MemoryValues.Pointer(memory, table + (ulong)(index / 65536) * 8);
            // The last chunk is partial: count 150000 gives 65536, 65536, then 18928 elements.
            int visible = Math.Min(65536, count - index);
            var elements = memory.Read(block, visible * 24);
            for (int i = 0; i < visible; i++)
            {
                // Cancellation is polled every 256 elements.
                if ((i & 0xFF) == 0) cancellationToken.ThrowIfCancellationRequested();
                ulong item = BinaryPrimitives.ReadUInt64LittleEndian(elements.AsSpan(i * 24 + 8));
                if (!MemoryValues.IsPointer(item))
                    continue;
                try
                {
                    if ((MemoryValues.Int32(memory, item + 8) & (0x00008000 | 0x00010000 | 0x00000010)) == 0 && IsA(item, className))
                        results.Add(item);
                }
                catch (Exception exception) when (exception is IOException or InvalidDataException)
                {
                }
            }
        }
        return results;
    }

    /// <summary>
    /// Class address mapped to its field map and the identity stamp it was built under.
    /// </summary>
    private readonly Dictionary<ulong, (long Stamp, Dictionary<string, ReflectedField> Fields)> properties = new();
    /// <summary>
    /// The property list head is at +80 and the next link at +24. Each property has its name index
    /// at +32, size at +52 and offset at +68, and its kind comes from its class object's name.
    /// Ancestors are walked through +64, and TryAdd keeps the first entry, so subclass fields
    /// shadow inherited ones. A bad layout aborts the build with nothing cached.
    /// </summary>
    public ReflectedField Field(ulong type, string name)
    {
        long stamp = Identity(type);
        if (!properties.TryGetValue(type, out var cached) || cached.Stamp != stamp)
        {
            var fields = new Dictionary<string, ReflectedField>(StringComparer.OrdinalIgnoreCase);
            ulong current = type;
            for (int depth = 0; MemoryValues.IsPointer(current) && depth < 64; depth++)
            {
                ulong cursor = MemoryValues.Pointer(memory, current + 80);
                var seen = new HashSet<ulong>();
                // seen ends cyclic lists and caps each class at 2048 properties.
                while (MemoryValues.IsPointer(cursor) && seen.Add(cursor) && seen.Count <= 2048)
                {
                    string property = Name(MemoryValues.Int32(memory, cursor + 32));
                    int offset = MemoryValues.Int32(memory, cursor + 68);
                    int size = MemoryValues.Int32(memory, cursor + 52);
                    if (offset is < 0 or > 1_048_576 || size is < 1 or > 1_048_576)
                        throw new InvalidDataException("Unsupported reflected property layout.");
                    string kind = Name(MemoryValues.Int32(memory, MemoryValues.Pointer(memory, cursor + 8) + 8));
                    fields.TryAdd(property, new ReflectedField(offset, size, kind, cursor));
                    cursor = MemoryValues.Pointer(memory, cursor + 24);
                }
                current = MemoryValues.Pointer(memory, current + 64);
            }
            cached = (stamp, fields);
            properties[type] = cached;
        }
        if (!cached.Fields.TryGetValue(name, out var field))
            throw new InvalidDataException("Required game field '" + name + "' is unavailable.");
        return field;
    }

    public ReflectedValue Value(ulong instance)
    {
        return new ReflectedValue(instance, Class(instance));
    }

    public ulong Address(ReflectedValue value, string name)
    {
        // Returns the field's address without reading it. The offset is limited to 1,048,576, so
        // the uint cast is exact.
        return value.Address + (uint)Field(value.Type, name).Offset;
    }

    public ulong Object(ulong instance, string name)
    {
        return Object(Value(instance), name);
    }

    public ulong Object(ReflectedValue value, string name)
    {
        var field = Field(value.Type, name);
        // Only 8-byte object fields are accepted; the stored pointer is returned without
        // validation.
        if (field.Kind != "ObjectProperty" || field.Size != 8)
            throw new InvalidDataException("Unsupported object field '" + name + "'.");
        return MemoryValues.Pointer(memory, value.Address + (uint)field.Offset);
    }

    public ReflectedValue Struct(ReflectedValue value, string name)
    {
        var field = Field(value.Type, name);
        if (field.Kind != "StructProperty")
            throw new InvalidDataException("Unsupported struct field '" + name + "'.");
        // The result addresses the struct embedded in value, with its layout taken from metadata +
        // 112, so it can be passed back into Field.
        return new ReflectedValue(value.Address + (uint)field.Offset, MemoryValues.Pointer(memory, field.Metadata + 112));
    }

    public double Number(ReflectedValue value, string name)
    {
        var field = Field(value.Type, name);
        ulong address = value.Address + (uint)field.Offset;
        // Each supported kind widens to double; for example, a ByteProperty reading 0xFF returns
        // 255.
        double parsed = field.Kind switch
        {
            "IntProperty" when field.Size == 4 => MemoryValues.Int32(memory, address),
            "FloatProperty" when field.Size == 4 => MemoryValues.Float(memory, address),
            "DoubleProperty" when field.Size == 8 => MemoryValues.Double(memory, address),
            "ByteProperty" when field.Size == 1 => memory.Read(address, 1)[0],
            _ => throw new InvalidDataException("Unsupported numeric field '" + name + "'."),
        };
        if (!double.IsFinite(parsed))
            throw new InvalidDataException("Non-finite game value.");
        return parsed;
    }

    public bool Boolean(ReflectedValue value, string name)
    {
        var field = Field(value.Type, name);
        if (field.Kind != "BoolProperty")
            throw new InvalidDataException("Unsupported boolean field '" + name + "'.");
        // Metadata byte 1 is an extra byte offset and byte 2 the bit mask. With offset 0x40, byte
        // 1 = 1 and mask 0x04, bit 2 of the byte at +0x41 is tested. A zero mask always reads
        // false, so it throws.
        var metadata = memory.Read(field.Metadata + 112, 4);
        if (metadata[2] == 0)
            throw new InvalidDataException("Invalid boolean field mask.");
        return (memory.Read(value.Address + (uint)field.Offset + metadata[1], 1)[0] & metadata[2]) != 0;
    }

    public Vector3D Vector(ReflectedValue value)
    {
        // The struct must expose numeric X, Y and Z fields.
        return new Vector3D(Number(value, "X"), Number(value, "Y"), Number(value, "Z"));
    }

    public Vector3D Rotator(ReflectedValue value)
    {
        return new Vector3D(Number(value, "Pitch"), Number(value, "Yaw"), Number(value, "Roll"));
    }

    public ReflectedValue[] Structures(ReflectedValue value, string name, int maximum = 1024)
    {
        var field = Field(value.Type, name);
        if (field.Kind != "ArrayProperty")
            throw new InvalidDataException("Unsupported array field '" + name + "'.");

        // The inner element property at metadata + 120 must be a StructProperty. Its size becomes
        // the stride, and its layout becomes each element's Type.
        ulong inner = MemoryValues.Pointer(memory, field.Metadata + 120);
        if (Name(MemoryValues.Int32(memory, MemoryValues.Pointer(memory, inner + 8) + 8)) != "StructProperty")
            throw new InvalidDataException("Unsupported array element in '" + name + "'.");
        int elementSize = MemoryValues.Int32(memory, inner + 52);
        ulong layout = MemoryValues.Pointer(memory, inner + 112);
        var array = memory.Read(value.Address + (uint)field.Offset, 16);
        ulong data = BinaryPrimitives.ReadUInt64LittleEndian(array);
        int count = BinaryPrimitives.ReadInt32LittleEndian(array.AsSpan(8));
        int capacity = BinaryPrimitives.ReadInt32LittleEndian(array.AsSpan(12));
        // The array header is a data pointer, a count and a capacity. A count above maximum throws
        // instead of truncating.
        if (elementSize is < 1 or > 65536 || !MemoryValues.IsPointer(layout) || count is < 0 || count > maximum
            || capacity < count || capacity > 1_048_576 || (count != 0 && !MemoryValues.IsPointer(data)))
            throw new InvalidDataException("Invalid reflected struct array.");

        var result = new ReflectedValue[count];
        // Elements are addressed, not read; with stride 48, element 2 starts at data + 96.
        for (int i = 0; i < count; i++)
            result[i] = new ReflectedValue(data + (uint)(i * elementSize), layout);
        return result;
    }

    public ulong[] Objects(ReflectedValue value, string name, int maximum = 32)
    {
        var field = Field(value.Type, name);
        if (field.Kind != "ArrayProperty")
            throw new InvalidDataException("Unsupported array field '" + name + "'.");
        // Same header checks as Structures, but without an element-kind check; the pointers are
        // returned raw.
        var array = memory.Read(value.Address + (uint)field.Offset, 16);
        ulong data = BinaryPrimitives.ReadUInt64LittleEndian(array);
        int count = BinaryPrimitives.ReadInt32LittleEndian(array.AsSpan(8));
        int capacity = BinaryPrimitives.ReadInt32LittleEndian(array.AsSpan(12));
        if (count is < 0 || count > maximum || capacity < count || capacity > 1_048_576)
            throw new InvalidDataException("Invalid live object array.");
        // An empty array skips the data read, so a null data pointer is allowed.
        if (count == 0)
            return Array.Empty<ulong>();
        var bytes = memory.Read(data, count * 8);
        var result = new ulong[count];
        for (int i = 0; i < count; i++)
            result[i] = BinaryPrimitives.ReadUInt64LittleEndian(bytes.AsSpan(i * 8));
        return result;
    }

}
