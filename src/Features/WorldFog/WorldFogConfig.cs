/*
 * Holds the world fog tunables with their defaults; WorldFogFeature turns them into shader
 * uniforms, WorldFogSettingsPage edits them, and fog starts switched off.
 */
namespace IxviBex.Features.WorldFog;

/// <summary>
/// Settings for the world fog, the cheap alternative to volumetric fog.
/// Property names define the keys; do not rename them without a migration
/// (renames just reset that value to default on next load).
/// </summary>
public class WorldFogConfig
{
    public bool Enabled { get; set; } = false;
    public float Density { get; set; } = 0.43f;
    public float FadeStart { get; set; } = 25f;
    public float FadeEnd { get; set; } = 610f;
    public float Saturation { get; set; } = 1.2f;
    public float SunScatter { get; set; } = 0.4f;
}
