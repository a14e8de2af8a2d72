/*
 * Holds the volumetric fog settings. Switching world fog on turns volumetric fog off, so the two
 * fogs never run together.
 */
namespace IxviBex.Features.VolumetricFog;

/// <summary>Settings for the volumetric fog.</summary>
public class VolumetricFogConfig
{
    public bool Enabled { get; set; } = true;
}
