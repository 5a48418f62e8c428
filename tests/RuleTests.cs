/*
 * Checks rules that work on small objects without a full scene: the gcd and lcd helpers, course
 * wrap-around in a chainlink, how pile bars are paired into the draw entries of each face, and how
 * octopus grid positions wrap. Only the last test starts a scene, because it needs an OctopusSet
 * built from the Tricot file.
 */
using System.Collections.Generic;
using DoubleRaschel;
using Xunit;

public class RuleTests
{
    [Fact]
    public void RepeatWidthsComeFromTheLeastCommonMultipleAndInvalidInputsGiveMinusOne()
    {
        // lcd gives the least common multiple: 4 and 6 give 12, which is 4 * 6 / 2, with 2 their
        // gcd.
        Assert.Equal(12, DRMath.lcd(4, 6));
        Assert.Equal(2, DRMath.gcd(4, 6));
        // A zero or negative argument gives -1 from either helper in place of a result.
        Assert.Equal(-1, DRMath.lcd(0, 6));
        Assert.Equal(-1, DRMath.gcd(4, -2));
    }

    [Fact]
    public void CoursesWrapAroundTheChainlinkBothWays()
    {
        Chainlink chainlink = new Chainlink();
        for (int y = 0; y < 3; y++)
            chainlink.courseList.Add(new Course { y = y });

        // With three courses, -1 wraps back to the last course (y 2) and 7 wraps to 7 mod 3 = 1.
        Assert.Equal(2, chainlink.GetCourseClamp(-1).y);
        Assert.Equal(1, chainlink.GetCourseClamp(7).y);
    }

    [Fact]
    public void PileBarsArePairedIntoTheFrontAndBackDrawEntriesBeforeTheOtherBars()
    {
        Guidebar guidebar = new Guidebar();
        Bar front = new Bar(), back = new Bar(), pileFront = new Bar(), pileBack = new Bar();
        guidebar.frontbarList.Add(front);
        guidebar.backbarList.Add(back);
        guidebar.pilebarList.AddRange(new[] { pileFront, pileBack });

        // The draw entries are read only after OrderingBar; it puts the first pile bar ahead of
        // the front bar on the front face and the second pile bar ahead of the back bar on the
        // back face.
        guidebar.OrderingBar();

        Assert.Equal(new List<Bar> { pileFront, front }, guidebar.GetDrawEntries(BarFace.FaceFront));
        Assert.Equal(new List<Bar> { pileBack, back }, guidebar.GetDrawEntries(BarFace.FaceBack));
        // Indices past the end or below zero give null, not an exception.
        Assert.Null(guidebar.GetDrawEntry(BarFace.FaceBack, 2));
        Assert.Null(guidebar.GetDrawEntry(BarFace.FaceBack, -1));
        guidebar.Clear();
        Assert.Empty(guidebar.GetDrawEntries(BarFace.FaceFront));
    }

    [Fact]
    public void OctopusPositionsWrapIntoTheGridAndAddARepeatOutsideIt()
    {
        Simulation simulation = Scene.Start("Tricot").simulation;
        OctopusSet set = simulation.frontOctopusSet;
        Octopus corner = set.GetOctopus(0, 0);
        float distX = simulation.context.realDistX;

        // The Tricot grid is 4 by 4, so -1 wraps to 3 on both axes and returns the very same
        // Octopus object.
        Assert.Same(set.GetOctopus(3, 3), set.GetOctopus(-1, -1));
        // 5 wraps to 5 mod 4 = 1, and -2 wraps to -2 + 4 = 2.
        POINT wrapped = set.ClipXY(5, -2);
        Assert.Equal((1, 2), (wrapped.x, wrapped.y));
        // FindRealPosX keeps the given octopus's posX and shifts it by one grid width, 4 *
        // realDistX, for each wrap: column 4 is one wrap to the right and column -1 one wrap to
        // the left.
        Assert.Equal(corner.posX + 4 * distX, set.FindRealPosX(corner, 4), 3);
        Assert.Equal(corner.posX - 4 * distX, set.FindRealPosX(corner, -1), 3);
    }
}
