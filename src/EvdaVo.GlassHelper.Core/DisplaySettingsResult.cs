/*
 * Carries a display-settings status with optional config and backup paths.
 */
namespace EvdaVo.GlassHelper.Core;

public sealed record DisplaySettingsResult(
    DisplaySettingsStatus Status,
    string? ConfigPath,
    string? BackupPath);
