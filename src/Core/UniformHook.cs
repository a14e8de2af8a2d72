/*
 * Feeds every feature that is an IUniformSource to the engine's shader programs, once a frame. The
 * envelope is 1 while the settings enable the feature and 0 otherwise. Static uniforms are written
 * on the first frame, after a settings change and after the engine reloaded its shaders, per-frame
 * uniforms every frame. A program the engine doesn't have, or one that lost the feature's uniform
 * to another mod's shader (ConflictReport.Supports), is skipped.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;

namespace IxviBex.Core;

/// The renderer that hands each uniform source the programs it targets.
internal sealed class UniformHook : IRenderer
{
    private readonly ICoreClientAPI _capi;
    private readonly IReadOnlyList<IModFeature> _features;
    private readonly Func<ConfigLoader> _getConfig;

    /// Set until the static uniforms are written, so true for the first frame.
    private bool _staticDue = true;

    public UniformHook(ICoreClientAPI capi, IReadOnlyList<IModFeature> features, Func<ConfigLoader> getConfig)
    {
        _capi = capi;
        _features = features;
        _getConfig = getConfig;
    }

    /// Makes the next frame write the static uniforms again.
    public void Invalidate()
    {
        _staticDue = true;
    }

    public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
    {
        ConfigLoader config = _getConfig();
        var frame = new Provider(deltaTime);
        bool writeStatic = _staticDue;
        _staticDue = false;
        foreach (IModFeature feature in _features)
        {
            if (feature is not IUniformSource source)
            {
                continue;
            }
            float envelope = feature.IsEnabled(config) ? 1f : 0f;
            source.PrepareFrame(deltaTime, frame, envelope);
            foreach (EnumShaderProgram which in source.Targets)
            {
                IShaderProgram prog = _capi.Render.GetEngineShader(which);
                if (prog == null || !ConflictReport.Supports(feature.Id, prog))
                {
                    continue;
                }
                prog.Use();
                if (writeStatic)
                {
                    source.WriteStatic(prog, which, frame);
                }
                source.WritePerFrame(prog, which, frame, envelope);
                prog.Stop();
            }
        }
    }
}
