/*
 * A game on the API stand-in for one test: a temporary data folder with the game's assets, settings
 * and mods, IxviBex loaded from the test's build output as the example host loads it, and the
 * player's view of the open dialogs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxviBex;
using Vintagestory.API.Client;
using Vintagestory.Client.NoObf;
using Xunit;

// ConflictReport, the Harmony patches and the debug gate are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxviBex.Tests;

internal sealed class TestGame : IDisposable
{
    private IxviBexSystem system;

    public string Data { get; } = Directory.CreateTempSubdirectory("ixvibex-test").FullName;
    public ClientCoreApi Api { get; private set; }
    public string Log => File.ReadAllText(Path.Combine(Data, "IxviBexLogs", "conflicts.log"));

    /// Writes a file below the data folder.
    public TestGame With(string path, string text)
    {
        string file = Path.Combine(Data, path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, text);
        return this;
    }

    /// A mod in Mods/fileName, with its file name as id and name, shipping one asset.
    public TestGame Mod(string fileName, string asset, string text)
    {
        With($"Mods/{fileName}/modinfo.json", $"{{\"modid\":\"{fileName.ToLowerInvariant()}\",\"name\":\"{fileName}\",\"version\":\"1.0\"}}");
        return With($"Mods/{fileName}/assets/{asset}", text);
    }

    /// Starts the game anew as the example host does; beforeLevel runs just before the level finalizes.
    public TestGame Start(Action beforeLevel = null)
    {
        system?.Dispose();
        Api = new ClientCoreApi(Data);
        Api.ModLoader.LoadMods(Path.Combine(Data, "Mods"));
        Api.ModLoader.AddMod("IxviBex", AppContext.BaseDirectory);
        system = new IxviBexSystem();
        system.StartClientSide(Api);
        Api.ReloadShaders();
        beforeLevel?.Invoke();
        Api.Event.TriggerLevelFinalize();
        return this;
    }

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Api.Event.Frame(1 / 60f);
        }
    }

    public Dictionary<string, float[]> Uniforms(EnumShaderProgram program)
    {
        return ((ShaderProgram)Api.Render.GetEngineShader(program)).Uniforms;
    }

    /// Opens the dashboard with its hotkey, where it is not open, and clicks the tab at this index.
    public TestGame Dashboard(int tab)
    {
        Assert.True(Api.Gui.OpenedGuis.Count > 0 || Api.Input.PressKey(GlKeys.F8));
        Elements().OfType<GuiElementHorizontalTabs>().Single().Select(tab);
        return this;
    }

    /// The elements of the open dialogs, containers opened up.
    public List<GuiElement> Elements()
    {
        IEnumerable<GuiElement> Open(GuiElement e) => e is GuiElementContainer c ? c.Elements.SelectMany(Open) : [e];
        return [.. Api.Gui.OpenedGuis.SelectMany(d => d.SingleComposer.Elements).SelectMany(Open)];
    }

    public List<string> Texts()
    {
        return [.. Elements().OfType<GuiElementStaticText>().Select(t => t.Text)];
    }

    /// The first element of the type placed after the text label.
    public T After<T>(string label)
    {
        List<GuiElement> elements = Elements();
        return elements.Skip(elements.FindIndex(e => e is GuiElementStaticText t && t.Text == label)).OfType<T>().First();
    }

    public GuiElementTextButton Button(string text)
    {
        return Elements().OfType<GuiElementTextButton>().Single(b => b.Text == text);
    }

    public void Dispose()
    {
        system?.Dispose();
        Directory.Delete(Data, true);
    }
}
