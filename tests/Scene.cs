/*
 * Gives every test the same starting point. Reset puts the working directory and each static field
 * the player shares between runs back to its starting value. Start then builds a Player on a
 * project file, starts it and runs one empty frame. The helpers flatten an OctopusSet into its
 * drawn parts, the parts now shown, and the x positions of its used octopuses.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using DoubleRaschel;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the player's scene on a project file, with the shared static fields as a fresh start has them.
static class Scene
{
    public static Player Start(string fileName)
    {
        Reset();
        Player player = new Player(fileName);
        player.Start();
        // One empty frame lets the per-frame code run once before a test looks at the scene.
        player.Frame("");
        return player;
    }

    public static void Reset()
    {
        // Application.dataPath is built from the working directory, so Assets resolves under the
        // test output folder.
        Directory.SetCurrentDirectory(System.AppContext.BaseDirectory);
        // Nulling the managers lets the next Player register its own.
        ProgramManager.mgr = null;
        UIManager.uiMgr = null;
        UIManager.CantFindFile = true;
        Common.COUNT_REPEAT_X = 1;
        Common.COUNT_REPEAT_Y = 1;
        Common.PILE_HEIGHT = 10;
        Common.IS_ONE_LOOP = false;
        // cameraState is private and static, so it is reset through reflection.
        typeof(UI_Tricot).GetField("cameraState", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, UI_Tricot.CAMERA_STATE.FRONT);
        Application.quitRequested = false;
        Screen.dpi = 96f;
        TREATMENT.sideState = TREATMENT.TREATEMENT_SIDE.NONE;
    }

    public static Component[] Parts(OctopusSet set)
    {
        // Per octopus in list order: its heads, then its legs, then its straight legs.
        return set.octopusList.SelectMany(o => o.ListOfHead.Cast<Component>().Concat(o.ListOfLeg).Concat(o.ListOfSLeg)).ToArray();
    }

    public static Component[] Shown(OctopusSet set)
    {
        return Parts(set).Where(part => part.gameObject.activeInHierarchy).ToArray();
    }

    public static float[] PositionsX(OctopusSet set)
    {
        // Octopuses whose used flag is off are left out.
        return set.octopusList.Where(o => o.used).Select(o => o.posX).ToArray();
    }
}
