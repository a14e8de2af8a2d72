/*
 * The mod's start. StartClientSide loads the settings, begins the conflict report, applies the
 * Harmony patches, creates and registers the features, registers the uniform hook as a renderer and
 * creates the dashboard with its hotkey. When the level finalizes the conflict check runs, Scan then
 * Report. Dispose ends the report, removes the patches and disposes the features.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using IxviBex.Core;
using IxviBex.Features.WaterShader;
using IxviBex.Features.WorldFog;
using IxviBex.Gui.Dashboard;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace IxviBex;

/// <summary>The mod system the game starts on the client.</summary>
public sealed class IxviBexSystem : ModSystem
{
    /// Owner of IxviBex's Harmony patches, the id ConflictReport looks for.
    private const string HarmonyId = "ixvibex";
    private const string DashboardHotkey = "ixvibexdashboard";

    /// <summary>
    /// The debug gate: offers debug-only settings such as the water's Debug View; on in a Debug build.
    /// </summary>
#if DEBUG
    public static bool Debug { get; set; } = true;
#else
    public static bool Debug { get; set; }
#endif

    private ICoreClientAPI _capi;
    private ConfigLoader _config;
    private Harmony _harmony;
    private List<IModFeature> _features;
    private UniformHook _hook;

    public override void StartClientSide(ICoreClientAPI api)
    {
        _capi = api;
        _config = ConfigLoader.Load(api);
        ConflictReport.Begin(api);
        _harmony = new Harmony(HarmonyId);
        _harmony.PatchAll(typeof(IxviBexSystem).Assembly);

        _features = [new WorldFogFeature(api, () => _config)];
        var ctx = new ModContext(api);
        foreach (IModFeature feature in _features)
        {
            feature.Register(ctx);
        }
        _hook = new UniformHook(api, _features, () => _config);
        api.Event.RegisterRenderer(_hook, EnumRenderStage.Before, "ixvibex-uniforms");
        api.Event.ReloadShader += _hook.Invalidate;

        var dashboard = new DashboardDialog(api, new StatusPage(api),
        [
            new WorldFogSettingsPage(api, _config, OnChanged, Save),
            new WaterSettingsPage(api, _config, OnChanged, Save),
        ]);
        api.Input.RegisterHotKey(DashboardHotkey, "IxviBex dashboard", GlKeys.F8, HotkeyType.GUIOrOtherControls);
        api.Input.SetHotKeyHandler(DashboardHotkey, _ => dashboard.IsOpened() ? dashboard.TryClose() : dashboard.TryOpen());

        api.Event.LevelFinalize += () =>
        {
            ConflictReport.Scan(api);
            ConflictReport.Report(api);
        };
    }

    /// A page changed the settings; the uniform hook writes them on the next frame.
    private void OnChanged(ConfigLoader config)
    {
        _config = config;
        _hook.Invalidate();
    }

    private void Save()
    {
        _config.Save(_capi);
    }

    public override void Dispose()
    {
        ConflictReport.End();
        _harmony?.UnpatchAll(HarmonyId);
        foreach (IModFeature feature in _features ?? [])
        {
            (feature as IDisposable)?.Dispose();
        }
    }
}
