/*
 * Holds the settings of the environment cubemap that fills in the water reflections of what is off
 * screen, edited in the cubemap rows of WaterSettingsPage.
 */
namespace IxviBex.Features.WaterShader.EnvCubemap;

/// <summary>Rendering settings of the water's environment cubemap.</summary>
public class WaterEnvCubemapConfig
{
    public bool Enabled { get; set; } = true;
    /// <summary>Pixels along a cubemap face's edge, 32..512 in steps of 32 on the page.</summary>
    public int Resolution { get; set; } = 128;
    /// <summary>Shown on the page as 0..100, so the default 0.5 appears as 50.</summary>
    public float Strength { get; set; } = 0.5f;
    /// <summary>Stored as a whole number, 4..96 on the page.</summary>
    public float MinDistance { get; set; } = 16f;
}
