/*
 * Starts the player on each project file and checks what the first simulation builds: head, leg
 * and straight-leg meshes, leg colours, front and back sets, the repeated Jacquard grid with its
 * textured quad, and the capture written at start. It also covers a screen of unknown density, a
 * second Player taking over the static managers, a pile threading whose yarn does not exist, and
 * the popup for a missing file.
 */
using System;
using System.IO;
using System.Linq;
using DoubleRaschel;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void TricotStartsWithHeadsLegsAndStraightLegsInTheirYarnsColours()
    {
        Scene.Reset();
        string capture = Application.dataPath + "/Resources/simulation.png";
        // The capture is deleted first, so the check at the end sees only a file written by this
        // start.
        File.Delete(capture);

        Player player = Scene.Start("Tricot");

        OctopusSet front = player.simulation.frontOctopusSet;
        Assert.NotEmpty(front.octopusList.SelectMany(o => o.ListOfHead));
        Assert.NotEmpty(front.octopusList.SelectMany(o => o.ListOfLeg));
        Assert.NotEmpty(front.octopusList.SelectMany(o => o.ListOfSLeg));
        foreach (LEG leg in front.octopusList.SelectMany(o => o.ListOfLeg).Cast<LEG>())
        {
            Assert.NotEmpty(Player.Meshes(leg)[0].vertices);
            // Every leg vertex must be finite.
            Assert.All(Player.Meshes(leg)[0].vertices, v => Assert.True(float.IsFinite(v.x + v.y + v.z)));
            Color color = leg.gameObject.GetComponent<MeshRenderer>().material.color;
            // The material colour is the yarn's 0..255 channel scaled to 0..1; a channel of 220
            // gives 220 / 255 ≈ 0.863.
            Assert.Equal((leg.yarn.r / 255f, leg.yarn.g / 255f, leg.yarn.b / 255f), (color.r, color.g, color.b));
        }
        Assert.All(front.octopusList.SelectMany(o => o.ListOfSLeg), sleg => Assert.NotEmpty(Player.Meshes(sleg)[0].vertices));
        Assert.Contains(front.octopusList.SelectMany(o => o.ListOfHead), head => Player.Meshes(head).Length > 0);
        // Tricot builds no back set.
        Assert.Empty(player.simulation.backOctopusSet.octopusList);
        // The file's first four bytes must match the given signature.
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(capture).Take(4));
    }

    [Fact]
    public void OnAScreenOfUnknownDensityTheMeshesStayFinite()
    {
        Scene.Reset();
        // A dpi of 0 is the unknown case; the player is started without the extra frame, and every
        // vertex of every part must still be finite.
        Screen.dpi = 0f;
        Player player = new Player("Tricot");
        player.Start();

        Vector3[] vertices = Scene.Parts(player.simulation.frontOctopusSet).SelectMany(Player.Meshes).SelectMany(mesh => mesh.vertices).ToArray();
        Assert.NotEmpty(vertices);
        Assert.All(vertices, v => Assert.True(float.IsFinite(v.x + v.y + v.z)));
    }

    [Fact]
    public void ASecondStartTakesOverTheSharedManagers()
    {
        Player first = Scene.Start("Tricot");
        // The second Player is built without a Reset, so the static managers still point at the
        // first one until it starts.
        Player second = new Player("DoubleRaschel");
        second.Start();
        second.Frame("scroll 1");

        Assert.Same(second.programManager, ProgramManager.mgr);
        Assert.Same(second.uiManager, UIManager.uiMgr);
        Assert.False(first.uiManager.gameObject.activeSelf);
        // One scroll step gives 200 - (0.55 * 200 - 2) = 200 - 108 = 92.
        Assert.Equal(200f - (0.55f * 200f - 2f), second.camera.orthographicSize, 3);
    }

    [Fact]
    public void DoubleRaschelStartsWithFrontAndBackSetsAndPileLegs()
    {
        Player player = Scene.Start("DoubleRaschel");

        foreach (OctopusSet set in new[] { player.simulation.frontOctopusSet, player.simulation.backOctopusSet })
        {
            LEG[] legs = set.octopusList.SelectMany(o => o.ListOfLeg).ToArray();
            // Each set needs at least one pile leg and at least one non-pile leg with vertices.
            Assert.Contains(legs, leg => leg.isPile && Player.Meshes(leg)[0].vertices.Length > 0);
            Assert.Contains(legs, leg => !leg.isPile && Player.Meshes(leg)[0].vertices.Length > 0);
        }
        Assert.True(player.canvas.activeInHierarchy);
        // For this project the second panel is shown and the first is hidden.
        Assert.True(player.panels[1].gameObject.activeSelf);
        Assert.False(player.panels[0].gameObject.activeSelf);
    }

    [Fact]
    public void ATreatedPileBarWithoutItsYarnLeavesTheOtherBarsBuilt()
    {
        Player player = Scene.Start("DoubleRaschel");
        Bar pile = player.simulation.project.guidebar.pilebarList[0];
        Threading threading = pile.threadingList[0];
        // Yarn 9 is beyond the three yarns the file lists; with the FRONT treatment side set, the
        // rerun must still build the front set's non-pile legs.
        threading.yarnIndex = 9;
        threading.transparent = true;
        pile.threadingList[0] = threading;
        TREATMENT.sideState = TREATMENT.TREATEMENT_SIDE.FRONT;

        player.Frame("click Button_Simulation");

        Assert.Contains(player.simulation.frontOctopusSet.octopusList.SelectMany(o => o.ListOfLeg), leg => !leg.isPile && Player.Meshes(leg)[0].vertices.Length > 0);
    }

    [Fact]
    public void JacquardDrawsTheBackSetOverThreeRepeatsAndTheTexturedQuad()
    {
        Player player = Scene.Start("Jacquard");

        OctopusSet back = player.simulation.backOctopusSet;
        // The Jacquard grid of 8 by 4 is repeated 3 times on each axis, giving 24 by 12.
        Assert.Equal((8 * 3, 4 * 3), (back.nWidth, back.nHeight));
        Assert.Contains(back.octopusList.SelectMany(o => o.ListOfLeg), leg => Player.Meshes(leg)[0].vertices.Length > 0);
        // Some used octopus lies at 16 columns or more, which is inside the third repeat of 8
        // columns; the same holds for rows at 8 and more below.
        Assert.Contains(back.octopusList.Where(o => o.used), o => o.posX >= 16 * player.simulation.context.realDistX);
        Assert.Contains(back.octopusList.Where(o => o.used), o => o.posY >= 8 * player.simulation.context.realDistY);
        // The quad is found by its clone name under the set parent, and its texture is named "1".
        Transform quad = player.simulation.octopusSetParent.Find("Jacquard(Clone)");
        Assert.True(quad.localScale.x > 0f);
        Assert.Equal("1", quad.gameObject.GetComponent<MeshRenderer>().material.mainTexture.name);
    }

    [Fact]
    public void AMissingFileSimulatesNothingAndShowsThePopup()
    {
        Player player = Scene.Start("NoSuchProject");

        // A missing file turns the flag false, builds neither set, shows the popup and reports it
        // in the status.
        Assert.False(UIManager.CantFindFile);
        Assert.Empty(player.simulation.frontOctopusSet.octopusList);
        Assert.Empty(player.simulation.backOctopusSet.octopusList);
        Assert.True(player.popup.activeInHierarchy);
        Assert.Contains("popup shown", player.Status());
    }
}
