/*
 * The conflict check at level load and the rules it rests on, run through IxviBexSystem
 * on the API stand-in.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.Client.NoObf;
using Xunit;

namespace IxviBex.Tests;

/// <summary>
/// Checks the conflict report written at level load: each test lays out mods holding shader copies,
/// starts the game through TestGame and asserts on game.Log, on the built engine shader programs or
/// on dashboard texts. Mods are added by file name, and since the asset manager takes the last
/// origin while the mod loader orders origins by ordinal name, a later-sorting name wins a shared
/// asset. Several tests give Start a callback that hooks the logger, writes warnings, patches an
/// engine method or adds an origin.
/// </summary>
public class ConflictReportTests
{
    /// <summary>
    /// The features reported off when another mod's chunkopaque.fsh stands, shared by the
    /// assertions on that row.
    /// </summary>
    private const string ChunkopaqueOff = "off: Deferred Lighting, and with it Dynamic Shadows, Sun Shadows, Cloud Shadows and Shadow Color, Overexposure, World Fog, Specular";

    /// <summary>
    /// Static because CountRead, the Harmony postfix below, is static; it counts calls to the
    /// patched LoadShaderCode.
    /// </summary>
    private static int foreignReads;

    [Fact]
    public void LevelLoadTurnsOtherModsCopiesIntoRowsAndWritesTheLog()
    {
        // Ordinal order puts upper case first, so origins run game, Amod, Bmod, zmod and Bmod's
        // final.fsh wins over Amod's; Bmod's copy carries the vendored header line, yet only Amod
        // is listed as APPLIED.
        using var game = new TestGame()
            .Mod("zmod", "game/shaders/chunkopaque.fsh", "uniform float tl_Strength;\n")
            .Mod("Amod", "game/shaders/final.fsh", "// final\n")
            .Mod("Bmod", "game/shaders/final.fsh", "// IxviBex: vendored engine final.fsh\n");
        var warnings = new List<string>();
        // Hooking EntryAdded inside the Start callback catches warnings raised while the game
        // starts.
        game.Start(() => game.Api.Logger.EntryAdded += (_, message, _) => warnings.Add(message));

        string log = game.Log;
        Assert.Contains("Vendored shaders: 15 checked, 14 from mod, 1 extern\n", log);
        Assert.Contains("CONFLICT\n  chunkopaque.fsh       zmod 1.0\n    " + ChunkopaqueOff + "\n", log);
        Assert.Contains("APPLIED\n  final.fsh             Amod 1.0\n\n", log);
        Assert.Single(warnings);
    }

    [Fact]
    public void OwnWarningsAfterTheReportRewriteTheLogOnTheMainThread()
    {
        using var game = new TestGame().Start();
        // A warning written after the report is not in the log at once; only the frame below
        // brings it in.
        game.Api.Logger.Warning("[IxviBex] Shader {0} failed", "x");
        Assert.DoesNotContain("Shader x failed", game.Log);

        game.Frames(1);
        Assert.Contains("LOGGED WARNINGS ERRORS\n  Warning: Shader x failed\n", game.Log);
    }

    [Fact]
    public void KeepsAtMostMaxLoggedOwnLinesWithoutRepeatsOrOthersLines()
    {
        using var game = new TestGame();
        game.Start(() =>
        {
            // The second identical line is dropped, and the line tagged by another mod is never
            // kept.
            game.Api.Logger.Warning("[IxviBex] first");
            game.Api.Logger.Warning("[IxviBex] first");
            game.Api.Logger.Warning("[OtherMod] not ours");
            for (int i = 0; i < 40; i++)
            {
                game.Api.Logger.Warning("[IxviBex] line {0}", i);
            }
        });

        string log = game.Log;
        // Takes the text between the LOGGED and FOREIGN headings, then drops the heading line
        // itself.
        string[] logged = log[log.IndexOf("LOGGED")..log.IndexOf("FOREIGN")].Trim().Split('\n')[1..];
        Assert.Equal(32, logged.Length);
        Assert.Equal("  Warning: first", logged[0]);
        Assert.Equal("  Warning: line 30", logged[^1]);
    }

    [Fact]
    public void OwnTerrainVertexShaderReplacesDistantVistasCopyWithItsEdgeFadeOff()
    {
        using var game = new TestGame().Mod("distantvistas", "game/shaders/chunkopaque.vsh", "// distant vistas\n").Start();

        var program = (ShaderProgram)game.Api.Render.GetEngineShader(EnumShaderProgram.Chunkopaque);
        // The code begins with the edge-fade define followed by the vendored header, so the own
        // copy was built instead of Distant Vistas' one.
        Assert.StartsWith("#define IXVIBEX_NO_EDGE_FADE 1\n// IxviBex: vendored engine chunkopaque.vsh\n", program.Code);
        Assert.Contains("APPLIED\n  chunkopaque.vsh       distantvistas 1.0 (handled)\n", game.Log);
        Assert.Contains("ADJUSTED\n  Terrain edge fade off for Distant Vistas\n", game.Log);
    }

    [Fact]
    public void TerrainVertexShaderStaysTheOtherModsWhereOwnFragmentShaderLost()
    {
        using var game = new TestGame()
            .Mod("zmod", "game/shaders/chunkopaque.fsh", "// z\n")
            .With("Mods/zmod/assets/game/shaders/chunkopaque.vsh", "// z vertex\n").Start();

        Assert.StartsWith("// z vertex\n", ((ShaderProgram)game.Api.Render.GetEngineShader(EnumShaderProgram.Chunkopaque)).Code);
        Assert.Contains("  chunkopaque.vsh       zmod 1.0\n    off: SubSurface, Overexposure, World Fog, Specular\n", game.Log);
    }

    [Fact]
    public void EngineMethodAlsoPatchedByAnotherOwnerIsListed()
    {
        var other = new Harmony("othermod");
        using var game = new TestGame();
        try
        {
            // A second Harmony owner patches the same engine method, so it shows up among the
            // foreign patches.
            game.Start(() => other.Patch(AccessTools.Method(typeof(ShaderRegistry), nameof(ShaderRegistry.LoadShaderCode)),
                postfix: new HarmonyMethod(typeof(ConflictReportTests), nameof(CountRead))));

            Assert.Contains("FOREIGN PATCHES on engine methods IxviBex patches\n  ShaderRegistry.LoadShaderCode: Also patched by othermod.\n", game.Log);
            Assert.Contains("Also patched by othermod.", game.Dashboard(0).Texts());
        }
        finally
        {
            // Harmony patches are process-wide, so removing othermod's keeps it out of later
            // tests.
            other.UnpatchAll("othermod");
        }
    }

    [Fact]
    public void OwnedIncludeReplacedByAnotherModIsAnIncludeConflict()
    {
        // Mod a's copy sits under the ixvibex domain and includes noise.glsl, while b puts its own
        // noise.glsl under game/shaders.
        using var game = new TestGame()
            .Mod("a", "ixvibex/shaders/noise.glsl", "#include noise.glsl\n")
            .Mod("b", "game/shaders/noise.glsl", "// b's noise\n").Start();

        Assert.Contains("Shader includes: 1 checked, 0 from mod, 1 extern\n", game.Log);
        Assert.Contains("  noise.glsl            b 1.0\n    Shaders including it may fail to compile or look wrong.\n", game.Log);
    }

    [Fact]
    public void FailingScanReportsNoRows()
    {
        using var game = new TestGame().Mod("zmod", "game/shaders/chunkopaque.fsh", "// z\n");
        // Added last, this origin is the first one TryGet asks, and every scan reaches it, so the
        // scan throws.
        game.Start(() => game.Api.Assets.Origins.Add(new UnreadableOrigin()));

        Assert.Contains("CONFLICT\n  none\n", game.Log);
        Assert.Contains("  Warning: Conflict check failed, nothing checked: unreadable\n", game.Log);
    }

    private static void CountRead()
    {
        foreignReads++;
    }

    /// An origin whose files cannot be read.
    private sealed class UnreadableOrigin : IAssetOrigin
    {
        public string OriginPath => "unreadable";

        /// <summary>
        /// Both members throw, so nothing can be read from this origin.
        /// </summary>
        public List<IAsset> GetAssets(AssetCategory category, bool shouldLoad = true) => throw new IOException("unreadable");

        public bool TryLoadAsset(IAsset asset) => throw new IOException("unreadable");
    }
}
