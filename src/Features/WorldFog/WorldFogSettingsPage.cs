/*
 * Defines the world fog settings page on top of GuiInterface. The switch and five sliders write
 * straight into _cfg.WorldFog, then call _onChanged so each change applies live. Sliders use whole
 * numbers, so fractional values are shown times 100 and divided back in the callbacks.
 */
using System;
using IxviBex.Core;
using IxviBex.Gui;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace IxviBex.Features.WorldFog;

/// <summary>
/// Settings page for WorldFog.
/// </summary>
public class WorldFogSettingsPage : GuiInterface
{
    public WorldFogSettingsPage(ICoreClientAPI capi, ConfigLoader config,
        Action<ConfigLoader> onChanged, Action onSave)
        : base(capi, config, onChanged, onSave)
    { }

    public override string EffectName => "WorldFog";
    public override string Description => "Cover distant terrain in fog. This is a cheap alternative to volumetric fog. " +
                                          "Sunscatter defines the region that uses the color of the sun." +
                                          "Does this use anybode?";

    // Turning world fog on turns volumetric fog off.
    public override bool Enabled
    {
        get => _cfg.WorldFog.Enabled;
        set
        {
            _cfg.WorldFog.Enabled = value;
            // Only switching on touches volumetric fog; switching off leaves it as it was, so this
            // page never leaves both on.
            if (value) _cfg.VolumetricFog.Enabled = false;
            _onChanged(_cfg);
        }
    }

    protected override void ResetToDefaults()
    {
        // Generate new settings with default values
        _cfg.WorldFog = new WorldFogConfig();
        _onChanged(_cfg);
    }

    protected override void BuildRows(GuiElementContainer c, ref double y)
    {
        var v = _cfg.WorldFog;
        // A fresh config supplies each slider's reset value, so defaults come only from the
        // WorldFogConfig initializers.
        var def = new WorldFogConfig();

        // Fog start and end are the 0% and 100% of the fog. The gap gets used for falloff
        y = Row(c, y, "Fade Start", (int)Math.Round(v.FadeStart), 0, 500, 5, 1, "F0", val =>
        {
            _cfg.WorldFog.FadeStart = val;
            _onChanged(_cfg);
            return true;
        }, (int)Math.Round(def.FadeStart));
        y = Row(c, y, "Fade End", (int)Math.Round(v.FadeEnd), 10, 1000, 10, 1, "F0", val =>
        {
            // Keeps the end at least one past the start; example: with FadeStart 500 a slider
            // value of 10 stores 501. Moving FadeStart later does not push FadeEnd;
            // WorldFogFeature.WriteStatic clamps that case.
            _cfg.WorldFog.FadeEnd = Math.Max(_cfg.WorldFog.FadeStart + 1f, val);
            _onChanged(_cfg);
            return true;
        }, (int)Math.Round(def.FadeEnd));
        // Use-Value is already altered to /100 to display as percentage. F2 just visualizes decimal points.
        y = Row(c, y, "Density", (int)Math.Round(v.Density * 100f), 0, 100, 1, 100, "F2", val =>
        {
            // Example: slider value 43 stores 0.43, the default density.
            _cfg.WorldFog.Density = val / 100f;
            _onChanged(_cfg);
            return true;
        }, (int)Math.Round(def.Density * 100f));
        //Goes until 300 because colors get distorted past that point (blue fog, white sunscatter)
        y = Row(c, y, "Saturation", (int)Math.Round(v.Saturation * 100f), 0, 300, 5, 100, "F2", val =>
        {
            _cfg.WorldFog.Saturation = val / 100f;
            _onChanged(_cfg);
            return true;
        }, (int)Math.Round(def.Saturation * 100f));
        y = Row(c, y, "Sunscatter", (int)Math.Round(v.SunScatter * 100f), 0, 100, 1, 100, "F2", val =>
        {
            _cfg.WorldFog.SunScatter = val / 100f;
            _onChanged(_cfg);
            return true;
        }, (int)Math.Round(def.SunScatter * 100f));
    }
}
