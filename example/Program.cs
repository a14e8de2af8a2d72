/*
 * Example host: plays the game's part for IxviBex on the API stand-in. It loads the game's assets from
 * DATA/Assets, the mods in DATA/Mods/<file>/ and IxviBex from its build output under the file name
 * IxviBex, starts IxviBex's mod systems, builds the engine programs and finalizes the level. Then it
 * reads one command a line from standard input, as the player's frames, keys and clicks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using IxviBex;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Client.NoObf;

// The host takes exactly one argument, the data folder, and exits with code 2 otherwise.
if (args.Length != 1)
{
    Console.WriteLine("usage: dotnet run --project example -- DATA");
    return 2;
}
var api = new ClientCoreApi(args[0]);
// Mods from DATA/Mods are loaded before IxviBex is added, so IxviBex is registered alongside
// whatever they bring.
api.ModLoader.LoadMods(Path.Combine(args[0], "Mods"));
Assembly mod = typeof(IxviBexSystem).Assembly;
api.ModLoader.AddMod("IxviBex", Path.GetDirectoryName(mod.Location));
// Every ModSystem subclass in IxviBex's assembly is created through its parameterless constructor,
// not only IxviBexSystem.
List<ModSystem> systems = [.. mod.GetTypes().Where(t => t.IsSubclassOf(typeof(ModSystem))).Select(t => (ModSystem)Activator.CreateInstance(t))];
systems.ForEach(s => s.StartClientSide(api));
api.Ambient.BlendedFogColor = new Vec4f(0.55f, 0.62f, 0.72f, 1f);
// Shaders are built only after the systems started, so anything they hooked or patched is in place
// for the build.
api.ReloadShaders();
api.Event.TriggerLevelFinalize();

string line;
while ((line = Console.ReadLine()) != null)
{
    // The line splits into at most three words, so the third keeps the rest of the line. Repeated
    // spaces are dropped.
    string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    // A missing argument becomes "", which int.Parse rejects with a FormatException.
    string arg = words.Length > 1 ? words[1] : "";
    // Only the listed exception types are reported, and the loop then goes on. Any other exception
    // ends the host.
    try
    {
        switch (words.FirstOrDefault())
        {
            case "frames":
                // "frames 3" runs three frames of 1/60 s each. Each frame runs the queued
                // main-thread tasks first, then every renderer, including UniformHook.
                for (int i = 0; i < int.Parse(arg); i++)
                {
                    api.Event.Frame(1 / 60f);
                }
                break;
            case "key":
                // Parsing ignores case, so "key f8" presses GlKeys.F8, the dashboard hotkey.
                Console.WriteLine(api.Input.PressKey(Enum.Parse<GlKeys>(arg, true)) ? "handled" : "not handled");
                break;
            case "show":
                // Click, slide and switch take the numbers printed here, since all of them index
                // the same Elements list.
                foreach ((GuiElement element, int i) in Elements().Select((e, i) => (e, i)))
                {
                    Console.WriteLine($"{i}: {element}");
                }
                break;
            case "tab":
                // First throws InvalidOperationException when no open dialog has tabs.
                Elements().OfType<GuiElementHorizontalTabs>().First().Select(int.Parse(arg));
                break;
            // A wrong element type throws InvalidCastException. An index outside the list throws
            // ArgumentOutOfRangeException, which is an ArgumentException.
            case "click":
                ((GuiElementTextButton)Elements()[int.Parse(arg)]).Click();
                break;
            // "slide 2" without a value throws IndexOutOfRangeException on words[2].
            case "slide":
                ((GuiElementSlider)Elements()[int.Parse(arg)]).SlideTo(int.Parse(words[2]));
                break;
            case "switch":
                ((GuiElementSwitch)Elements()[int.Parse(arg)]).Toggle();
                break;
            case "uniforms":
                if (api.Render.GetEngineShader(Enum.Parse<EnumShaderProgram>(arg, true)) is not ShaderProgram program)
                {
                    Console.WriteLine("the engine has no such program");
                    break;
                }
                // Uniforms are listed in ordinal name order, each value with at most four decimals
                // in the invariant culture, so 1/3 prints as 0.3333.
                foreach ((string name, float[] value) in program.Uniforms.OrderBy(u => u.Key, StringComparer.Ordinal))
                {
                    Console.WriteLine(name + " = " + string.Join(", ", value.Select(v => v.ToString("0.####", CultureInfo.InvariantCulture))));
                }
                break;
            case "clipboard":
                Console.WriteLine(api.Input.ClipboardText);
                break;
            case "warn":
                // The text is taken after the first "warn" and only trimmed, so inner spacing
                // survives: "warn  a  b" logs "a  b".
                api.Logger.Warning(line[(line.IndexOf("warn", StringComparison.Ordinal) + 4)..].Trim());
                break;
            case "time":
                // The calendar derives the sun from this hour; "18" puts it at the horizon.
                api.World.Calendar.HourOfDay = double.Parse(arg, CultureInfo.InvariantCulture);
                break;
            case "reload":
                api.ReloadShaders();
                break;
            case "quit":
                systems.ForEach(s => s.Dispose());
                return 0;
            default:
                Console.WriteLine("commands: frames N, key CODE, show, tab N, click N, slide N VALUE, switch N, uniforms PROGRAM, clipboard, warn TEXT, time HOURS, reload, quit");
                break;
        }
    }
    catch (Exception e) when (e is FormatException or ArgumentException or InvalidCastException or InvalidOperationException or IndexOutOfRangeException)
    {
        Console.WriteLine("cannot do that: " + e.Message);
    }
}
// End of input disposes the systems just as "quit" does.
systems.ForEach(s => s.Dispose());
return 0;

// The elements of the open dialogs, containers opened up, in the order show numbers them.
List<GuiElement> Elements()
{
    // Containers are replaced by their elements, depth first, so a container never gets a number
    // itself.
    IEnumerable<GuiElement> Open(GuiElement e) => e is GuiElementContainer c ? c.Elements.SelectMany(Open) : [e];
    return [.. api.Gui.OpenedGuis.SelectMany(d => d.SingleComposer.Elements).SelectMany(Open)];
}
