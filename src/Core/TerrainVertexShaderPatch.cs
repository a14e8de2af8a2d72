/*
 * Keeps IxviBex's terrain vertex shaders in use while its terrain fragment shaders are. A Harmony
 * postfix on the engine method that reads a shader file's code when the engine programs are built:
 * for chunkopaque.vsh and chunktopsoil.vsh, when IxviBex's copy of the matching .fsh is the one in
 * use, the code becomes IxviBex's own .vsh even where another mod's copy won. With Distant Vistas
 * loaded, that code gets its edge fade switched off and NoEdgeFade tells the report so.
 */
using System;
using System.Reflection;
using HarmonyLib;
using Vintagestory.API.Client;

namespace IxviBex.Core;

[HarmonyPatch]
internal static class TerrainVertexShaderPatch
{
    /// The mod whose copies of the terrain vertex shaders IxviBex's replace.
    private const string DistantVistasId = "distantvistas";

    /// Switches the edge fade in IxviBex's terrain vertex shaders off.
    private const string NoEdgeFadeDefine = "#define IXVIBEX_NO_EDGE_FADE 1\n";

    /// True when IxviBex's terrain vertex shader last went to the engine with its edge fade off.
    internal static bool NoEdgeFade { get; private set; }

    /// The engine's shader code reader, null in a game that has none by that name.
    internal static MethodBase TargetMethod()
    {
        return AccessTools.Method("Vintagestory.Client.NoObf.ShaderRegistry:LoadShaderCode");
    }

    /// Harmony applies the patch only where the engine has the method.
    private static bool Prepare()
    {
        return EngineCompat.IsAvailable(ModFeature.TerrainVertexShaders);
    }

    private static void Postfix(string fileName, ref string __result)
    {
        ICoreClientAPI api = ConflictReport.Api;
        if (api == null || fileName is not ("chunkopaque.vsh" or "chunktopsoil.vsh")
            || !ConflictReport.IsOurs(api, fileName.Replace(".vsh", ".fsh")) || ConflictReport.OwnSource(api, fileName) is not string own)
        {
            return;
        }
        NoEdgeFade = api.ModLoader.GetMod(DistantVistasId) != null;
        // The define goes below a #version line, which GLSL wants first.
        int at = own.StartsWith("#version", StringComparison.Ordinal) ? own.IndexOf('\n') + 1 : 0;
        __result = NoEdgeFade ? own.Insert(at, NoEdgeFadeDefine) : own;
    }
}
