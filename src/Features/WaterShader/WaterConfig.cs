/*
 * Holds the water reflection settings edited by WaterSettingsPage, with the cubemap settings kept
 * in their own nested object.
 */
using IxviBex.Features.WaterShader.EnvCubemap;

namespace IxviBex.Features.WaterShader;

/// <summary>
/// Live tunables of the SSR pass. The page displays values as percentages, so the sliders can select whole numbers,
/// values are divided by 100 in the page. Downsample ranges from 1 for full size to 8 for 1/8th of the display size.
/// </summary>
public class WaterConfig
{
    /// <summary>The values that get displayed in the mod settings screen.</summary>
    public bool Enabled { get; set; } = true;
    /// <summary>
    /// Shown on the page as 0..300, so the default 0.8 appears as 80.
    /// </summary>
    public float Strength { get; set; } = 0.8f;
    /// <summary>
    /// Stored as a whole number and limited to 2..32 by the page slider.
    /// </summary>
    public int Steps { get; set; } = 16;
    public int Downsample { get; set; } = 6;
    public float Distortion { get; set; } = 0.4f;
    public float LandSaturation { get; set; } = 1.3f;
    public float Grain { get; set; } = 0.1f;
    public float Blur { get; set; } = 0.4f;
    /// <summary>
    /// Edited by the page's Temporal AA switch.
    /// </summary>
    public bool Taa { get; set; } = true;

    /// <summary>The rendering settings of the cubemap.</summary>
    public WaterEnvCubemapConfig Cubemap { get; set; } = new();

    /// <summary>
    /// Debug view of the reflection pass, only offered on the page when IxviBexSystem.Debug is set.
    /// </summary>
    public bool Debug { get; set; } = false;
}
