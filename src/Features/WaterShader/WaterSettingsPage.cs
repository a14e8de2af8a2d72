/*
 * Defines the water reflection settings page on top of GuiInterface, with reflection sliders
 * first, then a note, then the cubemap controls. Every control writes straight into _cfg.Water or
 * _cfg.Water.Cubemap and calls _onChanged. Fractional values are shown as whole hundredths.
 * Resetting replaces the whole WaterConfig, cubemap settings included.
 */
using System;
using IxviBex.Core;
using IxviBex.Features.WaterShader.EnvCubemap;
using IxviBex.Gui;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace IxviBex.Features.WaterShader;

/// <summary>Settings page for WaterShader.</summary>
public class WaterSettingsPage : GuiInterface
{
    // Percent scales, live value is value / scale (like the other pages)
    private const int ScaleStrength = 100, ScaleDistort = 100, ScaleBlur = 100, ScaleGrain = 100,
        ScaleSat = 100, ScaleEnv = 100;

    public WaterSettingsPage(ICoreClientAPI capi, ConfigLoader config,
        Action<ConfigLoader> onChanged, Action onSave) : base(capi, config, onChanged, onSave) { }

    public override string EffectName => "Water SSR";
    public override string Description => "Enables Screen Space Reflections on water. " +
                                          "Downsampling is the resolution the reflection gets rendered while steps are the overall bitrate." +
                                          "TAA is strongly recommended for high downsampling values as it prevents flickering. TAA gets only applied onto the reflection.";
    /// <summary>
    /// Unlike the world fog page, switching this on changes no other feature.
    /// </summary>
    public override bool Enabled
    {
        get => _cfg.Water.Enabled;
        set { _cfg.Water.Enabled = value; _onChanged(_cfg); }
    }

    protected override void ResetToDefaults()
    {
        // A new WaterConfig also brings a new Cubemap object, so both groups return to defaults
        // together.
        _cfg.Water = new WaterConfig();
        _onChanged(_cfg);
    }

    protected override void BuildRows(GuiElementContainer c, ref double y)
    {
        // The call order sets the on-screen order; each builder advances y by ref so the next one
        // starts below it.
        BuildReflectionRows(c, ref y);
        y = Note(c, y, "Adds a cubemap to the SSR to compensate for off screen detail.");
        BuildCubemapRows(c, ref y);
    }

    private void BuildReflectionRows(GuiElementContainer c, ref double y)
    {
        var v = _cfg.Water;
        var def = new WaterConfig();
        y = Row(c, y, "Strength", (int)Math.Round(v.Strength * ScaleStrength), 0, 300, 10,
            ScaleStrength, "F2", val => { _cfg.Water.Strength = val / (float)ScaleStrength; _onChanged(_cfg); return true; },
            (int)Math.Round(def.Strength * ScaleStrength));
        // Steps and Downsample are stored as the slider's whole number with scale 1; Downsample's
        // 1..8 matches the range in the WaterConfig summary.
        y = Row(c, y, "Ray Steps",     v.Steps,                          2, 32, 1, 1,
            "F0", val => { _cfg.Water.Steps = val; _onChanged(_cfg); return true; }, def.Steps);
        y = Row(c, y, "Downsample",    v.Downsample,                      1, 8, 1, 1,
            "F0", val => { _cfg.Water.Downsample = val; _onChanged(_cfg); return true; }, def.Downsample);
        y = Row(c, y, "Distortion", (int)Math.Round(v.Distortion * ScaleDistort), 0, 500, 10,
            ScaleDistort, "F2", val => { _cfg.Water.Distortion = val / (float)ScaleDistort; _onChanged(_cfg); return true; },
            (int)Math.Round(def.Distortion * ScaleDistort));
        y = Row(c, y, "Land Saturation", (int)Math.Round(v.LandSaturation * ScaleSat), 0, 300, 10,
            ScaleSat, "F2", val => { _cfg.Water.LandSaturation = val / (float)ScaleSat; _onChanged(_cfg); return true; },
            (int)Math.Round(def.LandSaturation * ScaleSat));
        y = Row(c, y, "Blur", (int)Math.Round(v.Blur * ScaleBlur), 0, 300, 10, ScaleBlur, "F2",
            val => { _cfg.Water.Blur = val / (float)ScaleBlur; _onChanged(_cfg); return true; },
            (int)Math.Round(def.Blur * ScaleBlur));
        // The TAA switch sits between Blur and Grain and applies as soon as it is flipped, like
        // the sliders.
        y = Toggle(c, y, "Temporal AA", v.Taa, on => { _cfg.Water.Taa = on; _onChanged(_cfg); });
        y = Row(c, y, "Grain", (int)Math.Round(v.Grain * ScaleGrain), 0, 100, 1, ScaleGrain,
            "F2", val => { _cfg.Water.Grain = val / (float)ScaleGrain; _onChanged(_cfg); return true; },
            (int)Math.Round(def.Grain * ScaleGrain));

        // Debug switch of the ssr pass, only visible when the debug gate is on.
        if (IxviBexSystem.Debug)
        {
            // The debug switch is drawn as a 0..1 slider; any value above 0 stores true.
            y = Row(c, y, "Debug View", v.Debug ? 1 : 0, 0, 1, 1, 1, "F0",
                val => { _cfg.Water.Debug = val > 0; _onChanged(_cfg); return true; },
                def.Debug ? 1 : 0);
        }
    }

    private void BuildCubemapRows(GuiElementContainer c, ref double y)
    {
        var v = _cfg.Water.Cubemap;
        // Reset values come from the cubemap object that a fresh WaterConfig creates.
        var def = new WaterConfig().Cubemap;

        y = Toggle(c, y, "Cubemap", v.Enabled,   on => { _cfg.Water.Cubemap.Enabled = on; _onChanged(_cfg); });
        // Resolution moves in steps of 32 from 32 up to 512.
        y = Row(c, y, "Cubemap Res", v.Resolution, 32, 512, 32, 1,
            "F0", val => { _cfg.Water.Cubemap.Resolution = val; _onChanged(_cfg); return true; }, def.Resolution);
        y = Row(c, y, "Cubemap Strength", (int)Math.Round(v.Strength * ScaleEnv), 0, 100, 5, ScaleEnv,
            "F2", val => { _cfg.Water.Cubemap.Strength = val / (float)ScaleEnv; _onChanged(_cfg); return true; },
            (int)Math.Round(def.Strength * ScaleEnv));
        // Stored as the slider's whole number, from 4 to 96 in steps of 2.
        y = Row(c, y, "Cubemap Min Dist", (int)Math.Round(v.MinDistance), 4, 96, 2, 1,
            "F0", val => { _cfg.Water.Cubemap.MinDistance = val; _onChanged(_cfg); return true; },
            (int)Math.Round(def.MinDistance));
    }
}
