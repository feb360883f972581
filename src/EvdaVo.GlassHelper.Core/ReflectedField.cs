/*
 * Describes one reflected field by offset, size, kind and metadata.
 */
namespace EvdaVo.GlassHelper.Core;

public sealed record ReflectedField(int Offset, int Size, string Kind, ulong Metadata);
