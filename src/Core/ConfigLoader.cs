/*
 * The settings root, one object per feature. Loaded from the game's ModConfig folder at start, with
 * the defaults stored back when there is no file yet, and written back by the settings pages' save.
 */
using IxviBex.Features.VolumetricFog;
using IxviBex.Features.WaterShader;
using IxviBex.Features.WorldFog;
using Vintagestory.API.Client;

namespace IxviBex.Core;

/// <summary>
/// All IxviBex settings as stored in ixvibex.json; the property names are the file's keys.
/// </summary>
public class ConfigLoader
{
    /// The file under the game's ModConfig folder.
    public const string FileName = "ixvibex.json";

    public WorldFogConfig WorldFog { get; set; } = new();
    public VolumetricFogConfig VolumetricFog { get; set; } = new();
    public WaterConfig Water { get; set; } = new();

    /// The stored settings, or the defaults, stored at once, when there are none yet.
    public static ConfigLoader Load(ICoreClientAPI api)
    {
        ConfigLoader config = api.LoadModConfig<ConfigLoader>(FileName);
        if (config == null)
        {
            config = new ConfigLoader();
            config.Save(api);
        }
        return config;
    }

    public void Save(ICoreClientAPI api)
    {
        api.StoreModConfig(this, FileName);
    }
}
