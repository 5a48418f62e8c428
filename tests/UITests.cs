/*
 * Drives the player through its text commands, one frame per line: set a control, click a handler,
 * press a key, move or press the mouse, scroll. It checks what each step changes: reruns with new
 * width, courses per cm and fuzz, the screenshot and background colour, Escape hiding the UI,
 * camera zoom, pan, faces and 3D views, optimize and fabric repeats, yarn visibility and pile
 * height. Private fields are read by reflection where a result is not public. Every test starts
 * from Scene.Start, so repeat counts, pile height and the one-loop flag begin at their defaults.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DoubleRaschel;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UITests
{
    /// <summary>
    /// Runs the lines in order; every test puts each set before the click that reads it.
    /// </summary>
    static void Frames(Player player, params string[] lines)
    {
        foreach (string line in lines)
            player.Frame(line);
    }

    /// <summary>
    /// Highest vertex z over every part mesh of the set; an empty set makes Max throw.
    /// </summary>
    static float MaxZ(OctopusSet set)
    {
        return Scene.Parts(set).SelectMany(Player.Meshes).SelectMany(mesh => mesh.vertices).Max(v => v.z);
    }

    [Fact]
    public void SimulationButtonReRunsWithThePanelsFields()
    {
        Player player = Scene.Start("Tricot");
        float distX = player.simulation.context.realDistX, distY = player.simulation.context.realDistY;

        // Nothing changes until the click; then realDistX is twice and realDistY half what the
        // file gave.
        Frames(player, "set width 108", "set cpc 40", "set fuzz 2", "click Button_Simulation");

        Assert.Equal(distX * 2f, player.simulation.context.realDistX, 2);
        Assert.Equal(distY / 2f, player.simulation.context.realDistY, 2);
        Assert.Equal(2, player.simulation.context.nFuzz);
        // The highest row lies 3 course spacings up, as the four rows run from 0 to 3.
        Assert.Equal(3 * player.simulation.context.realDistY, player.simulation.frontOctopusSet.octopusList.Max(o => o.posY), 2);
        // debugMessage is private, so its text is read through reflection.
        Assert.Equal("Tricot loading complete!", ((Text)typeof(UIManager).GetField("debugMessage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(player.uiManager)).text);
    }

    [Fact]
    public void DoubleRaschelCpcBoxSetsTheCourseSpacingOfTheReRun()
    {
        Player player = Scene.Start("DoubleRaschel");
        float distY = player.simulation.context.realDistY;

        Frames(player, "set cpc 40", "click Button_Simulation");

        // The cpc box is written into the project's fTexCPC before the rerun.
        Assert.Equal(40f, player.simulation.project.simulationInfo.fTexCPC);
        Assert.Equal(distY / 2f, player.simulation.context.realDistY, 2);
        // The back set's top row again lies 3 spacings up, at the new spacing.
        Assert.Equal(3 * player.simulation.context.realDistY, player.simulation.backOctopusSet.octopusList.Max(o => o.posY), 2);
    }

    [Fact]
    public void ScreenshotButtonSavesAPngUnderTheProjectsFolderInTheBackgroundColour()
    {
        Player player = Scene.Start("Tricot");
        string folder = Application.dataPath + "/ScreenShot/Tricot";
        // The folder is cleared, so Single below finds only the file this run saves.
        if (Directory.Exists(folder)) Directory.Delete(folder, true);

        // The three channels are applied by SetColor before the screenshot is taken.
        Frames(player, "set r 0.2", "set g 0.4", "set b 0.6", "click SetColor", "click Button_Screenshot");

        Color background = player.camera.backgroundColor;
        Assert.Equal((0.2f, 0.4f, 0.6f), (background.r, background.g, background.b));
        string file = Assert.Single(Directory.GetFiles(folder, "SavedScreen_*.Png"));
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(file).Take(4));
        // screenCap is private; the capture must be 1280 by 720 with its centre pixel in the
        // background colour.
        Texture2D capture = (Texture2D)typeof(UIManager).GetField("screenCap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(player.uiManager);
        Assert.Equal((1280, 720), (capture.width, capture.height));
        Assert.Equal(background, capture.GetPixel(640, 360));
        // The canvas is shown again once the screenshot is done.
        Assert.True(player.canvas.activeSelf);
    }

    [Fact]
    public void EscapeHidesAndShowsTheUI()
    {
        Player player = Scene.Start("Tricot");

        // Each Escape press toggles the canvas.
        player.Frame("key Escape");
        Assert.False(player.canvas.activeSelf);
        player.Frame("key Escape");
        Assert.True(player.canvas.activeSelf);
    }

    [Fact]
    public void OpenUrlReportsTheSiteAndExitEndsThePlayer()
    {
        Scene.Reset();
        // Console input and output are swapped for the run and restored in finally, so later tests
        // print to the real console even if Main throws.
        TextReader input = Console.In;
        TextWriter output = Console.Out;
        StringWriter printed = new StringWriter();
        try
        {
            Console.SetIn(new StringReader("click Open_URL\nclick ExitSimulation\n\n\n"));
            Console.SetOut(printed);
            // Main is private and static, so it is invoked by reflection with the file name as its
            // one argument; the input feeds it two clicks and blank lines.
            typeof(Player).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new[] { "Tricot" } });
        }
        finally
        {
            Console.SetIn(input);
            Console.SetOut(output);
        }

        string[] lines = printed.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);
        Assert.Contains("OpenURL http://www.product-site.example/", lines[0]);
        // Exactly two printed lines start with "message".
        Assert.Equal(2, lines.Count(line => line.StartsWith("message")));
    }

    [Fact]
    public void TricotWheelZoomsAndMiddleDragPans()
    {
        Player player = Scene.Start("Tricot");
        // Tricot starts at an orthographic size of 101.
        Assert.Equal(101f, player.camera.orthographicSize, 3);
        float x = player.camera.transform.position.x;

        Frames(player, "set width -", "scroll 1");
        // 200 - 0.55 * 198 = 200 - 108.9 = 91.1.
        Assert.Equal(200f - 0.55f * 198f, player.camera.orthographicSize, 3);
        // Only moves made while button 2 is held pan the camera; the move after release must leave
        // it where it is.
        Frames(player, "move 0 0", "mouse 2 down", "move 10 0", "move 10 30", "mouse 2 up", "move 50 50");

        Assert.Equal(x - 1f, player.camera.transform.position.x, 3);
        // x ends one unit left of where it started, and y at 1.48 - 1 = 0.48.
        Assert.Equal(1.48f - 1f, player.camera.transform.position.y, 2);
    }

    [Fact]
    public void TricotFacesTurnTheCameraToTheBackAndFront()
    {
        Player player = Scene.Start("Tricot");

        // The back face puts the camera at z 200, turned 180 degrees, looking along -z.
        player.Frame("click Set_FaceBack");
        Assert.Equal(200f, player.camera.transform.position.z);
        Assert.Equal(180f, player.camera.transform.rotation.eulerAngles.y, 3);
        Assert.Equal(-1f, player.camera.transform.forward.z, 3);

        // A rerun keeps the back face position.
        player.Frame("click Button_Simulation");
        Assert.Equal(200f, player.camera.transform.position.z);

        // The front face returns the camera to z -10 with no turn.
        player.Frame("click Set_FaceFront");
        Assert.Equal(-10f, player.camera.transform.position.z);
        Assert.Equal(0f, player.camera.transform.rotation.eulerAngles.y, 3);
    }

    [Fact]
    public void OptimizeMovesLoopPositionsOnTheNextRunOnly()
    {
        Player player = Scene.Start("Tricot");
        float[] grid = Scene.PositionsX(player.simulation.frontOctopusSet);

        // Turning optimize on leaves the current positions alone; they move only on the next
        // Button_Simulation.
        Frames(player, "set toggle_Optimize true", "click Check_Optimize");
        Assert.Equal(grid, Scene.PositionsX(player.simulation.frontOctopusSet));
        player.Frame("click Button_Simulation");
        float[] optimized = Scene.PositionsX(player.simulation.frontOctopusSet);
        Assert.NotEqual(grid, optimized);
        Assert.All(optimized, x => Assert.True(float.IsFinite(x)));

        // Turning it off and rerunning restores the plain grid positions exactly.
        Frames(player, "set toggle_Optimize false", "click Check_Optimize", "click Button_Simulation");
        Assert.Equal(grid, Scene.PositionsX(player.simulation.frontOctopusSet));
    }

    [Fact]
    public void FabricRepeatsMultiplyTheOctopusGridAndOneWhenOff()
    {
        Player player = Scene.Start("Tricot");
        OctopusSet front = player.simulation.frontOctopusSet;
        Assert.Equal((4, 4), (front.nWidth, front.nHeight));

        // Check_Fabric rebuilds at once: 4 * 2 by 4 * 7 gives 8 by 14, that is 112 octopuses.
        Frames(player, "set toggle_Fabric true", "set repeat_X 2", "set repeat_Y 7", "click Check_Fabric");
        Assert.Equal((8, 14), (front.nWidth, front.nHeight));
        Assert.Equal(8 * 14, front.octopusList.Count);

        // With the toggle off the repeats go back to 1, so 4 by 4 and 16 octopuses.
        Frames(player, "set toggle_Fabric false", "click Check_Fabric");
        Assert.Equal((4, 4), (front.nWidth, front.nHeight));
        Assert.Equal(16, front.octopusList.Count);
    }

    [Fact]
    public void DoubleRaschelModesSetTheCameraAndReSimulateWhereTheCodeSays()
    {
        Player player = Scene.Start("DoubleRaschel");
        Assert.True(player.camera.orthographic);
        Octopus first = player.simulation.frontOctopusSet.octopusList[0];

        // Set_3D reads the toggle, so with it off the camera stays orthographic.
        Frames(player, "set toggle_ShowMode[1] false", "click Set_3D");
        Assert.True(player.camera.orthographic);
        Frames(player, "set toggle_ShowMode[1] true", "click Set_3D");
        // 3D switches to perspective, field of view 35, camera at z -100, and keeps the same first
        // octopus, so the sets are not rebuilt.
        Assert.False(player.camera.orthographic);
        Assert.Equal((35f, -100f), (player.camera.fieldOfView, player.camera.transform.position.z));
        Assert.Same(first, player.simulation.frontOctopusSet.octopusList[0]);

        // One-loop sets IS_ONE_LOOP and rebuilds the set, shown by a new first octopus, while
        // staying in perspective.
        Frames(player, "set toggle_ShowMode[2] true", "click Set_OneLoop");
        Assert.True(Common.IS_ONE_LOOP);
        Assert.False(player.camera.orthographic);
        Octopus oneLoop = player.simulation.frontOctopusSet.octopusList[0];
        Assert.NotSame(first, oneLoop);

        // 2D returns to orthographic, clears the one-loop flag, rebuilds again, resets both repeat
        // counts to 1 and puts the camera back at z -10.
        Frames(player, "set toggle_ShowMode[0] true", "click Set_2D");
        Assert.True(player.camera.orthographic);
        Assert.False(Common.IS_ONE_LOOP);
        Assert.NotSame(oneLoop, player.simulation.frontOctopusSet.octopusList[0]);
        Assert.Equal((1, 1), (Common.COUNT_REPEAT_X, Common.COUNT_REPEAT_Y));
        Assert.Equal(-10f, player.camera.transform.position.z);
    }

    [Fact]
    public void DoubleRaschelIn3DMovesTheCameraAndTurnsTheModel()
    {
        Player player = Scene.Start("DoubleRaschel");
        Transform model = player.octopusSets.transform;
        Transform view = player.camera.transform;

        // Q does not turn the model while the view is 2D.
        player.Frame("key Q");
        Assert.Equal(0f, model.rotation.eulerAngles.y);
        Frames(player, "set toggle_ShowMode[1] true", "click Set_3D", "set width -", "scroll 1");
        // In 3D one scroll step moves the camera from z -100 to -95.
        Assert.Equal(-95f, view.position.z, 3);

        // A right-button drag of 100 to the right turns the view 10 degrees; the move after
        // release adds nothing.
        Frames(player, "move 0 0", "mouse 1 down", "move 100 0", "mouse 1 up", "move 300 0");
        Assert.Equal(10f, view.rotation.eulerAngles.y, 3);
        player.Frame("key Q");
        // Q turns the model by -80 / 30 ≈ 2.67 degrees, read back as 360 - 2.67 ≈ 357.33 since
        // euler angles come in 0..360; W tilts it the other way about x.
        Assert.Equal(360f - 80f / 30f, model.rotation.eulerAngles.y, 2);
        player.Frame("key W");
        Assert.Equal(80f / 30f, model.rotation.eulerAngles.x, 2);

        // Alpha2 resets the model's turn and views from the back at z 100, Alpha3 from the side at
        // x -180, and Alpha1 from the front at z -100.
        player.Frame("key Alpha2");
        Assert.Equal((0f, 100f, 180f), (model.rotation.eulerAngles.y, view.position.z, view.rotation.eulerAngles.y));
        player.Frame("key Alpha3");
        Assert.Equal((-180f, 0f, 90f), (view.position.x, view.position.z, view.rotation.eulerAngles.y));
        player.Frame("key Alpha1");
        Assert.Equal((-100f, 0f), (view.position.z, view.rotation.eulerAngles.y));
    }

    [Fact]
    public void YarnTogglesHideAndShowOnlyTheirYarns()
    {
        Player player = Scene.Start("DoubleRaschel");
        OctopusSet front = player.simulation.frontOctopusSet, back = player.simulation.backOctopusSet;
        // isPile is read by reflection, so the same check works on heads, legs and straight legs.
        Func<Component, bool> pile = part => (bool)part.GetType().GetField("isPile").GetValue(part);
        int all = Scene.Parts(front).Length + Scene.Parts(back).Length;

        // Turning off yarn 0 and clicking Click_Front hides the front set's non-pile parts and
        // leaves the back set alone.
        Frames(player, "set toggle_Yarn[0] false", "click Click_Front");
        Assert.Equal(Scene.Parts(front).Where(pile), Scene.Shown(front));
        Assert.Equal(Scene.Parts(back), Scene.Shown(back));

        // Yarn 1 with Click_Back does the same for the back set.
        Frames(player, "set toggle_Yarn[0] true", "click Click_Front", "set toggle_Yarn[1] false", "click Click_Back");
        Assert.Equal(Scene.Parts(front), Scene.Shown(front));
        Assert.Equal(Scene.Parts(back).Where(pile), Scene.Shown(back));

        // Turning off yarn 2 with Click_Pile hides pile parts in both sets.
        Frames(player, "set toggle_Yarn[1] true", "click Click_Back", "set toggle_Yarn[2] false", "click Click_Pile");
        Assert.Equal(Scene.Parts(front).Where(part => !pile(part)), Scene.Shown(front));
        Assert.Equal(Scene.Parts(back).Where(part => !pile(part)), Scene.Shown(back));

        // With pile hidden, Show_PileLeg true brings back the pile legs but not the pile heads.
        player.Frame("click Show_PileLeg true");
        Assert.Equal(Scene.Parts(front).Where(part => !(part is HEAD && pile(part))), Scene.Shown(front));
        Assert.Contains(Scene.Shown(back), part => part is LEG && pile(part));

        Frames(player, "set toggle_Yarn[2] true", "click Click_Pile", "click Show_PileLeg false");
        // With pile shown again, Show_PileLeg false hides only the pile legs.
        Assert.Equal(Scene.Parts(front).Where(part => !(part is LEG && pile(part))), Scene.Shown(front));
        // The toggles only hide and show; no part is added or removed.
        Assert.Equal(all, Scene.Parts(front).Length + Scene.Parts(back).Length);
    }

    [Fact]
    public void DoubleRaschelOptimizeFabricAndPileHeight()
    {
        Player player = Scene.Start("DoubleRaschel");
        float frontZ = MaxZ(player.simulation.frontOctopusSet), backZ = MaxZ(player.simulation.backOctopusSet);

        // Pile height goes from the default 10 to 30: the front top stays put, while the back top
        // rises by 20 steps of PILE_CORRECTION_FACTOR * 0.1, within a tenth of that.
        Frames(player, "set input_PileHeight 30", "click Button_Simulation");
        Assert.Equal(30, Common.PILE_HEIGHT);
        Assert.Equal(frontZ, MaxZ(player.simulation.frontOctopusSet), 3);
        Assert.InRange(MaxZ(player.simulation.backOctopusSet) - backZ, 20f * Common.PILE_CORRECTION_FACTOR * 0.1f, 20f * Common.PILE_CORRECTION_FACTOR * 0.11f);

        Frames(player, "set toggle_Optimize true", "click Check_Optimize");
        // Check_Optimize sets the simulation's optimization flag.
        Assert.True(player.simulation.optimization);
        Frames(player, "set toggle_Fabric true", "set repeat_X 2", "set repeat_Y 3", "click Check_Fabric");
        // The back grid of 8 by 4 becomes 8 * 2 by 4 * 3, and the optimized positions stay finite.
        Assert.Equal((16, 12), (player.simulation.backOctopusSet.nWidth, player.simulation.backOctopusSet.nHeight));
        Assert.All(Scene.PositionsX(player.simulation.backOctopusSet), x => Assert.True(float.IsFinite(x)));
    }

    [Fact]
    public void DoubleRaschelBackStraightLegsLieAtTheBackFaceAndFollowThePileHeight()
    {
        Player player = Scene.Start("DoubleRaschel");
        // Chainlink 1 is the one the back bar uses; setting x2 to x1 in each of its courses gives
        // the back set straight legs.
        var courses = player.simulation.project.chainlinks.list_Chainlink[1].courseList;
        for (int i = 0; i < courses.Count; i++)
        {
            Course course = courses[i];
            course.x2 = course.x1;
            courses[i] = course;
        }
        Func<float[]> backSLegZ = () => player.simulation.backOctopusSet.octopusList.SelectMany(o => o.ListOfSLeg).SelectMany(Player.Meshes).SelectMany(mesh => mesh.vertices).Select(v => v.z).ToArray();

        player.Frame("click Button_Simulation");
        float[] low = backSLegZ();
        float frontTop = MaxZ(player.simulation.frontOctopusSet);
        Assert.NotEmpty(low);
        // The back straight legs lie more than 10 above the highest front vertex.
        Assert.All(low, z => Assert.True(z > frontTop + 10f));

        Frames(player, "set input_PileHeight 40", "click Button_Simulation");
        // Raising pile height from 10 to 40 lifts the lowest back straight-leg z by 30 *
        // PILE_CORRECTION_FACTOR * 0.1.
        Assert.Equal(low.Min() + 30f * Common.PILE_CORRECTION_FACTOR * 0.1f, backSLegZ().Min(), 2);
    }

    [Fact]
    public void JacquardWheelZoomsMiddleDragPansAndFacesTurnTheCamera()
    {
        Player player = Scene.Start("Jacquard");
        Transform view = player.camera.transform;
        Vector3 start = view.position;

        Frames(player, "set cpc 14.5", "set width -", "scroll -1");
        // Jacquard zooms from 50: 50 - 0.45 * 48 = 50 - 21.6 = 28.4, and the cpc box is stored as
        // 14.5.
        Assert.Equal(50f - 0.45f * 48f, player.camera.orthographicSize, 3);
        Assert.Equal(14.5f, player.simulation.project.simulationInfo.fTexCPC);
        // A middle drag of 10 on y moves the camera 1 down and leaves x unchanged.
        Frames(player, "move 0 0", "mouse 2 down", "move 0 10", "mouse 2 up");
        Assert.Equal(start.x, view.position.x);
        Assert.Equal(start.y - 1f, view.position.y, 3);

        // The faces place the camera as in Tricot: z 200 turned 180 for the back, z -10 unturned
        // for the front.
        player.Frame("click Set_FaceBack");
        Assert.Equal((200f, 180f), (view.position.z, view.rotation.eulerAngles.y));
        player.Frame("click Set_FaceFront");
        Assert.Equal((-10f, 0f), (view.position.z, view.rotation.eulerAngles.y));
    }
}
