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
        File.Delete(capture);

        Player player = Scene.Start("Tricot");

        OctopusSet front = player.simulation.frontOctopusSet;
        Assert.NotEmpty(front.octopusList.SelectMany(o => o.ListOfHead));
        Assert.NotEmpty(front.octopusList.SelectMany(o => o.ListOfLeg));
        Assert.NotEmpty(front.octopusList.SelectMany(o => o.ListOfSLeg));
        foreach (LEG leg in front.octopusList.SelectMany(o => o.ListOfLeg).Cast<LEG>())
        {
            Assert.NotEmpty(Player.Meshes(leg)[0].vertices);
            Assert.All(Player.Meshes(leg)[0].vertices, v => Assert.True(float.IsFinite(v.x + v.y + v.z)));
            Color color = leg.gameObject.GetComponent<MeshRenderer>().material.color;
            Assert.Equal((leg.yarn.r / 255f, leg.yarn.g / 255f, leg.yarn.b / 255f), (color.r, color.g, color.b));
        }
        Assert.All(front.octopusList.SelectMany(o => o.ListOfSLeg), sleg => Assert.NotEmpty(Player.Meshes(sleg)[0].vertices));
        Assert.Contains(front.octopusList.SelectMany(o => o.ListOfHead), head => Player.Meshes(head).Length > 0);
        Assert.Empty(player.simulation.backOctopusSet.octopusList);
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(capture).Take(4));
    }

    [Fact]
    public void DoubleRaschelStartsWithFrontAndBackSetsAndPileLegs()
    {
        Player player = Scene.Start("DoubleRaschel");

        foreach (OctopusSet set in new[] { player.simulation.frontOctopusSet, player.simulation.backOctopusSet })
        {
            LEG[] legs = set.octopusList.SelectMany(o => o.ListOfLeg).ToArray();
            Assert.Contains(legs, leg => leg.isPile && Player.Meshes(leg)[0].vertices.Length > 0);
            Assert.Contains(legs, leg => !leg.isPile && Player.Meshes(leg)[0].vertices.Length > 0);
        }
        Assert.True(player.canvas.activeInHierarchy);
        Assert.True(player.panels[1].gameObject.activeSelf);
        Assert.False(player.panels[0].gameObject.activeSelf);
    }

    [Fact]
    public void JacquardDrawsTheBackSetOverThreeRepeatsAndTheTexturedQuad()
    {
        Player player = Scene.Start("Jacquard");

        OctopusSet back = player.simulation.backOctopusSet;
        Assert.Equal((8 * 3, 4 * 3), (back.nWidth, back.nHeight));
        Assert.Contains(back.octopusList.SelectMany(o => o.ListOfLeg), leg => Player.Meshes(leg)[0].vertices.Length > 0);
        Assert.Contains(back.octopusList.Where(o => o.used), o => o.posX >= 16 * player.simulation.context.realDistX);
        Assert.Contains(back.octopusList.Where(o => o.used), o => o.posY >= 8 * player.simulation.context.realDistY);
        Transform quad = player.simulation.octopusSetParent.Find("Jacquard(Clone)");
        Assert.True(quad.localScale.x > 0f);
        Assert.Equal("1", quad.gameObject.GetComponent<MeshRenderer>().material.mainTexture.name);
    }

    [Fact]
    public void AMissingFileSimulatesNothingAndShowsThePopup()
    {
        Player player = Scene.Start("NoSuchProject");

        Assert.False(UIManager.CantFindFile);
        Assert.Empty(player.simulation.frontOctopusSet.octopusList);
        Assert.Empty(player.simulation.backOctopusSet.octopusList);
        Assert.True(player.popup.activeInHierarchy);
        Assert.Contains("popup shown", player.Status());
    }
}
