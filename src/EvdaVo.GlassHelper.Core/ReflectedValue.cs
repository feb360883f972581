/*
 * Pairs a value's memory address with its type in a small struct.
 */
namespace EvdaVo.GlassHelper.Core;

public readonly record struct ReflectedValue(ulong Address, ulong Type);
