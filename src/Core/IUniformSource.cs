/*
 * A feature that works by feeding uniforms to engine shader programs. UniformHook calls PrepareFrame
 * once a frame, then, for each program of Targets, WriteStatic when the static uniforms are due and
 * WritePerFrame every frame.
 */
using Vintagestory.API.Client;

namespace IxviBex.Core;

public interface IUniformSource
{
    /// The engine programs the uniforms go to.
    EnumShaderProgram[] Targets { get; }

    void PrepareFrame(float dt, Provider frame, float envelope);

    void WritePerFrame(IShaderProgram prog, EnumShaderProgram which, Provider frame, float envelope);

    void WriteStatic(IShaderProgram prog, EnumShaderProgram which, Provider frame);
}

/// What one frame hands every uniform source.
public sealed record Provider(float DeltaTime);
