/*
 * Adds a distance fog to several world shader programs by feeding them uniforms, without drawing
 * anything itself. PrepareFrame runs each frame and, at most every 0.05 s, calls UpdateFogColors.
 * That method reads the calendar and the ambient fog color and rewrites three cached vectors in
 * place. WritePerFrame uploads those vectors plus the envelope strength, while WriteStatic turns
 * the config into tuning uniforms, precomputing falloff and scatter exponent. If the calendar is
 * missing or a read throws, the vectors keep their last values, starting from their initial
 * colors.
 */
using IxviBex.Core;
using IxviBex.Gui;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace IxviBex.Features.WorldFog;

/// <summary>
/// The world fog, a cheap distance haze added to the world shader programs, with no volumes and no raymarching,
/// so GPU cost is near zero. A fog base color taken from the current ambient fog color is pushed toward
/// the sun's hue across the sunrise/sunset window on the side facing the sun, and toward a cooler tint on the opposite side.
/// </summary>
public sealed class WorldFogFeature : IModFeature, IDisposable, IUniformSource
{
    private readonly ICoreClientAPI _capi;
    /// <summary>
    /// Called on every WriteStatic, so a replaced config object is picked up without keeping an old
    /// reference.
    /// </summary>
    private readonly Func<ConfigLoader> _getConfig;

    // Stable storage for fog colors, recomputed on the CPU and read in WritePerFrame
    private readonly Vec3f _colSun = new(1.0f, 0.90f, 0.30f);    // Fog tint on the side facing the sun, also the color of the scatter
    private readonly Vec3f _colOpp = new(0.30f, 0.40f, 0.62f);   // Fog tint for pixels that are not in front of the sun.
    private readonly Vec3f _sunAz = new(1.0f, 0f, 0f);           // Normalized horizontal direction toward the sun

    // Throttling state, how long since the last color recompute
    private float _colorUpdateAccum = 0f;
    /// <summary>
    /// At most one recompute per 0.05 s, about 20 per second; time past the threshold is dropped
    /// when the accumulator resets to zero.
    /// </summary>
    private const float ColorUpdateInterval = 0.05f;

    // Every program the fog is applied to
    private static readonly EnumShaderProgram[] TargetPrograms = new[]
    {
        EnumShaderProgram.DefaultBlending,      // Normal blocks + entities
        EnumShaderProgram.Sky,                  // Optional
        EnumShaderProgram.Water,                // Overwritten with normal fog. Use sunscatter to counter this.
        EnumShaderProgram.Skinnedmeshanimated,  // Animated entities
        EnumShaderProgram.Instanced,            // Instanced blocks
    };

    public WorldFogFeature(ICoreClientAPI api, Func<ConfigLoader> getConfig)
    {
        _capi = api;
        _getConfig = getConfig;
    }

    public string Id => "worldfog";

    public bool IsEnabled(ConfigLoader c) => c.WorldFog.Enabled;

    /// <summary>No settings-panel page yet.</summary>
    public GuiInterface? Page => null;

    /// <summary>Client startup hook, nothing to set up.</summary>
    /// <param name="ctx">The mod's registration context.</param>
    public void Register(ModContext ctx) { }

    /// <summary>Nothing to release on a full rebuild.</summary>
    public void Dispose() { }

    /// <summary>The programs the fog hook is added to, a fixed list of world-scene programs.</summary>
    public EnumShaderProgram[] Targets => TargetPrograms;

    /// <summary>
    /// Per frame hook, no GPU uploads.
    /// Only recomputes the fog colors every <see cref="ColorUpdateInterval"/> seconds to reduce CPU usage.
    /// </summary>
    /// <param name="dt">Delta time in seconds, accumulated for the throttle.</param>
    /// <param name="frame">Per frame provider snapshot, unused.</param>
    /// <param name="envelope">The effect strength, unused here.</param>
    public void PrepareFrame(float dt, Provider frame, float envelope)
    {
        _colorUpdateAccum += dt;
        // Example: at 60 fps dt is about 0.0167, so the colors refresh about every third frame.
        if (_colorUpdateAccum >= ColorUpdateInterval)
        {
            _colorUpdateAccum = 0;
            UpdateFogColors();
        }
    }

    /// <summary>
    /// Per frame uniforms: the cached fog colors, the sun direction and the effect strength.
    /// </summary>
    public void WritePerFrame(IShaderProgram prog, EnumShaderProgram which, Provider frame, float envelope)
    {
        // Runs for each target program, so every program gets the same cached colors and
        // direction, and envelope scales the whole effect.
        prog.Uniform("wf_ColSun", _colSun);
        prog.Uniform("wf_ColOpp", _colOpp);
        prog.Uniform("wf_SunAz", _sunAz);
        prog.Uniform("wf_Intensity", envelope);
    }

    /// <summary>
    /// Static tuning uniforms taken from the config.
    /// Config only values are precomputed here (FallOff, ScatterExp) so the shader skips that work.
    /// </summary>
    public void WriteStatic(IShaderProgram prog, EnumShaderProgram which, Provider frame)
    {
        var cfg = _getConfig().WorldFog;
        // Example: FadeStart 25 and FadeEnd 610 give fallOff 3 / 585, about 0.0051; a FadeEnd of
        // 20 is raised to 26 and gives 3 / 1 = 3.
        float fadeEnd = Math.Max(cfg.FadeStart + 1f, cfg.FadeEnd);  // Keep the end past the start
        float fallOff = 3f / Math.Max(1f, fadeEnd - cfg.FadeStart);
        // SunScatter is clamped to 0..1 and mapped to an exponent of 1..5; the default 0.4 gives
        // 2.6.
        float scatterExp = 1f + 4f * GameMath.Clamp(cfg.SunScatter, 0f, 1f);

        prog.Uniform("wf_Density", cfg.Density);
        prog.Uniform("wf_FadeStart", cfg.FadeStart);
        prog.Uniform("wf_FallOff", fallOff);
        prog.Uniform("wf_SunScatterExp", scatterExp);
        prog.Uniform("wf_Saturation", cfg.Saturation);
    }

