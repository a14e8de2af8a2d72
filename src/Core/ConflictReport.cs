/*
 * Finds copies of the shader files and shader includes that IxviBex vendors which come from asset
 * origins other than the base game. Each one becomes a row: Applied when IxviBex's marked copy
 * still wins, Conflict when another copy wins. Begin subscribes to the logger after resetting
 * everything through End, and Scan must run before Report. Scan fills Conflicts and the
 * anyConflict and TerrainConflict flags, while Report works out what each conflict switched off,
 * gathers Harmony patches shared with other owners and writes the log file. After Report, every
 * new IxviBex warning or error queues a main-thread rewrite of that file, and Problems, LogText
 * and Supports read the same shared state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using HarmonyLib;
using Newtonsoft.Json;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.Client.NoObf;
using Vintagestory.Common;

namespace IxviBex.Core;

/// Checks other mods' copies of the shader files IxviBex ships and reports the conflicts.
internal static class ConflictReport
{
    /// <summary>
    /// Created under the game's data path by GetOrCreateDataPath in Write; LogPath spells out the
    /// same location for messages.
    /// </summary>
    private const string LogFolder = "IxviBexLogs";
    private const string LogFile = "conflicts.log";

    /// <summary>
    /// Report's warnings embed this path and OnLogEntry drops any message containing it, so those
    /// warnings never end up in Logged themselves.
    /// </summary>
    internal const string LogPath = "VintagestoryData/" + LogFolder + "/" + LogFile;

    /// <summary>
    /// Used both as the asset domain of IxviBex's own shaders and as the Harmony owner id matched
    /// in FindForeignPatches.
    /// </summary>
    private const string OwnModId = "ixvibex";

    /// Our own log lines as the game writes them.
    private const string LogPrefix = "[IxviBex";

    /// Cap on the warnings and errors kept from the log.
    private const int MaxLogged = 32;

    /// Line we put in every vendored shader.
    private const string VendoredMarker = "IxviBex: vendored engine ";

    /// Shown for a conflicting shader include.
    private const string IncludeRisk = "Shaders including it may fail to compile or look wrong.";

    /// <summary>
    /// Put first in a conflict's off list whenever a file DeferredNeeds is replaced; the matching
    /// Need has no label, so it is not listed a second time.
    /// </summary>
    private const string DeferredOff = "Deferred Lighting, and with it Dynamic Shadows, Sun Shadows, Cloud Shadows and Shadow Color";

    /// <summary>
    /// Each name is looked up under shaders/ in the game domain, and fogandlight files also under
    /// shaderincludes/ (see PathsOf); the count is the checked total in Compose.
    /// </summary>
    private static readonly string[] VendoredFiles =
    [
        "chunkliquid.fsh",
        "chunkopaque.fsh",
        "chunkopaque.vsh",
        "chunktopsoil.fsh",
        "chunktopsoil.vsh",
        "chunktransparent.fsh",
        "entityanimated.fsh",
        "entityanimated.vsh",
        "final.fsh",
        "final.vsh",
        "fogandlight.fsh",
        "fogandlight.vsh",
        "instanced.fsh",
        "standard.fsh",
        "standard.vsh",
    ];

    /// <summary>
    /// Always counted as owned includes, even when no shader text includes them; being vendored
    /// files too, they never add to includesChecked.
    /// </summary>
    private static readonly string[] VendoredIncludes = ["fogandlight.fsh", "fogandlight.vsh"];

    /// The `#include` lines inside a shader's source.
    private static readonly Regex IncludeLine = new(@"^#include\s+(.*)", RegexOptions.Multiline);

    /// The uniform each feature needs and the engine shaders that must declare it.
    private static readonly Need[] Needs =
    [
        new("bloom", "Bloom", "sm_bloomTex", EnumShaderProgram.Final),
        new("volumetricfog", "Volumetric Fog", "vfScatterTex", EnumShaderProgram.Final),
        new("colorgrading", "Color Grading", "cg_enabled", EnumShaderProgram.Final),
        new("lensflare", "Lens Flare", "lf_Intensity", EnumShaderProgram.Final),
        new("waterripples", "Water Ripples", "rp_count", EnumShaderProgram.Standard),
        new("cloudshadows", "Cloud Shadows on water", "cs_on", EnumShaderProgram.Standard),
        new("subsurface", "SubSurface", "tl_Strength", EnumShaderProgram.Chunkopaque),
        new("overexposure", "Overexposure", "ox_Strength",
            EnumShaderProgram.Chunkopaque, EnumShaderProgram.Chunktopsoil),
        new("worldfog", "World Fog", "wf_Intensity",
            EnumShaderProgram.Chunkopaque, EnumShaderProgram.Chunktopsoil, EnumShaderProgram.Chunktransparent,
            EnumShaderProgram.Standard, EnumShaderProgram.Instanced),
        new("specular", "Specular", "specularStrength",
            EnumShaderProgram.Chunkopaque, EnumShaderProgram.Chunktopsoil,
            EnumShaderProgram.Instanced, EnumShaderProgram.Chunkliquid),
        new("dynamicshadows", "Dynamic Shadows on glass", "dl_count",
            EnumShaderProgram.Chunktransparent),
        new("deferred", null, "sm_debugBakedBlock",
            EnumShaderProgram.Chunkopaque, EnumShaderProgram.Chunktopsoil),
    ];

    /// <summary>
    /// Filled by Scan, given off lists by Report, and emptied only by End or by a failed scan.
    /// </summary>
    private static readonly List<ShaderConflict> Conflicts = [];
    /// <summary>
    /// Filled by FindForeignPatches during Report; unlike Logged it is not locked, since only the
    /// logger callback adds to Logged outside these passes.
    /// </summary>
    private static readonly List<StatusEntry> ForeignPatches = [];

    /// The client API between Begin and End.
    internal static ICoreClientAPI Api { get; private set; }

    /// True when another mod's copy replaced a shader file Deferred Lighting needs.
    internal static bool TerrainConflict { get; private set; }

    /// <summary>
    /// Applied rows count as problems too, matching what Problems lists.
    /// </summary>
    internal static bool HasProblems
    {
        get
        {
            if (Conflicts.Count > 0 || ForeignPatches.Count > 0)
            {
                return true;
            }
            // Logged is the only collection the logger callback writes, so it alone is read under
            // its lock.
            lock (Logged)
            {
                return Logged.Count > 0;
            }
        }
    }

    /// <summary>
    /// For final.fsh the marker is the prefix followed by final.fsh, so each vendored file carries
    /// a line naming itself and a copy of one file does not pass as another.
    /// </summary>
    internal static string MarkerOf(string file)
    {
        return VendoredMarker + file;
    }

    /// Shader files Deferred Lighting depends on.
    private static bool DeferredNeeds(string file)
    {
        return file == "chunkopaque.fsh" || file == "chunktopsoil.fsh" || file == "fogandlight.fsh";
    }

    /// <summary>
    /// End runs first so a repeated Begin leaves no duplicate EntryAdded handler and no state from
    /// an earlier session.
    /// </summary>
    internal static void Begin(ICoreClientAPI api)
    {
        End();
        Api = api;
        api.Logger.EntryAdded += OnLogEntry;
    }

    /// <summary>
    /// Unsubscribes from the previous api's logger before dropping it, then resets every list and
    /// flag so the next Scan starts empty.
    /// </summary>
    internal static void End()
    {
        if (Api != null)
        {
            Api.Logger.EntryAdded -= OnLogEntry;
        }
        Api = null;
        Conflicts.Clear();
        ForeignPatches.Clear();
        lock (Logged)
        {
            Logged.Clear();
            rewriteQueued = false;
        }
        // Cleared so lines logged before the next Report wait for its first Write instead of
        // queueing rewrites.
        reported = false;
        includesChecked = 0;
        anyConflict = false;
        TerrainConflict = false;
    }

    /// Pass one: finds other mods' copies of our shader files and includes.
    internal static void Scan(ICoreClientAPI api)
    {
        // One failing origin aborts the whole scan; Conflicts is emptied so a partial result is
        // never reported, and both flags below then come out false.
        try
        {
            foreach (string file in VendoredFiles)
            {
                ScanFile(api, file);
            }
            ScanIncludes(api);
        }
        catch (Exception e)
        {
            Conflicts.Clear();
            api.Logger.Warning("[IxviBex] Conflict check failed, nothing checked: {0}", e.Message);
        }

        // Computed after the try so the flags always match what Conflicts holds, including the
        // emptied list after a failure.
        anyConflict = Conflicts.Any(c => c.State == ShaderState.Conflict);
        TerrainConflict = Conflicts.Any(c => c.State == ShaderState.Conflict && DeferredNeeds(c.File));
    }

    /// Pass two: works out what each conflict switched off and writes the log.
    internal static void Report(ICoreClientAPI api)
    {
        try
        {
            foreach (ShaderConflict conflict in Conflicts)
            {
                // Applied rows keep an empty off list; only a copy that won over IxviBex's can
                // switch features off.
                if (conflict.State == ShaderState.Conflict)
                {
                    conflict.Off = OffBecauseOf(api, conflict.File);
                    api.Logger.Warning("[IxviBex] {0} comes from {1}. {2} Details: {3}",
                        conflict.File, conflict.Mods, OffSentence(conflict), LogPath);
                }
            }
            FindForeignPatches();
            Write(api);
            // Set only after the first file is written, so OnLogEntry queues rewrites only from
            // then on; a failed report leaves it false.
            reported = true;
        }
        catch (Exception e)
        {
            api.Logger.Warning("[IxviBex] Conflict report failed: {0}", e.Message);
        }
    }

    private static readonly List<StatusEntry> Logged = [];

    /// <summary>
    /// Number of owned includes that are not themselves vendored files, set by ScanIncludes and
    /// printed by Compose.
    /// </summary>
    private static int includesChecked;
    private static bool reported;
    /// <summary>
    /// True while a rewrite task is queued, so a burst of log lines queues a single rewrite;
    /// guarded by the Logged lock.
    /// </summary>
    private static bool rewriteQueued;

    // Without any conflict Supports answers without asking the shader.
    private static bool anyConflict;

    /// A warning or error our own code logs. Once the report is out, the log
    /// file is rewritten so it stays complete.
    private static void OnLogEntry(EnumLogType type, string message, object[] args)
    {
        // Only warnings, errors and fatal entries are kept; fatal ones are labeled Error below.
        if (message == null || type is not (EnumLogType.Warning or EnumLogType.Error or EnumLogType.Fatal))
        {
            return;
        }
        string text = Expand(message, args);
        // The prefix test runs on the expanded text, so placeholders filled from args count as
        // well.
        if (!text.StartsWith(LogPrefix, StringComparison.Ordinal) || text.Contains(LogPath))
        {
            return;
        }
        // Everything up to and including the first ']' is dropped, so "[IxviBex] Conflict check
        // failed: x" becomes "Conflict check failed: x".
        var entry = new StatusEntry(type == EnumLogType.Warning ? "Warning" : "Error", text[(text.IndexOf(']') + 1)..].Trim());
        lock (Logged)
        {
            // The list stops growing at MaxLogged entries, and an entry already equal to one in
            // the list is not added again.
            if (Logged.Count >= MaxLogged || Logged.Contains(entry))
            {
                return;
            }
            Logged.Add(entry);
            // Before Report the line only waits in the list; afterwards one rewrite is queued
            // until RewriteLog clears the flag.
            if (!reported || rewriteQueued)
            {
                return;
            }
            rewriteQueued = true;
        }
        // Rewritten on the main thread.
        Api?.Event.EnqueueMainThreadTask(RewriteLog, "ixvibex-conflicts");
    }

    private static string Expand(string message, object[] args)
    {
        try
        {
            // A template whose placeholders don't fit args makes string.Format throw; the raw
            // template is kept then.
            return args == null || args.Length == 0 ? message : string.Format(message, args);
        }
        catch (Exception)
        {
            return message;
        }
    }

    private static void RewriteLog()
    {
        lock (Logged)
        {
            // Cleared before writing, so a line logged during the write queues another rewrite
            // instead of being missed.
            rewriteQueued = false;
        }
        ICoreClientAPI api = Api;
        // End may have run between queueing the task and running it.
        if (api == null)
        {
            return;
        }
        try
        {
            Write(api);
        }
        catch (Exception e)
        {
            api.Logger.Warning("[IxviBex] Conflict report failed: {0}", e.Message);
        }
    }

    /// Whether the program still declares the uniform the feature needs, once any shader was replaced.
    internal static bool Supports(string featureId, IShaderProgram prog)
    {
        // Feature ids not found in Needs also answer true below.
        if (!anyConflict)
        {
            return true;
        }
        foreach (Need need in Needs)
        {
            if (need.FeatureId == featureId)
            {
                // Only the first Need with this id is consulted.
                return prog.HasUniform(need.Uniform);
            }
        }
        return true;
    }

    internal static bool IsOurs(ICoreClientAPI api, string file)
    {
        // Checks the copy the asset manager resolves for the game domain; a missing asset gives
        // false through the null propagation.
        return api.Assets.TryGet(new AssetLocation("game", "shaders/" + file), true)?.ToText()
            .Contains(MarkerOf(file)) ?? false;
    }

    internal static string OwnSource(ICoreClientAPI api, string file)
    {
        string marker = MarkerOf(file);
        // Unlike IsOurs, this finds IxviBex's marked copy even when another origin's copy wins;
        // the first marked copy in origin order is returned.
        foreach ((_, string source) in Copies(api, "shaders/" + file))
        {
            if (source.Contains(marker))
            {
                return source;
            }
        }
        return null;
    }

    internal static string LogText()
    {
        ICoreClientAPI api = Api;
        // Empty outside Begin and End.
        return api != null ? Compose(api) : "";
    }

    /// Everything to list as a problem: what IxviBex had to change or fell
    /// back from, what our own code warned or errored about, and anything
    /// engine code is patched by besides IxviBex.
    internal static List<StatusEntry> Problems()
    {
        // Sorting on the enum puts Conflict rows before Applied ones; logged lines and shared
        // patches follow in that order.
        var entries = Conflicts.OrderBy(c => c.State).Select(Entry).ToList();
        lock (Logged)
        {
            entries.AddRange(Logged);
        }
        entries.AddRange(ForeignPatches);
        return entries;
    }

    private static void ScanFile(ICoreClientAPI api, string file)
    {
        string marker = MarkerOf(file);
        var others = new List<IAssetOrigin>();
        foreach (string path in PathsOf(file))
        {
            foreach ((IAssetOrigin origin, string source) in Copies(api, path))
            {
                // A copy carrying this file's marker is IxviBex's own and is ignored; any other
                // copy counts against the file.
                if (!source.Contains(marker))
                {
                    others.Add(origin);
                }
            }
        }
        if (others.Count == 0)
        {
            return;
        }

        // The pattern binds before &&, so this holds only for the two terrain vertex shaders, and
        // only when EngineCompat reports TerrainVertexShaders available.
        bool terrainVertex = file is "chunkopaque.vsh" or "chunktopsoil.vsh" && EngineCompat.IsAvailable(ModFeature.TerrainVertexShaders);
        // For those two, the matching fragment shader carrying its marker also makes the vertex
        // shader count as ours.
        bool ours = IsOurs(api, file) || (terrainVertex && IsOurs(api, file.Replace(".vsh", ".fsh")));
        // Handled only when ours is in use and every other copy belongs to the single mod ID
        // compared here; the report then adds "(handled)".
        bool handled = terrainVertex && ours && others.All(o => ModOf(api, o)?.Info.ModID == "distantvistas");
        // Several copies from one mod collapse into one name.
        string mods = string.Join(", ", others.Select(o => NameOf(api, o)).Distinct());
        // Applied when the winning game asset still carries the marker, otherwise Conflict.
        Conflicts.Add(new(file, ours ? ShaderState.Applied : ShaderState.Conflict, mods, handled));
    }

    /// Checks other mods' copies of the shader includes our shaders use.
    private static void ScanIncludes(ICoreClientAPI api)
    {
        var owned = OwnIncludes(api);
        // Vendored includes are left out of this count because the vendored shader line already
        // counts them.
        includesChecked = owned.Count(n => !VendoredFiles.Contains(n));
        var others = new Dictionary<string, List<IAssetOrigin>>();
        var ours = new Dictionary<string, bool>();
        // Both categories are searched because an include may ship under either folder; ours is
        // overwritten per hit, so the last copy scanned for a name decides Applied or Conflict.
        foreach (AssetCategory category in new[] { AssetCategory.shaderincludes, AssetCategory.shaders })
        {
            foreach (IAssetOrigin origin in api.Assets.Origins)
            {
                // Base-game copies are the originals IxviBex replaces, not competitors.
                if (origin is GameOrigin)
                {
                    continue;
                }
                foreach (IAsset asset in origin.GetAssets(category, false))
                {
                    if (owned.Contains(asset.Name))
                    {
                        bool mine = IsOwnInclude(origin, asset);
                        ours[asset.Name] = mine;
                        if (!mine)
                        {
                            if (!others.TryGetValue(asset.Name, out List<IAssetOrigin> list))
                            {
                                others[asset.Name] = list = [];
                            }
                            list.Add(origin);
                        }
                    }
                }
            }
        }
        // A conflict raised while checking the main shader files stands, not a second row per include.
        foreach ((string name, List<IAssetOrigin> found) in others)
        {
            if (!Conflicts.Any(c => c.File == name))
            {
                string mods = string.Join(", ", found.Select(o => NameOf(api, o)).Distinct());
                // Include stays false for vendored names found only here, so they get an off list
                // rather than the include warning.
                Conflicts.Add(new(name, ours[name] ? ShaderState.Applied : ShaderState.Conflict,
                    mods, Handled: false, Include: !VendoredFiles.Contains(name)));
            }
        }
    }

    /// Which shader includes IxviBex's shaders use, whoever's copy is in charge.
    private static HashSet<string> OwnIncludes(ICoreClientAPI api)
    {
        var owned = new HashSet<string>(VendoredIncludes);
        var texts = new List<string>();
        // Every asset under shaders/ in IxviBex's own domain is owned, and its text is searched
        // for include lines.
        foreach (IAsset asset in api.Assets.GetMany("shaders/", OwnModId, true))
        {
            owned.Add(asset.Name);
            texts.Add(asset.ToText());
        }
        // The winning game copies of vendored files are searched too, so includes named by
        // whichever copy is in charge are found.
        foreach (string file in VendoredFiles)
        {
            if (api.Assets.TryGet(new AssetLocation("game", "shaders/" + file), true) is IAsset main)
            {
                texts.Add(main.ToText());
            }
        }
        var used = new HashSet<string>();
        foreach (string text in texts)
        {
            foreach (Match match in IncludeLine.Matches(text))
            {
                // A line "#include fogandlight.fsh " yields "fogandlight.fsh"; names are trimmed
                // and lowercased before the intersection.
                used.Add(match.Groups[1].Value.Trim().ToLowerInvariant());
            }
        }
        // Only owned names remain; includes IxviBex doesn't ship are dropped.
        used.IntersectWith(owned);
        return used;
    }

    /// Ours by where the asset sits, or by what a copy read from it says.
    private static bool IsOwnInclude(IAssetOrigin origin, IAsset asset)
    {
        // && binds before ||: a domain match short-circuits, otherwise the asset is loaded from
        // this origin and checked for its marker.
        return asset.Location.Domain == OwnModId || origin.TryLoadAsset(asset) && asset.ToText().Contains(MarkerOf(asset.Name));
    }

    private static IEnumerable<string> PathsOf(string file)
    {
        yield return "shaders/" + file;
        // Only fogandlight files are also looked for as includes.
        if (file.StartsWith("fogandlight", StringComparison.Ordinal))
        {
            yield return "shaderincludes/" + file;
        }
    }

    /// Every copy of an asset from an origin other than the base game.
    private static IEnumerable<(IAssetOrigin, string)> Copies(ICoreClientAPI api, string path)
    {
        var location = new AssetLocation("game", path);
        foreach (IAssetOrigin origin in api.Assets.Origins)
        {
            if (origin is GameOrigin)
            {
                continue;
            }
            // A fresh Asset tied to this origin makes TryLoadAsset read that origin's own copy,
            // not the one the manager resolved.
            var asset = new Asset(null, location, origin) { FilePath = location.Path };
            if (origin.TryLoadAsset(asset))
            {
                yield return (origin, asset.ToText());
            }
        }
    }

    private static Mod ModOf(ICoreClientAPI api, IAssetOrigin origin)
    {
        // The archive maps exist only on the concrete ModLoader; otherwise no mod is named and
        // NameOf falls back to the origin path.
        if (api.ModLoader is not ModLoader loader)
        {
            return null;
        }
        // Content archives are searched before theme archives.
        string fileName = FileNameOf(loader.GetContentArchives(), origin) ?? FileNameOf(loader.GetThemeArchives(), origin);
        return fileName == null ? null : api.ModLoader.Mods.FirstOrDefault(m => m.FileName == fileName);
    }

    private static string FileNameOf(Vintagestory.API.Datastructures.OrderedDictionary<string, IAssetOrigin> archives, IAssetOrigin origin)
    {
        foreach (KeyValuePair<string, IAssetOrigin> pair in archives)
        {
            // Matched by reference, so only the same origin object maps to an archive.
            if (pair.Value == origin)
            {
                return pair.Key;
            }
        }
        return null;
    }

    private static string NameOf(ICoreClientAPI api, IAssetOrigin origin)
    {
        Mod mod = ModOf(api, origin);
        // An origin no mod claims is shown by its path with RemoveUsername applied.
        return mod == null ? GamePaths.RemoveUsername(origin.OriginPath) : mod.Info.Name + " " + mod.Info.Version;
    }

    /// The features whose uniform is missing from the engine shaders built from a replaced file.
    private static string[] OffBecauseOf(ICoreClientAPI api, string file)
    {
        var list = new List<string>();
        if (DeferredNeeds(file))
        {
            list.Add(DeferredOff);
        }
        // chunktopsoil.fsh gives chunktopsoil, compared case-insensitively with enum names such as
        // Chunktopsoil; fogandlight feeds every program, so all listed programs are checked for
        // it.
        string program = file[..file.IndexOf('.')];
        bool shared = program == "fogandlight";
        foreach (Need need in Needs)
        {
            // The unlabeled Need is already covered by DeferredOff.
            if (need.Label == null)
            {
                continue;
            }
            foreach (EnumShaderProgram which in need.Programs)
            {
                if (!shared && !which.ToString().Equals(program, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                // A program the engine doesn't return counts as fine. Example: with
                // chunktopsoil.fsh replaced, World Fog is listed only if Chunktopsoil lacks
                // wf_Intensity; break keeps each feature listed once.
                if (api.Render.GetEngineShader(which)?.HasUniform(need.Uniform) == false)
                {
                    list.Add(need.Label);
                    break;
                }
            }
        }
        return list.ToArray();
    }

    private static void FindForeignPatches()
    {
        foreach (MethodBase method in Harmony.GetAllPatchedMethods())
        {
            var owners = Harmony.GetPatchInfo(method)?.Owners;
            // Only methods that IxviBex itself patches are of interest.
            if (owners == null || !owners.Contains(OwnModId))
            {
                continue;
            }
            string[] others = [.. owners.Where(o => o != OwnModId)];
            if (others.Length != 0)
            {
                ForeignPatches.Add(new(method.DeclaringType?.Name + "." + method.Name,
                    "Also patched by " + string.Join(", ", others) + "."));
            }
        }
        // Sorted by title so the report and the problem list come out in a stable order.
        ForeignPatches.Sort((a, b) => string.CompareOrdinal(a.Title, b.Title));
    }

    private static void Write(ICoreClientAPI api)
    {
        string folder = api.GetOrCreateDataPath(LogFolder);
        // The whole file is overwritten on each Write.
        File.WriteAllText(Path.Combine(folder, LogFile), Compose(api));
    }

    private static string Compose(ICoreClientAPI api)
    {
        // Vendored and include rows are counted apart; e.g. 15 vendored files with two conflicts
        // read "15 checked, 13 from mod, 2 extern".
        int vendoredConflicts = Conflicts.Count(c => c.State == ShaderState.Conflict && !c.Include);
        int includeConflicts = Conflicts.Count(c => c.State == ShaderState.Conflict && c.Include);
        var text = new StringBuilder();
        text.AppendLine($"IxviBex {api.ModLoader.GetMod(OwnModId)?.Info.Version} | Game {GameVersion.ShortGameVersion} | {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
        text.AppendLine();
        text.AppendLine($"Vendored shaders: {VendoredFiles.Length} checked, {VendoredFiles.Length - vendoredConflicts} from mod, {vendoredConflicts} extern");
        text.AppendLine($"Shader includes: {includesChecked} checked, {includesChecked - includeConflicts} from mod, {includeConflicts} extern");
        AppendConflicts(text, ShaderState.Conflict, "CONFLICT");
        AppendConflicts(text, ShaderState.Applied, "APPLIED");
        List<string> logged;
        lock (Logged)
        {
            // Snapshot taken under the lock because the logger callback may add lines meanwhile.
            logged = [.. Logged.Select(Line)];
        }
        AppendSection(text, "LOGGED WARNINGS ERRORS", logged);
        AppendSection(text, "FOREIGN PATCHES on engine methods IxviBex patches", [.. ForeignPatches.Select(Line)]);
        var adjusted = new List<string>();
        if (TerrainVertexShaderPatch.NoEdgeFade)
        {
            adjusted.Add("Terrain edge fade off for Distant Vistas");
        }
        AppendSection(text, "ADJUSTED", adjusted);
        return text.ToString();
    }

    private static void AppendConflicts(StringBuilder text, ShaderState state, string title)
    {
        var lines = new List<string>();
        foreach (ShaderConflict conflict in Conflicts.Where(c => c.State == state))
        {
            // The file name is left-aligned in a 22-character column.
            lines.Add($"{conflict.File,-22}{conflict.Mods}{(conflict.Handled ? " (handled)" : "")}");
            if (state == ShaderState.Conflict)
            {
                lines.Add(conflict.Include ? "  " + IncludeRisk
                    : "  off: " + (conflict.Off.Length != 0 ? string.Join(", ", conflict.Off) : "nothing"));
            }
        }
        AppendSection(text, title, lines);
    }

    private static void AppendSection(StringBuilder text, string title, List<string> lines)
    {
        text.AppendLine();
        text.AppendLine(title);
        // An empty section still prints its title with "none", so every heading is always present.
        if (lines.Count == 0)
        {
            text.AppendLine("  none");
        }
        foreach (string line in lines)
        {
            text.AppendLine("  " + line);
        }
    }

    /// One entry as a log line: title and detail on one line.
    private static string Line(StatusEntry entry)
    {
        return $"{entry.Title}: {entry.Detail}";
    }

    private static StatusEntry Entry(ShaderConflict c)
    {
        string detail;
        // Applied rows differ by Handled: with it IxviBex's copy matches the other mod's, without
        // it the other mod may lose its own change.
        if (c.State == ShaderState.Conflict)
        {
            detail = $"Replaced by {c.Mods}. {OffSentence(c)}";
        }
        else if (c.Handled)
        {
            detail = $"{c.Mods} ships its own copy. IxviBex's is in use and matches it.";
        }
        else
        {
            detail = $"{c.Mods} ships its own copy. IxviBex's is in use, so {c.Mods} may be missing a change of its own.";
        }
        return new(c.File, detail);
    }

    private static string OffSentence(ShaderConflict c)
    {
        // Include rows always get the include warning, since no off list is worked out for them.
        return c.Include
            ? IncludeRisk
            : c.Off.Length != 0 ? "Off: " + string.Join(", ", c.Off) + "." : "Nothing was switched off.";
    }

    /// <summary>
    /// Programs lists the engine shaders that must declare Uniform; a null Label marks a need
    /// checked only through Supports.
    /// </summary>
    private sealed record Need(string FeatureId, string Label, string Uniform, params EnumShaderProgram[] Programs);

    private sealed record ShaderConflict(string File, ShaderState State, string Mods, bool Handled, bool Include = false)
    {
        /// <summary>
        /// Starts empty and is filled by Report for Conflict rows only.
        /// </summary>
        public string[] Off { get; set; } = [];
    }

    /// <summary>
    /// Declaration order matters: Problems sorts by it, putting Conflict first.
    /// </summary>
    private enum ShaderState { Conflict, Applied }
}
