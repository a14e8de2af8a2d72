/*
 * Stand-in for the game's API (Vintagestory.Common): folder asset origins and the mod loader. Each
 * mod is a folder holding modinfo.json and assets/; of two mods, the one whose file name sorts later
 * wins an asset both ship.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Vintagestory.API.Common;
using OrderedDictionary = Vintagestory.API.Datastructures.OrderedDictionary<string, Vintagestory.API.Common.IAssetOrigin>;

namespace Vintagestory.Common;

/// Assets read from a folder laid out as <domain>/<category>/...
public class FolderOrigin : IAssetOrigin
{
    public FolderOrigin(string path)
    {
        OriginPath = path;
    }

    public string OriginPath { get; }

    public List<IAsset> GetAssets(AssetCategory category, bool shouldLoad = true)
    {
        var assets = new List<IAsset>();
        if (!Directory.Exists(OriginPath))
        {
            return assets;
        }
        foreach (string domainDir in Directory.GetDirectories(OriginPath))
        {
            string dir = Path.Combine(domainDir, category.ToString());
            if (!Directory.Exists(dir))
            {
                continue;
            }
            foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Order())
            {
                string path = Path.GetRelativePath(domainDir, file).Replace('\\', '/');
                assets.Add(new Asset(shouldLoad ? File.ReadAllBytes(file) : null,
                    new AssetLocation(Path.GetFileName(domainDir), path), this) { FilePath = path });
            }
        }
        return assets;
    }

    public bool TryLoadAsset(IAsset asset)
    {
        string file = Path.Combine(OriginPath, asset.Location.Domain, asset.Location.Path);
        if (!File.Exists(file))
        {
            return false;
        }
        asset.Data = File.ReadAllBytes(file);
        return true;
    }
}

/// The base game's own assets.
public class GameOrigin : FolderOrigin
{
    public GameOrigin(string path) : base(path)
    {
    }
}

public class ModLoader : IModLoader
{
    private readonly List<Mod> mods = [];
    private readonly OrderedDictionary contentArchives = new();
    private readonly AssetManager assets;

    public ModLoader(AssetManager assets)
    {
        this.assets = assets;
    }

    public IEnumerable<Mod> Mods => mods;

    public Mod GetMod(string modID)
    {
        return mods.FirstOrDefault(m => m.Info.ModID == modID);
    }

    /// Mod file names and the asset origin each one's content comes from.
    public OrderedDictionary GetContentArchives()
    {
        return contentArchives;
    }

    /// Theme packs; the stand-in loads none.
    public OrderedDictionary GetThemeArchives()
    {
        return new();
    }

    /// Loads the mod in folder under fileName: its modinfo.json, and its assets/ as an origin placed
    /// after the game's and after every mod whose file name sorts before it.
    public void AddMod(string fileName, string folder)
    {
        var info = JsonConvert.DeserializeObject<ModInfo>(File.ReadAllText(Path.Combine(folder, "modinfo.json")));
        var origin = new FolderOrigin(Path.Combine(folder, "assets"));
        mods.Add(new Mod { FileName = fileName, Info = info });
        contentArchives.Add(fileName, origin);
        assets.Origins.Insert(1 + contentArchives.Keys.Count(k => string.CompareOrdinal(k, fileName) < 0), origin);
    }

    /// Loads every mod folder below modsPath, named by its folder name.
    public void LoadMods(string modsPath)
    {
        foreach (string folder in Directory.Exists(modsPath) ? Directory.GetDirectories(modsPath) : [])
        {
            AddMod(Path.GetFileName(folder), folder);
        }
    }
}
