/*
 * Stand-in for the game's API (Vintagestory.API.Common): logger, assets, mods and mod systems. Asset
 * origins are folders laid out as <origin>/<domain>/<category>/...; the asset manager resolves a
 * location to the copy of the last origin that has it, so a mod's copy wins over the game's.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;

namespace Vintagestory.API.Common;

public enum EnumLogType { Warning, Error, Fatal }

public delegate void LogEntryDelegate(EnumLogType logType, string message, params object[] args);

/// Returns true when the event was handled.
public delegate bool ActionConsumable();

/// Returns true when the event was handled.
public delegate bool ActionConsumable<T>(T t1);

/// Prints each entry and raises EntryAdded with it.
public class Logger
{
    public event LogEntryDelegate EntryAdded;

    public void Warning(string format, params object[] args)
    {
        Console.WriteLine("[Warning] " + (args.Length == 0 ? format : string.Format(format, args)));
        EntryAdded?.Invoke(EnumLogType.Warning, format, args);
    }
}

/// The folder an asset sits in, below its domain.
public enum AssetCategory { shaders, shaderincludes }

/// A domain and a path inside it, such as game:shaders/final.fsh; the path is kept in lower case.
public class AssetLocation
{
    public string Domain { get; }
    public string Path { get; }

    public AssetLocation(string domain, string path)
    {
        Domain = domain;
        Path = path.ToLowerInvariant();
    }
}

public interface IAsset
{
    string Name { get; }
    AssetLocation Location { get; }
    byte[] Data { get; set; }
    string ToText();
}

public class Asset : IAsset
{
    public Asset(byte[] bytes, AssetLocation location, IAssetOrigin origin)
    {
        Data = bytes;
        Location = location;
        Origin = origin;
    }

    public byte[] Data { get; set; }
    public AssetLocation Location { get; }
    public IAssetOrigin Origin { get; }
    /// The path inside the origin the asset was found at.
    public string FilePath { get; set; }
    /// The file name, such as final.fsh.
    public string Name => Location.Path[(Location.Path.LastIndexOf('/') + 1)..];

    /// The data as UTF-8 text, null while nothing is loaded.
    public string ToText()
    {
        return Data == null ? null : Encoding.UTF8.GetString(Data);
    }
}

/// A source of assets: the game's folder or a mod's.
public interface IAssetOrigin
{
    string OriginPath { get; }
    /// Every asset of the category in every domain of this origin.
    List<IAsset> GetAssets(AssetCategory category, bool shouldLoad = true);
    /// Reads the asset's data from this origin; false when this origin has no such file.
    bool TryLoadAsset(IAsset asset);
}

public class AssetManager
{
    /// The game's origin first, then the mods' in the order their copies win.
    public List<IAssetOrigin> Origins { get; } = [];

    /// The winning copy of the asset, null when no origin has it.
    public IAsset TryGet(AssetLocation location, bool loadAsset = true)
    {
        for (int i = Origins.Count - 1; i >= 0; i--)
        {
            var asset = new Asset(null, location, Origins[i]) { FilePath = location.Path };
            if (Origins[i].TryLoadAsset(asset))
            {
                return asset;
            }
        }
        return null;
    }

    /// The winning copy of every asset in the domain whose path starts with pathBegins.
    public List<IAsset> GetMany(string pathBegins, string domain = null, bool loadAsset = true)
    {
        var found = new Dictionary<string, IAsset>();
        foreach (IAssetOrigin origin in Origins)
        {
            foreach (AssetCategory category in Enum.GetValues<AssetCategory>())
            {
                foreach (IAsset asset in origin.GetAssets(category, loadAsset))
                {
                    if ((domain == null || asset.Location.Domain == domain) && asset.Location.Path.StartsWith(pathBegins, StringComparison.Ordinal))
                    {
                        found[asset.Location.Domain + ":" + asset.Location.Path] = asset;
                    }
                }
            }
        }
        return found.Values.ToList();
    }
}

public class ModInfo
{
    public string ModID { get; set; }
    public string Name { get; set; }
    public string Version { get; set; }
}

public class Mod
{
    /// The mod's file or folder name in the Mods folder.
    public string FileName { get; init; }
    public ModInfo Info { get; init; }
}

public interface IModLoader
{
    IEnumerable<Mod> Mods { get; }
    /// The loaded mod with this id, null when none is.
    Mod GetMod(string modID);
}

/// A mod's entry point; the game starts each one on the client and disposes it on leaving the world.
public abstract class ModSystem
{
    public abstract void StartClientSide(ICoreClientAPI api);

    public abstract void Dispose();
}
