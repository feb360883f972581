/*
 * What an edit of one glass needs and gives: the glass object's address, its ObjectId when read
 * and the address of its Alcohol float; then the glass's id and the value written.
 */
namespace EvdaVo.GlassHelper.Core;

public sealed record GlassEditToken(ulong Glass, string Id, ulong Alcohol);

public sealed record GlassEditResult(string Id, int Alcohol);
