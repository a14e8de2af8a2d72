/*
 * Stand-in for the game's API (Vintagestory.API.Client): the client API and its parts that IxviBex
 * calls. Events run main-thread tasks and renderers when the host plays a frame; input fires the
 * handler of a hotkey whose key the host presses; the calendar derives the sun from the hour of day.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Client.NoObf;

namespace Vintagestory.API.Client;

public interface ICoreClientAPI
{
    Logger Logger { get; }
    ClientEventAPI Event { get; }
    AssetManager Assets { get; }
    IModLoader ModLoader { get; }
    RenderAPI Render { get; }
    InputAPI Input { get; }
    GuiAPI Gui { get; }
    ClientWorld World { get; }
    AmbientManager Ambient { get; }

    /// The folder below the game's data folder, created when missing.
    string GetOrCreateDataPath(string foldername);

    /// The settings stored in the ModConfig folder under filename, default when there is no such file.
    T LoadModConfig<T>(string filename);

    void StoreModConfig<T>(T jsonSerializeableData, string filename);
}

/// The engine's shader programs that mods may feed uniforms to; the lower-case name is the file name.
public enum EnumShaderProgram
{
    Chunkliquid, Chunkopaque, Chunktopsoil, Chunktransparent, Final, Instanced, Standard,
    DefaultBlending, Sky, Water, Skinnedmeshanimated,
}

public interface IShaderProgram
{
    bool HasUniform(string uniformName);
    void Use();
    void Stop();
    void Uniform(string uniformName, float value);
    void Uniform(string uniformName, Vec3f value);
}

public enum EnumRenderStage { Before }

/// Called by the game once every frame in the stage it was registered for.
public interface IRenderer
{
    void OnRenderFrame(float deltaTime, EnumRenderStage stage);
}

public class ClientEventAPI
{
    private readonly Queue<Action> mainThreadTasks = new();
    private readonly List<(IRenderer Renderer, EnumRenderStage Stage)> renderers = [];

    /// Raised once the world is loaded and about to be shown.
    public event Action LevelFinalize;

    /// Raised after the engine rebuilt its shader programs.
    public event Action ReloadShader;

    /// Runs the action on the main thread at the start of the next frame; safe from any thread.
    public void EnqueueMainThreadTask(Action action, string code)
    {
        lock (mainThreadTasks)
        {
            mainThreadTasks.Enqueue(action);
        }
    }

    public void RegisterRenderer(IRenderer renderer, EnumRenderStage renderStage, string profilingName = null)
    {
        renderers.Add((renderer, renderStage));
    }

    public void TriggerLevelFinalize()
    {
        LevelFinalize?.Invoke();
    }

    public void TriggerReloadShader()
    {
        ReloadShader?.Invoke();
    }

    /// One frame: the queued main-thread tasks, then every renderer.
    public void Frame(float deltaTime)
    {
        Action[] tasks;
        lock (mainThreadTasks)
        {
            tasks = [.. mainThreadTasks];
            mainThreadTasks.Clear();
        }
        foreach (Action task in tasks)
        {
            task();
        }
        foreach ((IRenderer renderer, EnumRenderStage stage) in renderers)
        {
            renderer.OnRenderFrame(deltaTime, stage);
        }
    }
}

public class RenderAPI
{
    private readonly AssetManager assets;
    private readonly Dictionary<EnumShaderProgram, ShaderProgram> programs = [];

    public RenderAPI(AssetManager assets)
    {
        this.assets = assets;
    }

    /// The engine's program, null when it has none (no shader file for it).
    public IShaderProgram GetEngineShader(EnumShaderProgram program)
    {
        return programs.GetValueOrDefault(program);
    }

    /// Builds every engine program anew from the winning shader files.
    public void BuildEngineShaders()
    {
        foreach (EnumShaderProgram program in Enum.GetValues<EnumShaderProgram>())
        {
            programs[program] = ShaderRegistry.Build(assets, program);
        }
    }
}

public enum GlKeys { F1 = 10, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12 }

public enum HotkeyType { GUIOrOtherControls }

public class KeyCombination
{
    public int KeyCode;
}

public class InputAPI
{
    private readonly Dictionary<string, (GlKeys Key, ActionConsumable<KeyCombination> Handler)> hotkeys = [];

    public string ClipboardText { get; set; }

    public void RegisterHotKey(string hotkeyCode, string name, GlKeys key, HotkeyType type)
    {
        hotkeys[hotkeyCode] = (key, null);
    }

    public void SetHotKeyHandler(string hotkeyCode, ActionConsumable<KeyCombination> handler)
    {
        hotkeys[hotkeyCode] = (hotkeys[hotkeyCode].Key, handler);
    }

    /// Runs the handlers of the hotkeys on this key; false when none handled it.
    public bool PressKey(GlKeys key)
    {
        bool handled = false;
        foreach ((GlKeys hotkey, ActionConsumable<KeyCombination> handler) in hotkeys.Values)
        {
            if (hotkey == key && handler != null)
            {
                handled |= handler(new KeyCombination { KeyCode = (int)key });
            }
        }
        return handled;
    }
}

public interface IClientGameCalendar
{
    Vec3f SunPositionNormalized { get; }
    Vec3f SunColor { get; }
    /// 1 while the sun is at the horizon, 0 once it is well above or below it.
    float SunsetMod { get; }
    float DayLightStrength { get; }
}

/// The sun follows the hour of day: it rises at 6, stands highest at 12 and sets at 18.
public class GameCalendar : IClientGameCalendar
{
    public double HourOfDay { get; set; } = 12;

    private double SunAngle => (HourOfDay - 6) / 24 * 2 * Math.PI;

    private float SunHeight => (float)Math.Sin(SunAngle);

    public Vec3f SunPositionNormalized
    {
        get
        {
            float x = (float)Math.Cos(SunAngle), y = SunHeight, z = 0.3f;
            float len = (float)Math.Sqrt(x * x + y * y + z * z);
            return new Vec3f(x / len, y / len, z / len);
        }
    }

    public Vec3f SunColor
    {
        get
        {
            float up = GameMath.Clamp(SunHeight, 0f, 1f);
            return new Vec3f(1f, 0.55f + 0.4f * up, 0.25f + 0.65f * up);
        }
    }

    public float SunsetMod => GameMath.Clamp(1f - Math.Abs(SunHeight) * 4f, 0f, 1f);

    public float DayLightStrength => GameMath.Clamp(0.5f + SunHeight * 2f, 0f, 1f);
}

public class ClientWorld
{
    public GameCalendar Calendar { get; } = new();
}

public class AmbientManager
{
    /// The fog colour the game's weather and biomes blend to, set by the host.
    public Vec4f BlendedFogColor { get; set; }
}
