/*
 * Stand-in for the game's API (Vintagestory.Client.NoObf): the client API object, the engine's shader
 * programs and the method that reads a shader file's code when they are built. A program is built
 * from the winning game:shaders/<name>.vsh and .fsh, with #include lines filled in from
 * game:shaderincludes; it knows the uniforms they declare and records the last value set for each.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Common;

namespace Vintagestory.Client.NoObf;

/// The client API over a data folder: the game's assets in Assets/, settings in ModConfig/.
public class ClientCoreApi : ICoreClientAPI
{
    private readonly string dataPath;

    public ClientCoreApi(string dataPath)
    {
        this.dataPath = dataPath;
        Assets.Origins.Add(new GameOrigin(Path.Combine(dataPath, "Assets")));
        ModLoader = new ModLoader(Assets);
        Render = new RenderAPI(Assets);
    }

    public Logger Logger { get; } = new();
    public ClientEventAPI Event { get; } = new();
    public AssetManager Assets { get; } = new();
    public ModLoader ModLoader { get; }
    IModLoader ICoreClientAPI.ModLoader => ModLoader;
    public RenderAPI Render { get; }
    public InputAPI Input { get; } = new();
    public GuiAPI Gui { get; } = new();
    public ClientWorld World { get; } = new();
    public AmbientManager Ambient { get; } = new();

    public string GetOrCreateDataPath(string foldername)
    {
        string path = Path.Combine(dataPath, foldername);
        Directory.CreateDirectory(path);
        return path;
    }

    public T LoadModConfig<T>(string filename)
    {
        string file = Path.Combine(dataPath, "ModConfig", filename);
        return File.Exists(file) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(file)) : default;
    }

    public void StoreModConfig<T>(T jsonSerializeableData, string filename)
    {
        string file = Path.Combine(GetOrCreateDataPath("ModConfig"), filename);
        File.WriteAllText(file, JsonConvert.SerializeObject(jsonSerializeableData, Formatting.Indented));
    }

    /// Builds the engine's shader programs anew, then raises ReloadShader.
    public void ReloadShaders()
    {
        Render.BuildEngineShaders();
        Event.TriggerReloadShader();
    }
}

public static class ShaderRegistry
{
    private static readonly Regex IncludeLine = new(@"^#include\s+(\S+)", RegexOptions.Multiline);
    private static readonly Regex UniformLine = new(@"^\s*uniform\s+\w+\s+(\w+)", RegexOptions.Multiline);

    /// The program named after the enum, null when neither of its shader files exists.
    public static ShaderProgram Build(AssetManager assets, EnumShaderProgram program)
    {
        string name = program.ToString().ToLowerInvariant();
        string vertex = LoadShaderCode(assets, name + ".vsh");
        string fragment = LoadShaderCode(assets, name + ".fsh");
        if (vertex == null && fragment == null)
        {
            return null;
        }
        string code = IncludeLine.Replace(vertex + "\n" + fragment,
            m => assets.TryGet(new AssetLocation("game", "shaderincludes/" + m.Groups[1].Value))?.ToText() ?? "");
        return new ShaderProgram(code, UniformLine.Matches(code).Select(m => m.Groups[1].Value));
    }

    /// The code of the winning copy of game:shaders/fileName, null when no origin has it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string LoadShaderCode(AssetManager assets, string fileName)
    {
        return assets.TryGet(new AssetLocation("game", "shaders/" + fileName))?.ToText();
    }
}

public class ShaderProgram : IShaderProgram
{
    private static ShaderProgram inUse;
    private readonly HashSet<string> declared;

    public ShaderProgram(string code, IEnumerable<string> uniforms)
    {
        Code = code;
        declared = [.. uniforms];
    }

    /// The vertex and fragment code the program was built from, includes filled in.
    public string Code { get; }

    /// The last value set for each uniform.
    public Dictionary<string, float[]> Uniforms { get; } = [];

    public bool HasUniform(string uniformName) => declared.Contains(uniformName);

    public void Use() => inUse = this;

    public void Stop() => inUse = null;

    public void Uniform(string uniformName, float value) => Set(uniformName, [value]);

    public void Uniform(string uniformName, Vec3f value) => Set(uniformName, [value.X, value.Y, value.Z]);

    private void Set(string uniformName, float[] value)
    {
        if (inUse != this)
        {
            throw new InvalidOperationException("Uniform " + uniformName + " set on a program that is not in use");
        }
        Uniforms[uniformName] = value;
    }
}
