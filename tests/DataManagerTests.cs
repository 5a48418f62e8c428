/*
 * Loads project files through DataManager.LoadData and checks the Project it fills, field by
 * field, against what the file holds. It also checks how the static UIManager.CantFindFile flag
 * ends after a found file and after a missing one. Each test calls Scene.Reset first so that the
 * working directory and that flag start as on a fresh run.
 */
using DoubleRaschel;
using UnityEngine;
using Xunit;

public class DataManagerTests
{
    [Fact]
    public void LoadingAProjectFileFillsTheProjectAsTheFileSays()
    {
        Scene.Reset();
        Project project = null;

        // The project starts null and is passed by ref under the bare name "DoubleRaschel"; the
        // asserts below show LoadData builds and fills it.
        DataManager.LoadData(ref project, "DoubleRaschel");

        // Reset left the flag true, and after a file that is found it is still true.
        Assert.True(UIManager.CantFindFile);
        Assert.Equal(ProjectType.ProjectDoubleRaschel, project.environment.type);
        Assert.Equal(2, project.environment.course);
        Assert.Equal(28, project.environment.wpi);
        Assert.Equal(20f, project.environment.cpc);
        Assert.Equal(42f, project.environment.width);
        Assert.Equal(20f, project.simulationInfo.fTexCPC);
        Assert.Equal(54f, project.simulationInfo.fTexWidth);
        Assert.Equal(0, project.simulationInfo.nFuzz);

        Assert.Equal(3, project.yarns.yarnList.Count);
        Yarn first = project.yarns.yarnList[0];
        Assert.Equal((220, 40, 40), (first.r, first.g, first.b));
        Assert.Equal((40f, 12), (first.thickness, first.filaments));
        Assert.Equal(YarnMaterial.YarnMaterial_Spandex, project.yarns.yarnList[2].material);

        // Bars land in one list per kind: indices 1 and 2 in the pile list, 3 in the front list
        // and 4 in the back list.
        Assert.Equal(new[] { 1, 2 }, project.guidebar.pilebarList.ConvertAll(bar => bar.index));
        Assert.Equal(new[] { 3 }, project.guidebar.frontbarList.ConvertAll(bar => bar.index));
        Assert.Equal(new[] { 4 }, project.guidebar.backbarList.ConvertAll(bar => bar.index));
        // The back bar uses chainlink 1, and its first threading names yarn 1 with type set.
        Bar back = project.guidebar.backbarList[0];
        Assert.Equal((0, 1, 1), (back.xStart, back.chainlink, back.count));
        Assert.Equal(1, back.threadingList[0].yarnIndex);
        Assert.True(back.threadingList[0].type);
        Assert.Equal((4, 4, 4), (project.guidebar.complete_needle_front, project.guidebar.complete_needle_pile, project.guidebar.complete_needle_back));

        // Three chainlinks of two courses each, so list_Chainlink[1].courseList[1] is the second
        // course of the second chainlink.
        Assert.Equal((3, 2), (project.chainlinks.chainlinkCount, project.chainlinks.courseCount));
        Assert.Equal(3, project.chainlinks.list_Chainlink.Count);
        Course lap = project.chainlinks.list_Chainlink[1].courseList[1];
        Assert.Equal((2, 3, 1, 100), (lap.x1, lap.x2, lap.y, lap.runin));
        Assert.False(lap.isShearing);
    }

    [Fact]
    public void AMissingFileLeavesCantFindFileFalse()
    {
        Scene.Reset();
        Project project = null;

        DataManager.LoadData(ref project, "NoSuchProject");

        // A missing file turns the flag false and leaves the project null, with no exception
        // reaching the test.
        Assert.False(UIManager.CantFindFile);
        Assert.Null(project);
    }
}
