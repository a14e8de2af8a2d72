/*
 * Tells which of IxviBex's engine-dependent features the running game supports, by looking for the
 * engine member each feature's patch needs, so a game without it loses that feature and not the mod.
 */
namespace IxviBex.Core;

/// The features that rest on an engine member IxviBex patches.
internal enum ModFeature
{
    /// IxviBex's own chunkopaque.vsh and chunktopsoil.vsh, through TerrainVertexShaderPatch.
    TerrainVertexShaders,
}

internal static class EngineCompat
{
    /// Whether the running engine has the member the feature's patch needs.
    internal static bool IsAvailable(ModFeature feature)
    {
        return feature == ModFeature.TerrainVertexShaders && TerrainVertexShaderPatch.TargetMethod() != null;
    }
}
