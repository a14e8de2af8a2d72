/*
 * The dashboard: the Status tab, the two settings pages and the settings file, run
 * through IxviBexSystem on the API stand-in as a player would use them.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Xunit;

namespace IxviBex.Tests;

/// <summary>
/// Drives the dashboard as a player would: TestGame opens it with F8 and picks a tab by index (0
/// Status, 1 world fog, 2 water, going by the texts each test expects). Controls are found by the
/// text label placed before them. The tests check the shown texts, the engine uniforms, the
/// clipboard and ModConfig/ixvibex.json.
/// </summary>
public class DashboardTests
{
    [Fact]
    public void StatusTabListsTheProblemsAndCopiesTheLog()
    {
        // zmod's chunkopaque.fsh is reported as a CONFLICT and Amod's final.fsh as a copy IxviBex
        // overrides, giving the two problems counted below.
        using var game = new TestGame()
            .Mod("zmod", "game/shaders/chunkopaque.fsh", "// z\n")
            .Mod("Amod", "game/shaders/final.fsh", "// a\n").Start();
        game.Dashboard(0);

        Assert.Contains("2 problems found", game.Texts());
        Assert.Contains("Amod 1.0 ships its own copy. IxviBex's is in use, so Amod 1.0 may be missing a change of its own.", game.Texts());
        game.Button("Copy to Clipboard").Click();
        Assert.Contains("CONFLICT\n  chunkopaque.fsh       zmod 1.0\n", game.Api.Input.ClipboardText);
        // Button uses Single, so this throws unless exactly one button now reads Copied!, which
        // checks that the label changed after the copy.
        game.Button("Copied!");
        // The dashboard is already open, so Dashboard skips F8 and only reselects tab 0, which
        // must bring the original label back.
        game.Dashboard(0).Button("Copy to Clipboard");
        // A second F8 closes the dashboard, so no elements remain.
        Assert.True(game.Api.Input.PressKey(GlKeys.F8));
        Assert.Empty(game.Elements());
    }

    [Fact]
    public void StatusWordingFollowsTheProblemCount()
    {
        using (var game = new TestGame().Start())
        {
            Assert.Contains("All good", game.Dashboard(0).Texts());
        }
        using (var game = new TestGame().Mod("Amod", "game/shaders/final.fsh", "// a\n").Start())
        {
            // With one problem the count is singular, and the request to post the error appears as
            // well.
            Assert.Contains("1 problem found", game.Dashboard(0).Texts());
            Assert.Contains(game.Texts(), t => t.StartsWith("Please post the following error on"));
        }
    }

    [Fact]
    public void WorldFogPageAppliesItsControlsLiveAndSaves()
    {
        using var game = new TestGame().Start().Dashboard(1);
        game.Frames(1);
        game.After<GuiElementSwitch>("Enabled").Toggle();
        // Slider values arrive as fractions: 80 reaches wf_Density as 0.8 after one frame, without
        // any Save.
        game.After<GuiElementSlider>("Density").SlideTo(80);
        game.Frames(1);
        Assert.Equal([1f], game.Uniforms(EnumShaderProgram.Instanced)["wf_Intensity"]);
        Assert.Equal([0.8f], game.Uniforms(EnumShaderProgram.Instanced)["wf_Density"]);

        game.After<GuiElementSlider>("Fade Start").SlideTo(500);
        // A Fade End below Fade Start is not kept as given: with start 500 and end 10, the saved
        // FadeEnd is 501, one above the start.
        game.After<GuiElementSlider>("Fade End").SlideTo(10);
        game.Button("Save").Click();
        JObject saved = JObject.Parse(File.ReadAllText(Path.Combine(game.Data, "ModConfig", "ixvibex.json")));
        // Save also writes the VolumetricFog section, whose Enabled is false here even though this
        // page's Enabled switch turned the world fog on.
        Assert.False((bool)saved["VolumetricFog"]["Enabled"]);
        Assert.Equal(501f, (float)saved["WorldFog"]["FadeEnd"]);

        game.Button("Reset").Click();
        // Reset brings Density back to its default of 43, even after a Save.
        Assert.Equal(43, game.After<GuiElementSlider>("Density").GetValue());
    }

    [Fact]
    public void WaterPageOffersDebugViewOnlyUnderTheDebugGateAndResetsTheCubemapToo()
    {
        // Debug is a static, process-wide gate, so its value is kept and restored in the finally
        // block for the other tests.
        bool debug = IxviBexSystem.Debug;
        using var game = new TestGame().Start();
        try
        {
            // The gate is set before the page opens, because the page shows Debug View only when
            // the gate is on as the page is built.
            IxviBexSystem.Debug = true;
            game.Dashboard(2);
            Assert.Contains("Debug View", game.Texts());
            game.After<GuiElementSlider>("Cubemap Res").SlideTo(512);
            game.After<GuiElementSwitch>("Temporal AA").Toggle();
            game.Button("Reset").Click();
            // Reset undoes both changes: the cubemap resolution returns to 128 and Temporal AA
            // returns to on.
            Assert.Equal(128, game.After<GuiElementSlider>("Cubemap Res").GetValue());
            Assert.True(game.After<GuiElementSwitch>("Temporal AA").On);

            IxviBexSystem.Debug = false;
            // Reset rebuilds the page under the now closed gate, so Debug View disappears without
            // reopening the dashboard.
            game.Button("Reset").Click();
            Assert.DoesNotContain("Debug View", game.Texts());
        }
        finally
        {
            IxviBexSystem.Debug = debug;
        }
    }

    [Fact]
    public void SavedSettingsAreThereAgainAfterANewStart()
    {
        using var game = new TestGame().Start();
        // The first start already writes the settings file, before any Save.
        Assert.True(File.Exists(Path.Combine(game.Data, "ModConfig", "ixvibex.json")));
        game.Dashboard(1).After<GuiElementSlider>("Density").SlideTo(80);
        game.Button("Save").Click();

        // Start on the same TestGame disposes the old system and builds a new API over the same
        // data folder, so the value must come back from the saved file.
        game.Start().Dashboard(1);
        Assert.Equal(80, game.After<GuiElementSlider>("Density").GetValue());
    }
}
