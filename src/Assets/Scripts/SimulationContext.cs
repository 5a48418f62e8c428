/*
 * Derives drawing parameters from a loaded Project. These are zoom factors, point spacing in X and
 * Y, per-face repeat widths, the pattern height and index lists of drawable front and back bar
 * entries. The constructor reorders the guide bars through OrderingBar before counting draw
 * entries. Width and height depend on the static Common repeat counts, so Set_RepeatCount must run
 * before construction to affect them.
 */
using System.Collections.Generic;
using DoubleRaschel;
using UnityEngine;

public class SimulationContext
{
    public bool span_effect = false;
    public int nHeight;
    public List<int> frontBarEntry = new List<int>();
    public List<int> backBarEntry = new List<int>();
    public ProjectType projectType;
    public float cpc;
    public float WPI;
    public float nZoom;
    public float nSubZoom;
    public float TexWidth;
    public int nFuzz;

    public float realDistX;
    public float realDistY;
    public int[] arrWidth = new int[3];

    public SimulationContext(Project project)
    {
        // Simulation Screen Scale
        int screenScale = 36;
        // With the scale at 36, subZoom is 360 and nSubZoom below becomes 360 - 360 = 0, so the
        // effective zoom in realDistX and realDistY is 36.
        int subZoom = screenScale * 10;

        int iFrontWidth = 0, iBackWidth = 0, iPileWidth = 0;

        // Clamping
        if(screenScale < 1)
        {
            screenScale = 1;
            subZoom = 10;
        }
        else if(screenScale > 100)
        {
            screenScale = 100;
            subZoom = 1000;
        }

        projectType = project.environment.type;
        nZoom = screenScale;
        nSubZoom = subZoom - (screenScale * 10);
        TexWidth = project.simulationInfo.fTexWidth;
        nFuzz = project.simulationInfo.nFuzz;
        // Example: width 100, wpi 30 and TexWidth 50 give WPI = 3000 / 50 = 60.
        WPI = project.environment.width * project.environment.wpi / TexWidth;
        cpc = project.simulationInfo.fTexCPC;
        
        if (projectType == ProjectType.ProjectDoubleRaschel || projectType == ProjectType.ProjectJacquard)
        {
            // The repeat width is the lcm of all three complete needle counts, doubled when it is
            // 12 or less. Example: 2, 3 and 4 give lcm 6, then 12, doubled to 24. A non-positive
            // count makes lcd return -1, which the doubling turns into -2.
            int temp = DRMath.lcd(project.guidebar.complete_needle_front, project.guidebar.complete_needle_back);
            int temp2 = DRMath.lcd(temp, project.guidebar.complete_needle_pile);

            if (temp2 <= 12)
                temp2 *= 2;

            iFrontWidth = temp2;
            iBackWidth = temp2;
            iPileWidth = temp2;
        }

        // Example: 10 courses with a Y repeat of 1 give 10, which is doubled to 20.
        nHeight = project.environment.course * Common.COUNT_REPEAT_Y;
        if (nHeight <= 12)
            nHeight *= 2;

        // Example: WPI 60 at zoom 36 gives 104.14 / 60 · 36 ≈ 62.48.
        realDistX = (104.14f / WPI) * (nZoom + nSubZoom / 10.0f);
        realDistY = (Common.DOT_PER_CM / cpc) * (nZoom + nSubZoom / 10.0f);

        // Bar Entry Ordering
        project.guidebar.OrderingBar();
        // ProjectTricot Pattern
        if (projectType == ProjectType.ProjectTricot)
        {
            // Tricot takes its width straight from complete_needle_front and fills only
            // arrWidth[0] and the front entries.
            iFrontWidth = project.guidebar.complete_needle_front;
            arrWidth[0] = iFrontWidth * Common.COUNT_REPEAT_X;
            for (int i = 0; i < project.guidebar.GetDrawEntries(BarFace.FaceFront).Count; i++)
            {
                frontBarEntry.Add(i);
            }
        }
        // ProjectDoubleRaschel Pattern
        else if (projectType == ProjectType.ProjectDoubleRaschel)
        {
            arrWidth[0] = iFrontWidth * Common.COUNT_REPEAT_X;
            arrWidth[2] = iBackWidth * Common.COUNT_REPEAT_X;
            arrWidth[1] = iPileWidth * Common.COUNT_REPEAT_X;

            for (int i = 0; i < project.guidebar.GetDrawEntries(BarFace.FaceFront).Count; i++)
            {
                frontBarEntry.Add(i);
            }

            for (int i = 0; i < project.guidebar.GetDrawEntries(BarFace.FaceBack).Count; i++)
            {
                backBarEntry.Add(i);
            }
        }
        else if (projectType == ProjectType.ProjectJacquard)
        {
            // Jacquard triples the height and the back and pile widths, lists only back entries
            // and leaves arrWidth[0] at 0.
            nHeight *= 3;
            arrWidth[2] = iBackWidth * Common.COUNT_REPEAT_X * 3;
            arrWidth[1] = iPileWidth * Common.COUNT_REPEAT_X * 3;
            Debug.Log(arrWidth[2]);

            for (int i = 0; i < project.guidebar.GetDrawEntries(BarFace.FaceBack).Count; i++)
            {
                backBarEntry.Add(i);
            }
        }
    }

    public void Set_RepeatCount(int x, int y)
    {
        // These are static fields shared by every context. Values already computed in this object
        // do not change.
        Common.COUNT_REPEAT_X = x;
        Common.COUNT_REPEAT_Y = y;
    }
}