    /// <summary>
    /// Calculates the fog colors on the CPU from the sun position, sun color and ambient fog color,
    /// so the shader doesn't have to do it per pixel.
    /// </summary>
    private void UpdateFogColors()
    {
        try
        {
            IClientGameCalendar? cal = _capi.World?.Calendar;
            // Returns before touching the cached colors, so the shader keeps the previous values.
            if (cal == null) return;

            Vec3f sd = cal.SunPositionNormalized;           // Sun direction
            float sunY = sd != null ? sd.Y : 0.4f;          // The sun dips under the horizon at night
            Vec4f? fog = _capi.Ambient?.BlendedFogColor;    // Ambient fog color
            // Missing fog or sun colors fall back to fixed values, so the blend math below always
            // has inputs.
            float br = fog != null ? fog.X : 0.55f;
            float bg = fog != null ? fog.Y : 0.62f;
            float bb = fog != null ? fog.Z : 0.72f;
            Vec3f sc = cal.SunColor;                        // Sun color
            float cr = sc != null ? sc.X : 1f, cg = sc != null ? sc.Y : 0.85f, cb = sc != null ? sc.Z : 0.6f;

            // How strongly the sky shows sunrise/sunset colors.
            // Full at a low sun (sunY near 0), none once the sun is above 0.3.
            // The larger of this and SunsetMod controls the warm tint and the brightness of the fog.
            float twilight = 1f - GameMath.Clamp(sunY / 0.3f, 0f, 1f);
            // Example: sunY 0.15 gives twilight 0.5; a SunsetMod of 0.8 would win and give warm
            // 0.8; a sun below the horizon gives twilight 1.
            float warm = Math.Max(GameMath.Clamp(cal.SunsetMod, 0f, 1f), twilight);

            // Dims the fog from 1.0 in daylight down to 0.2 at night.
            float dayK = 0.2f + 0.8f * GameMath.Clamp(cal.DayLightStrength, 0f, 1f);

            // Saturate the base color around its own luminance.
            float bl = Luma(br, bg, bb);
            // Pushes each channel 1.7 times farther from the luma: a grey input stays grey,
            // colored fog gets a stronger hue, and values may leave 0..1 until clamped below.
            float satR = bl + (br - bl) * 1.7f;
            float satG = bl + (bg - bl) * 1.7f;
            float satB = bl + (bb - bl) * 1.7f;

            // The sun side moves the base color halfway toward the sun color, warmer and brighter at sunrise/sunset.
            float lum = dayK * (1f + 0.25f * warm);
            // Moves 55% of the way to the sun color; at full warmth red gains 35%, green 5% and
            // blue loses 25%. Example: warm 1 at full daylight gives lum 1.25.
            _colSun.X = GameMath.Clamp((satR + (cr - satR) * 0.55f) * (1f + 0.35f * warm) * lum, 0f, 1f);
            _colSun.Y = GameMath.Clamp((satG + (cg - satG) * 0.55f) * (1f + 0.05f * warm) * lum, 0f, 1f);
            _colSun.Z = GameMath.Clamp((satB + (cb - satB) * 0.55f) * (1f - 0.25f * warm) * lum, 0f, 1f);

            // The opposite side shifts the base toward a cooler counterpart (red and green reduced,
            // blue raised), saturated around its own luminance and darkened at sunrise/sunset.
            float coolR = satR * 0.7f, coolG = satG * 0.82f, coolB = satB * 1.2f;
            float cl = Luma(coolR, coolG, coolB);
            // Darkens the cool side by up to 35% at full warmth on top of the night dimming;
            // example: warm 1 and dayK 1 give 0.65.
            float oDim = dayK * (1f - 0.35f * warm);
            _colOpp.X = GameMath.Clamp((cl + (coolR - cl) * 1.25f) * oDim, 0f, 1f);
            _colOpp.Y = GameMath.Clamp((cl + (coolG - cl) * 1.25f) * oDim, 0f, 1f);
            _colOpp.Z = GameMath.Clamp((cl + (coolB - cl) * 1.25f) * oDim, 0f, 1f);

            // The horizontal direction of the sun, normalized in XZ.
            // When the sun is directly above, the horizontal projection shrinks near 0.
            // In that case it keeps its last valid value.
            if (sd != null)
            {
                float sdx = sd.X, sdz = sd.Z;
                float len = (float)Math.Sqrt(sdx * sdx + sdz * sdz);
                if (len > 0.0001f)
                {
                    // Y is zeroed so the shader gets a purely horizontal unit vector.
                    _sunAz.X = sdx / len;
                    _sunAz.Y = 0f;
                    _sunAz.Z = sdz / len;
                }
            }
        }
        catch (Exception) { /* keep last good values so the shader inputs stay valid */ }
    }

    // Rec. 709 luminance, so colors can be saturated around their own luma
    private static float Luma(float r, float g, float b) => (r * 0.2126f + g * 0.7152f + b * 0.0722f);
}
