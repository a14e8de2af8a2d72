/*
 * World fog reaching the engine's programs through the uniform hook, run through IxviBexSystem
 * on the API stand-in.
 */
using System.Linq;
using Vintagestory.API.Client;
using Xunit;

namespace IxviBex.Tests;

/// <summary>
/// Checks the fog uniforms that TestGame reads from engine shader programs after frames. It covers
/// their exact set and values with the fog on or off, their absence from a program lacking them
/// under a conflict, and their return after a shader reload.
/// </summary>
public class WorldFogTests
{
    [Fact]
    public void EnabledFogReachesTheTargetProgramsAndFollowsTheTimeOfDay()
    {
        // The settings file written before Start turns world fog on, and the game's own
        // defaultblending.fsh is placed in Assets.
        using var game = new TestGame()
            .With("ModConfig/ixvibex.json", "{\"WorldFog\":{\"Enabled\":true}}")
            .With("Assets/game/shaders/defaultblending.fsh", "// the game's\n").Start();
        game.Frames(3);

        var uniforms = game.Uniforms(EnumShaderProgram.DefaultBlending);
        // The program gets exactly these nine names, compared in sorted order; wf_FadeEnd is not
        // among them.
        Assert.Equal(["wf_ColOpp", "wf_ColSun", "wf_Density", "wf_FadeStart", "wf_FallOff", "wf_Intensity", "wf_Saturation", "wf_SunAz", "wf_SunScatterExp"],
            uniforms.Keys.Order());
        Assert.Equal([1f], uniforms["wf_Intensity"]);
        // noon keeps the array held at the starting hour, so the later inequality holds only if
        // frames store a new array rather than writing into this one.
        float[] noon = uniforms["wf_ColSun"];
        game.Api.World.Calendar.HourOfDay = 18.5;
        game.Frames(3);
        Assert.NotEqual(noon, uniforms["wf_ColSun"]);
    }

    [Fact]
    public void DisabledFogSetsTheIntensityToZero()
    {
        using var game = new TestGame().Start();
        game.Frames(1);

        Assert.Equal([0f], game.Uniforms(EnumShaderProgram.Instanced)["wf_Intensity"]);
    }

    [Fact]
    public void UnderAConflictAProgramWithoutTheFogUniformGetsNothing()
    {
        using var game = new TestGame()
            .Mod("zmod", "game/shaders/chunkopaque.fsh", "// z\n")
            .With("Assets/game/shaders/defaultblending.fsh", "// the game's\n").Start();
        game.Frames(1);

        // This is the same game defaultblending.fsh that received all nine uniforms in the first
        // test. With zmod's chunkopaque.fsh present, it gets none, while Instanced still gets the
        // fog.
        Assert.Empty(game.Uniforms(EnumShaderProgram.DefaultBlending));
        Assert.Contains("wf_Intensity", game.Uniforms(EnumShaderProgram.Instanced).Keys);
    }

    [Fact]
    public void ReloadedProgramsGetTheStaticUniformsAgain()
    {
        using var game = new TestGame().Start();
        game.Frames(1);
        // The reload comes after the first frame, so the next frame must send wf_Density again to
        // the reloaded program.
        game.Api.ReloadShaders();
        game.Frames(1);

        Assert.Contains("wf_Density", game.Uniforms(EnumShaderProgram.Instanced).Keys);
    }
}
