/*
 * Turns a loaded project's guide bars, threading and chainlink courses into a grid of Octopus
 * cells holding HEAD, LEG and SLEG objects, then relaxes and renders them. StartSimulation drives
 * the work: it builds a SimulationContext, places the parent, initializes the front and/or back
 * OctopusSet for the project type, and fills each set through InitOctopusData. It then runs
 * Optimize per face and calls Render once. InitOctopusData picks one of three builders per bar,
 * needle and course. The builders share one coordinate rule: course x values are offset by needle
 * and bar xStart, and the larger value of a pair is lowered by one.
 */
using System.Collections.Generic;
using UnityEngine;
using DoubleRaschel;

/// <summary>
/// Unity component that owns the two octopus sets and the element prefabs; callers build through
/// InitializeData or StartSimulation, toggle pile elements with Show_PileLeg and empty the sets
/// with Clear.
/// </summary>
public class Simulation : MonoBehaviour
{
    [Header("[Octopus Set]")]
    public Transform octopusSetParent;
    /// <summary>
    /// Cell grid for the front face; filled for Tricot and DoubleRaschel projects and not
    /// initialized by the Jacquard branch.
    /// </summary>
    public OctopusSet frontOctopusSet;
    /// <summary>
    /// Cell grid for the back face; filled for DoubleRaschel and Jacquard projects. GetOctopusSet
    /// maps BarFace values onto these two fields.
    /// </summary>
    public OctopusSet backOctopusSet;

    /// <summary>
    /// Replaced on every StartSimulation. The builders read grid width (arrWidth), course count
    /// (nHeight), cell spacing (realDistX, realDistY) and the bar entry lists from it, so it must
    /// be created before any of them run.
    /// </summary>
    public SimulationContext context;

    /// <summary>
    /// Filled by LoadData through a ref argument, so DataManager may assign a new instance;
    /// StartSimulation reads it directly and expects it to be set.
    /// </summary>
    public Project project;

    [Header("Prefabs")]
    [SerializeField]
    private SLEG slegPrefab;                //	Straight Leg (Pile Leg)
    [SerializeField]
    private LEG legPrefab;                  //	Leg
    [SerializeField]
    private HEAD headPrefab;                //	Head
    [SerializeField]
    private GameObject jacquard;            //	Jacquard

    /// <summary>
    /// Number of front draw entries, passed to frontOctopusSet.Initialize; set in the Tricot and
    /// DoubleRaschel branches.
    /// </summary>
    private int frontBarCount = 0;          //	Front Bar Count
    /// <summary>
    /// Number of back draw entries, passed to backOctopusSet.Initialize; set in the DoubleRaschel
    /// and Jacquard branches.
    /// </summary>
    private int backBarCount = 0;           //	Back Bar Count
    /// <summary>
    /// Half the length of the guide bar's pilebarList, by integer division. A bar whose draw-entry
    /// index is below it counts as pile: its elements get isPile and its cells collect OctopusData.
    /// Only the DoubleRaschel and Jacquard branches set it, so a Tricot run uses whatever value the
    /// field already holds.
    /// </summary>
    private int pileBarCount = 0;           //	Pile Bar Count

    /// <summary>
    /// Enables the position relaxation loop in Optimize; Before_Optimize and After_Optimize run
    /// whether or not it is set.
    /// </summary>
    public bool optimization = false;

    /// <summary>
    /// Loads the named file into project, then starts the simulation only when
    /// UIManager.CantFindFile is true; otherwise building waits for a later StartSimulation call.
    /// </summary>
    public void InitializeData(string fileName)
    {
        LoadData(fileName);

        if (UIManager.CantFindFile) StartSimulation();
    }

    /// <summary>
    /// Rebuilds everything from project: a fresh context, per-type grid placement, set
    /// initialization, element creation, optimization and rendering. A project type outside the
    /// three cases only gets the two scale changes.
    /// </summary>
    public void StartSimulation()
    {
        // Initialize Simulation
        context = new SimulationContext(project);

        // Scale is set back to one before the sets are placed and filled; the last statement of
        // the method sets it to (-1, 1, 1), which mirrors the finished object along X.
        gameObject.transform.localScale = Vector3.one;

        switch (project.environment.type)
        {
            case ProjectType.ProjectTricot:

                // A global static read elsewhere; each type writes its own value, and the Jacquard
                // branch writes none, so it keeps whatever was last written.
                Common.CORRECTION_FACTOR = 0.0038f;

                // Centers the parent on the grid: half of width times spacing times 0.01, and the
                // same for height. For example, arrWidth[0] = 200 and realDistX = 0.5 give an X of
                // 200 × 0.5 × 0.01 × 0.5 = 0.5.
                octopusSetParent.position =
                    new Vector3(context.arrWidth[0] * context.realDistX * 0.01f * 0.5f,
                    context.nHeight * context.realDistY * 0.01f * 0.5f,
                    0f);

                // The number of drawn front bars becomes the layer count of the front set.
                frontBarCount = project.guidebar.GetDrawEntries(BarFace.FaceFront).Count;
                // Initialize must run before InitOctopusData, because the builders fetch cells
                // from the set through ClipXY and GetOctopus.
                frontOctopusSet.Initialize(project, context.arrWidth[0], context.nHeight, frontBarCount, context.realDistX, context.realDistY);
                // Fills the front grid; Optimize then reads the filled cells, so these calls must
                // keep this order.
                InitOctopusData(BarFace.FaceFront);

                // Optimize
                Optimize(BarFace.FaceFront);

                // Render
                Render();

                break;
            case ProjectType.ProjectDoubleRaschel:

                Common.CORRECTION_FACTOR = 0.0025f;

                octopusSetParent.position =
                    new Vector3(context.arrWidth[0] * context.realDistX * 0.01f * 0.5f,
                    context.nHeight * context.realDistY * 0.01f * 0.5f,
                    0f);

                // Only this branch resets the parent rotation.
                octopusSetParent.rotation = Quaternion.Euler(Vector3.zero);

                frontBarCount = project.guidebar.GetDrawEntries(BarFace.FaceFront).Count;
                backBarCount = project.guidebar.GetDrawEntries(BarFace.FaceBack).Count;
                // Integer division: a pilebarList of 5 entries gives 2 pile bars. It must be set
                // before InitOctopusData, which compares bar indexes with it.
                pileBarCount = project.guidebar.pilebarList.Count / 2;

                frontOctopusSet.Initialize(project, context.arrWidth[0], context.nHeight, frontBarCount, context.realDistX, context.realDistY);
                // The back set takes arrWidth[2], while the builders index arrWidth by
                // (int)barFace, so the widths agree only while BarFace.FaceFront and
                // BarFace.FaceBack convert to 0 and 2.
                backOctopusSet.Initialize(project, context.arrWidth[2], context.nHeight, backBarCount, context.realDistX, context.realDistY);
                InitOctopusData(BarFace.FaceFront);
                // Both faces are fully built before either is optimized; each Optimize call works
                // only on its own set.
                InitOctopusData(BarFace.FaceBack);

                // Optimize
                Optimize(BarFace.FaceFront);
                Optimize(BarFace.FaceBack);

                // Render
                Render();

                break;

            case ProjectType.ProjectJacquard:
                // Jacquard centers on the back grid width, arrWidth[2], and builds only the back
                // set.
                octopusSetParent.position =
                new Vector3(context.arrWidth[2] * context.realDistX * 0.01f * 0.5f,
                context.nHeight * context.realDistY * 0.01f * 0.5f,
                0f);

                backBarCount = project.guidebar.GetDrawEntries(BarFace.FaceBack).Count;
                pileBarCount = project.guidebar.pilebarList.Count / 2;

                backOctopusSet.Initialize(project, context.arrWidth[2], context.nHeight, backBarCount, context.realDistX, context.realDistY);
                // No Optimize call follows, so the back set gets no MLEG entries, hasHead keeps
                // the values the builders set, and head_wideness is not computed before Render.
                InitOctopusData(BarFace.FaceBack);

                //	Render
                Render();

                break;
        }

        gameObject.transform.localScale = new Vector3(-1, 1, 1);
    }

    /// <summary>
    /// Walks every bar of one face and every needle across that face's width, creating elements
    /// course by course. Per bar it classifies the chainlink once as all-chain or fixed, expands
    /// the threading so each needle maps to one Threading entry, and per course hands off to
    /// InitChainLinear, InitChainNormalAndUpLinear or InitChainNormalAndNormal. The bar index is
    /// passed on as the layer.
    /// </summary>
    private void InitOctopusData(BarFace barFace)
    {
        // The face's entry list only sets the loop length; the bars themselves are fetched from
        // project.guidebar by face and index.
        List<int> barList = null;
        if (barFace == BarFace.FaceFront)
            barList = context.frontBarEntry;
        else if (barFace == BarFace.FaceBack)
            barList = context.backBarEntry;

        int selectedBar = 0;
        // Starts true and turns false for good once barIndex reaches pileBarCount; with
        // pileBarCount 0 it is false from the first bar.
        bool isPile = true;

        for (int barIndex = 0; barIndex < barList.Count; barIndex++)
        {
            //	Initialize Leg for Pile Leg
            if (barIndex >= pileBarCount) isPile = false;

            //	Use Pile Leg for Pile Bar
            selectedBar = barIndex;

            Bar curBar = project.guidebar.GetDrawEntry(barFace, selectedBar);
            // A missing draw entry is skipped without shifting the indexes of later bars.
            if (curBar == null) continue;

            // Only a null element is skipped; curBar.chainlink has to be a valid index into
            // list_Chainlink.
            Chainlink curChainlink = project.chainlinks.list_Chainlink[curBar.chainlink];     //	Current Bar's Chainlink
            if (curChainlink == null) continue;

            // True when every course from 0 to nHeight - 1 has x1 == x2. Such a bar is drawn as
            // one straight chain by InitChainLinear and never reaches the other builders.
            bool isCompleteUp = true;
            for (int i = 0; i < context.nHeight; i++)
            {
                Course curCourse = curChainlink.GetCourseClamp(i);
                if (curCourse.x1 != curCourse.x2)    //	Current Chain
                {
                    isCompleteUp = false;
                    break;
                }
            }

            // True when each course's x1 equals both x1 and x2 of the following course, so the
            // yarn stays on one position throughout. Courses (3,3),(3,3),… pass; a following
            // course (3,4) fails because 3 ≠ 4. It reaches the builders as the straight flag,
            // which forces C_SLEG on both ends of straight legs.
            bool isCompleteTuck = true;
            for (int i = 0; i < context.nHeight; i++)
            {
                Course curCourse = curChainlink.GetCourseClamp(i);
                Course aftCourse = curChainlink.GetCourseClamp(i + 1);

                if (curCourse.x1 != aftCourse.x1 || curCourse.x1 != aftCourse.x2)
                {
                    isCompleteTuck = false;
                    break;
                }
            }

            //	Count Round Yarns Per Needle
            int curNeedleThreadingCounter = 0;
            // Each Threading entry is repeated count times, so counts [2, 1] for entries A and B
            // give [A, A, B] and a counter of 3; a pattern position then indexes this list
            // directly.
            List<Threading> tempThreadingList = new List<Threading>();

            for (int i = 0; i < curBar.threadingList.Count; i++)
            {
                curNeedleThreadingCounter += curBar.threadingList[i].count;
                for (int j = 0; j < curBar.threadingList[i].count; j++) tempThreadingList.Add(curBar.threadingList[i]);
            }

            int complete_needle = 0;     //	Complete Needle
            // Repeat width of the needle pattern for this face. Both it and
            // curNeedleThreadingCounter serve as modulo divisors below, so both must be positive.
            if (barFace == BarFace.FaceFront) complete_needle = project.guidebar.complete_needle_front;
            else if (barFace == BarFace.FaceBack) complete_needle = project.guidebar.complete_needle_back;

            //	Create Chain for Current Bar with Layer
            for (int curNeedle = 0; curNeedle < context.arrWidth[(int)barFace]; curNeedle++)
            {
                // Maps the absolute needle to a pattern position: with complete_needle 16 and a
                // threading total of 3, needle 37 gives 37 % 16 = 5, then 5 % 3 = 2, the third
                // threading entry.
                int newCurNeedle = curNeedle % complete_needle;

                newCurNeedle %= curNeedleThreadingCounter;
                // Needles whose threading type is false carry no yarn and create nothing.
                if (!tempThreadingList[newCurNeedle].type) continue;

                // Picks a builder per course. A chain course (x1 == x2) is built only when the
                // whole chainlink is chain; otherwise it creates nothing of its own here. A
                // non-chain course followed by a chain course goes to InitChainNormalAndUpLinear,
                // and any other non-chain course goes to InitChainNormalAndNormal.
                for (int courseIndex = 0; courseIndex < context.nHeight; courseIndex++)
                {

                    // Neighbouring courses are read through GetCourseClamp, including courseIndex
                    // + 1 on the last course.
                    Course aftCourse = curChainlink.GetCourseClamp(courseIndex + 1);     //	After Course
                    Course curCourse = curChainlink.GetCourseClamp(courseIndex);     //	Current Course

                    if (curCourse.x1 == curCourse.x2)    //  Current Chain
                    {
                        if (isCompleteUp)   //	Full Pile
                        {
                            InitChainLinear(project, barFace, selectedBar, curBar, curNeedle, tempThreadingList[newCurNeedle], isCompleteTuck, isPile);
                            // InitChainLinear loops over all courses itself, so the course loop
                            // ends after one call; otherwise the chain would be created again for
                            // every course.
                            break;
                        }
                    }
                    else if (aftCourse.x1 == aftCourse.x2)   //	After Course is Chain
                    {
                        // courseIndex tells the builder which course to work on; it creates
                        // elements for that course only.
                        InitChainNormalAndUpLinear(project, barFace, selectedBar, curBar, curNeedle, tempThreadingList[newCurNeedle], courseIndex, isCompleteTuck, isPile);

                    }
                    else
                    {
                        InitChainNormalAndNormal(project, barFace, selectedBar, curBar, curNeedle, tempThreadingList[newCurNeedle], courseIndex, isCompleteTuck, isPile);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maps a face to its set; any other face value yields null.
    /// </summary>
    public OctopusSet GetOctopusSet(BarFace barFace)
    {
        switch (barFace)
        {
            case BarFace.FaceFront: return frontOctopusSet;
            case BarFace.FaceBack: return backOctopusSet;
        }
        return null;
    }

    /// <summary>
    /// Init Straight Legs
    /// </summary>
    /// <param name="project"></param>
    /// <param name="barFace"></param>
    /// <param name="layer"></param>
    /// <param name="curBar"></param>
    /// <param name="x"></param>
    /// <param name="info"></param>
    /// <param name="straight"></param>
    private void InitChainLinear(Project project, BarFace barFace, int layer, Bar curBar, int x,
        Threading info, bool straight, bool isPile)
    {
        // Builds a straight chain for needle x. For each course it places one SLEG in the cell at
        // the course's x1 column, linked to the cell one course up, shifted by the change in x1 to
        // the next course. Columns are offset by the needle and by curBar.xStart, so x = 4, xStart
        // = 10 and x1 = 2 give column 16 before clipping. Each SLEG's end types come from
        // comparing the course with its neighbours, unless straight forces C_SLEG.
        Yarn yarnInfo = null;   // thread informations

        // yarnInfo stays null when yarnIndex is out of range, and the elements then carry a null
        // yarn.
        if (info.yarnIndex >= 0 && info.yarnIndex < project.yarns.yarnList.Count)
            yarnInfo = project.yarns.yarnList[info.yarnIndex];

        Chainlink curChainlink = project.chainlinks.list_Chainlink[curBar.chainlink];
        OctopusSet octopusSet = GetOctopusSet(barFace);
        int beginIndex = curBar.xStart;
        // Carries the direction of the previous course's exit (slt2), so a tie at the next entry
        // repeats it; it starts as right.
        bool isR = true;


        for (int courseIndex = 0; courseIndex < context.nHeight; courseIndex++)
        {
            POINT cur, next;

            // The current and following courses set the link; the previous and following courses
            // set the end types.
            Course before = curChainlink.GetCourseClamp(courseIndex - 1);
            Course cur_course = curChainlink.GetCourseClamp(courseIndex);
            Course after = curChainlink.GetCourseClamp(courseIndex + 1);
            Course next_course = curChainlink.GetCourseClamp(courseIndex + 2);

            // Absolute columns: course value plus needle plus bar start.
            int courseBefore1 = before.x1 + x + beginIndex;
            int courseCur1 = cur_course.x1 + x + beginIndex;
            int courseAfter1 = after.x1 + x + beginIndex;
            int courseNext1 = next_course.x1 + x + beginIndex;

            int courseBefore2 = before.x2 + x + beginIndex;
            int courseCur2 = cur_course.x2 + x + beginIndex;
            int courseAfter2 = after.x2 + x + beginIndex;
            int courseNext2 = next_course.x2 + x + beginIndex;

            // Each pair lowers its larger value by one and leaves equal values alone: (5, 7)
            // becomes (5, 6) and (7, 5) becomes (6, 5).
            if (courseBefore1 > courseBefore2) courseBefore1--;
            if (courseBefore2 > courseBefore1) courseBefore2--;

            if (courseCur1 > courseCur2) courseCur1--;
            if (courseCur2 > courseCur1) courseCur2--;

            if (courseAfter1 > courseAfter2) courseAfter1--;
            if (courseAfter2 > courseAfter1) courseAfter2--;

            if (courseNext1 > courseNext2) courseNext1--;
            if (courseNext2 > courseNext1) courseNext2--;

            // ClipXY turns the unbounded column and course into a cell address. next is that
            // clipped cell plus the raw x1 difference to the next course, one row higher, and may
            // lie outside the grid; Before_Optimize clips it again before use.
            cur = octopusSet.ClipXY(courseCur1, courseIndex);
            next.x = cur.x + (courseAfter1 - courseCur1);
            next.y = cur.y + 1;

            Octopus curOctopus = octopusSet.GetOctopus(cur.x, cur.y);
            // Cell position is grid index times spacing; Optimize may shift posX and posY later.
            curOctopus.posX = cur.x * context.realDistX;
            curOctopus.posY = cur.y * context.realDistY;
            // Marks the cell occupied; Before_Optimize, Optimize and After_Optimize skip cells
            // without this flag.
            curOctopus.used = true;

            //	Straight Leg
            SLEG sleg = Instantiate(slegPrefab);
            // layer is the bar's draw-entry index from InitOctopusData; pile marking below
            // compares it with pileBarCount.
            sleg.Layer = layer;
            sleg.yarn = yarnInfo;
            sleg.isTransParent = info.transparent;
            sleg.link = next;
            sleg.ls = LEG_STATE.NORMAL_LEG;
            if (layer < pileBarCount)
            {
                sleg.isPile = true;
            }

            if (straight)   //	Fixed Sleg For Optional bars
            {
                sleg.slt1 = SLEG_TYPE.C_SLEG;
                sleg.slt2 = SLEG_TYPE.C_SLEG;
            }
            else
            {
                // Straight Leg
                if (cur_course.x1 > before.x2)
                {
                    sleg.slt1 = SLEG_TYPE.R_SLEG;
                }
                else if (cur_course.x1 < before.x2)
                {
                    sleg.slt1 = SLEG_TYPE.L_SLEG;
                }
                else
                {
                    if (isR)
                    {
                        sleg.slt1 = SLEG_TYPE.R_SLEG;
                    }
                    else
                    {
                        sleg.slt1 = SLEG_TYPE.L_SLEG;
                    }
                }
                // Exit type compares the next course's x1 with this course's x2 in the same way
                // and updates isR for the following course.
                if (after.x1 > cur_course.x2)
                {
                    sleg.slt2 = SLEG_TYPE.R_SLEG;
                    isR = true;
                }
                else if (after.x1 < cur_course.x2)
                {
                    sleg.slt2 = SLEG_TYPE.L_SLEG;
                    isR = false;
                }
                else
                {
                    if (isR)
                    {
                        sleg.slt2 = SLEG_TYPE.R_SLEG;
                    }
                    else
                    {
                        sleg.slt2 = SLEG_TYPE.L_SLEG;
                    }
                }
            }
            // The course's runin is copied as the element's ratio.
            sleg.ratio = cur_course.runin;

            // The SLEG becomes a child of its start cell's transform and is counted in
            // m_nSLegCount.
            curOctopus.ListOfSLeg.Add(sleg);
            sleg.transform.parent = curOctopus.transform;

            octopusSet.m_nSLegCount++;
        }
    }


    /// <summary>
    /// Builds a non-chain course whose following course is a chain: one head group and legs at the
    /// course's x2 end, linked up to where the chain continues. curX1 comes from x2 and curX2 from
    /// x1, the reverse of InitChainNormalAndNormal. Layer 0 gets a bottom leg. The final branch
    /// gives a raised top leg when every course in the chain run is raised; otherwise it gives a
    /// series of axis SLEGs, one per run of raised chain courses.
    /// </summary>
    private void InitChainNormalAndUpLinear(Project project, BarFace barFace, int layer, Bar curBar, int x, Threading info, int course_index, bool straight, bool isPile)
    {
        Yarn yarnInfo = null;
        if (info.yarnIndex >= 0 && info.yarnIndex < project.yarns.yarnList.Count)
            yarnInfo = project.yarns.yarnList[info.yarnIndex];

        Chainlink curChainlink = project.chainlinks.list_Chainlink[curBar.chainlink];
        OctopusSet octopusSet = GetOctopusSet(barFace);

        Course curCourse = curChainlink.GetCourseClamp(course_index);
        Course aftCourse = curChainlink.GetCourseClamp(course_index + 1);
        Course next_course = curCourse;
        bool isFrontBar = true;

        if (barFace == BarFace.FaceBack) isFrontBar = false;

        int nHeight = 0;

        int beginIndex = curBar.xStart;


        // x2 feeds curX1 and x1 feeds curX2; the larger of the two is then lowered by one, as in
        // the other builders.
        int curX1 = curCourse.x2 + x + beginIndex;
        int curX2 = curCourse.x1 + x + beginIndex;

        if (curX1 > curX2) curX1 -= 1;
        if (curX2 > curX1) curX2 -= 1;

        // Counts courses up to the next chain course, capped at nHeight. When called from
        // InitOctopusData, the course after course_index is already a chain, so the loop stops at
        // courseLength 1 and next_course is that course. With nHeight of 1 the loop does not run
        // and next_course stays curCourse.
        int courseLength = 1;

        for (; courseLength < context.nHeight; courseLength++)
        {
            next_course = curChainlink.GetCourseClamp(course_index + courseLength);

            if (next_course.x1 == next_course.x2)
            {
                break;
            }
        }

        // For a chain course x1 equals x2, so no lowering happens.
        int aftX2 = next_course.x1 + x + beginIndex;
        if (next_course.x1 > next_course.x2) aftX2 -= 1;


        //	Top Of Chainlink
        POINT cur = octopusSet.ClipXY(curX1, course_index);
        POINT next;
        // The link spans courseLength rows and the x distance from this course's end to the chain
        // column, measured from the clipped start cell.
        next.x = cur.x + (aftX2 - curX1);
        next.y = cur.y + courseLength;

        Octopus curOctopus = octopusSet.GetOctopus(cur.x, cur.y);
        curOctopus.posX = cur.x * context.realDistX;
        curOctopus.posY = cur.y * context.realDistY;

        // Pile layers record a key pair: this cell, and the next course's key from
        // GetNextOctopusKeyX with nextKeyY one course up, not clipped.
        if (layer < pileBarCount)
        {
            OctopusData data = new OctopusData();
            data.Layer = layer;
            data.curKeyX = cur.x;
            data.curKeyY = cur.y;

            int nextX = GetNextOctopusKeyX(aftCourse.x1, aftCourse.x2, x, curBar.xStart);
            int nextY = course_index + 1;

            data.nextKeyX = nextX;
            data.nextKeyY = nextY;

            curOctopus.datas.Add(data);
        }


        curOctopus.used = true;
        // hasHead may be cleared again in Before_Optimize when the cell above is unused.
        curOctopus.hasHead = true;

        // A shearing course gets COUNT_SHEARING heads numbered from 0; their other settings are
        // identical.
        if (curCourse.isShearing)
        {
            for (int i = 0; i < Common.COUNT_SHEARING; i++)
            {
                HEAD head = Instantiate(headPrefab);
                head.Layer = layer;
                head.isFront = isFrontBar;
                head.yarn = yarnInfo;
                head.isTransParent = info.transparent;
                head.ratio = curCourse.runin;
                head.isLoop = curCourse.isLoop;
                head.isShearing = curCourse.isShearing;
                head.shearing_Head_Number = i;

                if (layer < pileBarCount) head.isPile = true;

                // A course running right (x2 > x1) gives R_HEAD when the next course starts left
                // of x2, else O_HEAD. A course running left gives L_HEAD when the next course
                // starts right of x2, else O_HEAD. Every course reaching this builder from
                // InitOctopusData has x1 ≠ x2, so one branch always sets ht.
                if (curCourse.x2 > curCourse.x1)
                {
                    if (curCourse.x2 > aftCourse.x1) head.ht = HEAD_TYPE.R_HEAD;
                    else head.ht = HEAD_TYPE.O_HEAD;
                }
                else if (curCourse.x2 < curCourse.x1)
                {
                    if (curCourse.x2 < aftCourse.x1) head.ht = HEAD_TYPE.L_HEAD;
                    else head.ht = HEAD_TYPE.O_HEAD;
                }


                curOctopus.ListOfHead.Add(head);
                head.transform.parent = curOctopus.transform;

                octopusSet.m_nHeadCount++;
            }
        }
        else
        {
            HEAD head = Instantiate(headPrefab);
            head.Layer = layer;
            head.isFront = isFrontBar;
            head.yarn = yarnInfo;
            head.isTransParent = info.transparent;
            head.ratio = curCourse.runin;
            head.isLoop = curCourse.isLoop;
            head.isShearing = curCourse.isShearing;

            if (layer < pileBarCount) head.isPile = true;

            if (curCourse.x2 > curCourse.x1)
            {
                if (curCourse.x2 > aftCourse.x1) head.ht = HEAD_TYPE.R_HEAD;
                else head.ht = HEAD_TYPE.O_HEAD;
            }
            else if (curCourse.x2 < curCourse.x1)
            {
                if (curCourse.x2 < aftCourse.x1) head.ht = HEAD_TYPE.L_HEAD;
                else head.ht = HEAD_TYPE.O_HEAD;
            }

            curOctopus.ListOfHead.Add(head);
            head.transform.parent = curOctopus.transform;

            octopusSet.m_nHeadCount++;
        }

        // Bottom leg for the first layer; the FORCE variant is chosen from the next course's
        // isForce.
        if (layer == 0)
        {
            LEG leg = Instantiate(legPrefab);
            leg.Layer = layer;
            leg.yarn = yarnInfo;
            leg.isTransParent = info.transparent;
            leg.isTreated = false;
            // link goes courseLength rows up; Before_Optimize clips it and stores a matching MLEG
            // on that cell.
            leg.link = next;

            if (layer < pileBarCount)
            {
                leg.isPile = true;
            }
            bool isForce = aftCourse.isForce;
            if (isForce) leg.ls = LEG_STATE.BOTTOM_LEG_FORCE;
            else leg.ls = LEG_STATE.BOTTOM_LEG;

            // If the next course starts left of x2 the leg is RL, if right of x2 it is LR, and on
            // a tie the course direction decides: RR when running left (x2 < x1), LL otherwise.
            // The same rule recurs in every leg below.
            if (curCourse.x2 > aftCourse.x1)
            {
                leg.lt = LEG_TYPE.RL_LEG;
            }
            else if (curCourse.x2 < aftCourse.x1)
            {
                leg.lt = LEG_TYPE.LR_LEG;
            }
            else
            {
                if (curCourse.x2 < curCourse.x1)
                {
                    leg.lt = LEG_TYPE.RR_LEG;
                }
                else
                {
                    leg.lt = LEG_TYPE.LL_LEG;
                }

            }

            leg.ratio = curCourse.runin;

            curOctopus.ListOfLeg.Add(leg);
            leg.transform.parent = curOctopus.transform;

            octopusSet.m_nLegCount++;
        }
        else if (layer == nHeight - 1)
        {
            LEG leg = Instantiate(legPrefab);

            if (layer < pileBarCount)
            {
                leg.isPile = true;
            }

            leg.Layer = layer;
            leg.yarn = yarnInfo;
            leg.isTransParent = info.transparent;
            leg.isTreated = false;
            leg.link = next;

            bool isForce = aftCourse.isForce;
            if (isForce) leg.ls = LEG_STATE.TOP_LEG_FORCE;
            else
                leg.ls = LEG_STATE.TOP_LEG;

            if (curCourse.x2 > aftCourse.x1)
            {
                leg.lt = LEG_TYPE.RL_LEG;
            }
            else if (curCourse.x2 < aftCourse.x1)
            {
                leg.lt = LEG_TYPE.LR_LEG;
            }
            else
            {
                if (curCourse.x2 < curCourse.x1)
                {
                    leg.lt = LEG_TYPE.RR_LEG;
                }
                else
                {
                    leg.lt = LEG_TYPE.LL_LEG;
                }

            }

            leg.ratio = curCourse.runin;

            curOctopus.ListOfLeg.Add(leg);
            leg.transform.parent = curOctopus.transform;

            octopusSet.m_nLegCount++;
        }
        else
        {
            // Checks that every course strictly between course_index and course_index +
            // courseLength is raised; an empty range, as when courseLength is 1, leaves
            // completeRaise true.
            bool completeRaise = true;
            //	Check Raise After Course
            for (int i = course_index + 1; i < course_index + courseLength; i++)
            {
                Course _next = curChainlink.GetCourseClamp(i);
                if (!_next.isRaise)
                {
                    completeRaise = false;
                    break;
                }
            }

            if (completeRaise)
            {
                // Raised cells get a single top leg whose Layer is -4 instead of the bar's layer.
                curOctopus.bRaised = true;

                LEG leg = Instantiate(legPrefab);

                if (layer < pileBarCount)
                {
                    leg.isPile = true;
                }

                leg.Layer = -4;
                leg.yarn = yarnInfo;
                leg.isTransParent = info.transparent;
                leg.isTreated = false;
                leg.link = next;
                bool isForce = aftCourse.isForce;

                if (isForce) leg.ls = LEG_STATE.TOP_LEG_FORCE;
                else
                    leg.ls = LEG_STATE.TOP_LEG;

                if (curCourse.x2 > aftCourse.x1)
                {
                    leg.lt = LEG_TYPE.RL_LEG;
                }
                else if (curCourse.x2 < aftCourse.x1)
                {
                    leg.lt = LEG_TYPE.LR_LEG;
                }
                else
                {
                    if (curCourse.x2 < curCourse.x1)
                    {
                        leg.lt = LEG_TYPE.RR_LEG;
                    }
                    else
                    {
                        leg.lt = LEG_TYPE.LL_LEG;
                    }

                }

                leg.ratio = curCourse.runin;

                curOctopus.ListOfLeg.Add(leg);
                leg.transform.parent = curOctopus.transform;

                octopusSet.m_nLegCount++;
            }
            else
            {
                // Walks the chain from course_index. Each iteration places one axis SLEG spanning
                // a run of raised chain courses, then jumps past that run. The loop ends at the
                // first later course that is not a chain.
                for (int branch = 0; branch < context.nHeight; branch++)
                {
                    Course branch_course = curChainlink.GetCourseClamp(branch + course_index);
                    if (branch != 0 && branch_course.x1 != branch_course.x2)
                    {
                        break;
                    }

                    // requiredIndex advances while courses are raised chains, up to course_index +
                    // nHeight, and ends on the first course that breaks the run.
                    int requiredIndex = course_index + branch + 1;

                    for (; requiredIndex < course_index + context.nHeight; requiredIndex++)
                    {
                        Course _cur = curChainlink.GetCourseClamp(requiredIndex);
                        if (!_cur.isRaise || _cur.x1 != _cur.x2)
                        {
                            break;
                        }
                    }

                    // The four courses are the one before the branch, the branch course itself,
                    // the end of the run (requiredIndex) and the one after it.
                    Course branchBefore = curChainlink.GetCourseClamp(course_index + branch - 1);
                    Course branch_cur = curChainlink.GetCourseClamp(course_index + branch);
                    Course branch_aft = curChainlink.GetCourseClamp(requiredIndex);
                    Course branch_bef = curChainlink.GetCourseClamp(requiredIndex + 1);

                    // Columns again swap x1 and x2 across the pair names, and the larger value of
                    // each pair is lowered by one.
                    int branchBefX1 = branchBefore.x2 + x + curBar.xStart;
                    int branchBefX2 = branchBefore.x1 + x + curBar.xStart;
                    int branchCuX1 = branch_cur.x2 + x + curBar.xStart;
                    int branchCuX2 = branch_cur.x1 + x + curBar.xStart;
                    int branchAfX1 = branch_aft.x2 + x + curBar.xStart;
                    int branchAfX2 = branch_aft.x1 + x + curBar.xStart;
                    int branchBeX1 = branch_bef.x2 + x + curBar.xStart;
                    int branchBeX2 = branch_bef.x1 + x + curBar.xStart;

                    if (branchBefX2 > branchBefX1) branchBefX2 -= 1;
                    if (branchBefX1 > branchBefX2) branchBefX1 -= 1;

                    if (branchCuX1 > branchCuX2) branchCuX1 -= 1;
                    if (branchCuX2 > branchCuX1) branchCuX2 -= 1;

                    if (branchAfX1 > branchAfX2) branchAfX1 -= 1;
                    if (branchAfX2 > branchAfX1) branchAfX2 -= 1;

                    if (branchBeX1 > branchBeX2) branchBeX1 -= 1;
                    if (branchBeX2 > branchBeX1) branchBeX2 -= 1;

                    // The start cell comes from branch_cur.x1; the link spans the x change to the
                    // run end and the number of courses skipped.
                    POINT curPoint = octopusSet.ClipXY(branchCuX2, course_index + branch);
                    POINT nextPoint;
                    nextPoint.x = curPoint.x + (branchAfX2 - branchCuX2);
                    nextPoint.y = curPoint.y + requiredIndex - (course_index + branch);

                    Octopus curOctopus2 = octopusSet.GetOctopus(curPoint.x, curPoint.y);
                    curOctopus2.posX = curPoint.x * context.realDistX;
                    curOctopus2.posY = curPoint.y * context.realDistY;

                    if (layer < pileBarCount)
                    {
                        OctopusData data = new OctopusData();
                        data.Layer = layer;
                        data.curKeyX = curPoint.x;
                        data.curKeyY = curPoint.y;

                        // Keys here still use aftCourse and course_index + 1, the same as for the
                        // head cell above.
                        int nextX = GetNextOctopusKeyX(aftCourse.x1, aftCourse.x2, x, curBar.xStart);
                        int nextY = course_index + 1;

                        data.nextKeyX = nextX;
                        data.nextKeyY = nextY;

                        curOctopus2.datas.Add(data);
                    }


                    curOctopus2.used = true;

                    SLEG axis = Instantiate(slegPrefab);

                    if (layer < pileBarCount)
                    {
                        axis.isPile = true;
                    }

                    axis.Layer = layer;
                    axis.yarn = yarnInfo;
                    axis.isTransParent = info.transparent;
                    axis.link = nextPoint;

                    // A run of length one gives a normal leg; a longer run gives a top leg, forced
                    // when the first course after the branch has isForce.
                    if (requiredIndex == course_index + branch + 1)
                    {
                        axis.ls = LEG_STATE.NORMAL_LEG;
                    }
                    else
                    {
                        bool isForce = curChainlink.GetCourseClamp(course_index + branch + 1).isForce;
                        if (isForce) axis.ls = LEG_STATE.TOP_LEG_FORCE;
                        else axis.ls = LEG_STATE.TOP_LEG;
                    }

                    // Straight Leg
                    if (straight)
                    {
                        axis.slt1 = SLEG_TYPE.C_SLEG;
                        axis.slt2 = SLEG_TYPE.C_SLEG;
                    }
                    else
                    {
                        // isR is declared per branch, so a tie in the entry type always gives
                        // R_SLEG; the exit comparison works as in InitChainLinear.
                        bool isR = true;
                        if (branch_cur.x1 > branchBefore.x2)
                        {
                            axis.slt1 = SLEG_TYPE.R_SLEG;
                        }
                        else if (branch_cur.x1 < branchBefore.x2)
                        {
                            axis.slt1 = SLEG_TYPE.L_SLEG;
                        }
                        else
                        {
                            if (isR)
                            {
                                axis.slt1 = SLEG_TYPE.R_SLEG;
                            }
                            else
                            {
                                axis.slt1 = SLEG_TYPE.L_SLEG;
                            }
                        }

                        if (branch_aft.x1 > branch_cur.x2)
                        {
                            axis.slt2 = SLEG_TYPE.R_SLEG;
                            isR = true;
                        }
                        else if (branch_aft.x1 < branch_cur.x2)
                        {
                            axis.slt2 = SLEG_TYPE.L_SLEG;
                            isR = false;
                        }
                        else
                        {
                            if (isR)
                            {
                                axis.slt2 = SLEG_TYPE.R_SLEG;
                            }
                            else
                            {
                                axis.slt2 = SLEG_TYPE.L_SLEG;
                            }
                        }

                        // A non-chain course at either end overrides that end's type with LL_SLEG.
                        if (branch_cur.x2 != branch_cur.x1)
                        {
                            axis.slt1 = SLEG_TYPE.LL_SLEG;
                        }
                        if (branch_aft.x1 != branch_aft.x2)
                        {
                            axis.slt2 = SLEG_TYPE.LL_SLEG;
                        }

                    }

                    // Every axis uses the runin of the starting course, not that of its own branch
                    // course.
                    axis.ratio = curCourse.runin;

                    curOctopus2.ListOfSLeg.Add(axis);
                    axis.transform.parent = curOctopus2.transform;

                    octopusSet.m_nSLegCount++;

                    // Jumps ahead: with course_index 4 and requiredIndex 7, branch becomes 2 here
                    // and 3 after the loop increment, so the next branch starts at course 7, the
                    // course that ended the run.
                    branch = requiredIndex - course_index - 1;
                }
            }
        }
    }

    /// <summary>
    /// Create Straight-Course
    /// </summary>
    /// <param name="project"></param>
    /// <param name="barFace"></param>
    /// <param name="layer"></param>
    /// <param name="curBar"></param>
    /// <param name="x"></param>
    /// <param name="info"></param>
    /// <param name="course_index"></param>
    /// <param name="straight"></param>
    private void InitChainNormalAndNormal(Project project, BarFace barFace, int layer, Bar curBar, int x, Threading info,
        int course_index, bool straight, bool isPile)
    {
        // Builds a non-chain course followed by another non-chain course. The yarn crosses from x1
        // to x2 along one row, with a head and a leg in every cell it passes, and the cell at the
        // x2 end links up to the next course. With x = 0 and xStart = 0, course (2, 5) and next
        // course (5, 4): curX2 becomes 4, and cells 2 and 3 link sideways to 3 and 4. Cell 4 links
        // to x 4 one row up, because the next course's 5 is lowered to 4.
        Yarn yarnInfo = null;
        if (info.yarnIndex >= 0 && info.yarnIndex < project.yarns.yarnList.Count)
            yarnInfo = project.yarns.yarnList[info.yarnIndex];

        Chainlink curChainlink = project.chainlinks.list_Chainlink[curBar.chainlink];
        OctopusSet octopusSet = GetOctopusSet(barFace);

        Course curCourse = curChainlink.GetCourseClamp(course_index);
        Course aftCourse = curChainlink.GetCourseClamp(course_index + 1);

        int beginIndex = curBar.xStart;

        // Unlike InitChainNormalAndUpLinear, curX1 comes from x1 and curX2 from x2.
        int curX1 = curCourse.x1 + x + beginIndex;
        int curX2 = curCourse.x2 + x + beginIndex;

        bool isFrontBar = true;

        if (barFace == BarFace.FaceBack) isFrontBar = false;

        // Lowering is checked in the opposite order from the other builders, with the same result:
        // only the larger value drops by one.
        if (curX2 > curX1) curX2 -= 1;
        if (curX1 > curX2) curX1 -= 1;

        // Running right, each cell from curX1 up to curX2 - 1 links to the cell on its right in
        // the same row; the cell at curX2 is handled after both loops.
        if (curX2 > curX1)
        {
            for (int curr = curX1; curr < curX2; curr++)
            {
                // Each crossing cell is clipped separately, and nextPoint2 is its right neighbour
                // before any clipping.
                POINT curPoint = octopusSet.ClipXY(curr, course_index);
                POINT nextPoint2;
                nextPoint2.x = curPoint.x + 1;
                nextPoint2.y = curPoint.y;

                Octopus curOctopus2 = octopusSet.GetOctopus(curPoint.x, curPoint.y);
                curOctopus2.posX = curPoint.x * context.realDistX;
                curOctopus2.posY = curPoint.y * context.realDistY;

                // Pile keys use the next course's key whichever crossing cell this is.
                if (layer < pileBarCount)
                {
                    OctopusData data = new OctopusData();
                    data.Layer = layer;
                    data.curKeyX = curPoint.x;
                    data.curKeyY = curPoint.y;

                    int nextX = GetNextOctopusKeyX(aftCourse.x1, aftCourse.x2, x, curBar.xStart);
                    int nextY = course_index + 1;

                    data.nextKeyX = nextX;
                    data.nextKeyY = nextY;

                    curOctopus2.datas.Add(data);
                }

                // Every crossing cell carries a head.
                curOctopus2.used = true;
                curOctopus2.hasHead = true;

                if (curCourse.isShearing)
                {
                    for (int i = 0; i < Common.COUNT_SHEARING; i++)
                    {
                        HEAD head = Instantiate(headPrefab);
                        head.isFront = isFrontBar;
                        head.Layer = layer;
                        head.yarn = yarnInfo;
                        head.isTransParent = info.transparent;
                        head.ratio = curCourse.runin;
                        head.isLoop = curCourse.isLoop;
                        head.isShearing = curCourse.isShearing;
                        head.shearing_Head_Number = i;

                        if (layer < pileBarCount) head.isPile = true;

                        if (curCourse.x2 > curCourse.x1)
                        {
                            if (curCourse.x2 > aftCourse.x1) head.ht = HEAD_TYPE.R_HEAD;
                            else head.ht = HEAD_TYPE.O_HEAD;
                        }
                        else if (curCourse.x2 < curCourse.x1)
                        {
                            if (curCourse.x2 < aftCourse.x1) head.ht = HEAD_TYPE.L_HEAD;
                            else head.ht = HEAD_TYPE.O_HEAD;
                        }


                        curOctopus2.ListOfHead.Add(head);
                        head.transform.parent = curOctopus2.transform;

                        octopusSet.m_nHeadCount++;
                    }
                }
                else
                {
                    HEAD head = Instantiate(headPrefab);
                    head.isFront = isFrontBar;
                    head.Layer = layer;
                    head.yarn = yarnInfo;
                    head.isTransParent = info.transparent;
                    head.ratio = curCourse.runin;
                    head.isLoop = curCourse.isLoop;
                    head.isShearing = curCourse.isShearing;

                    if (layer < pileBarCount) head.isPile = true;

                    if (curCourse.x2 > curCourse.x1)
                    {
                        if (curCourse.x2 > aftCourse.x1) head.ht = HEAD_TYPE.R_HEAD;
                        else head.ht = HEAD_TYPE.O_HEAD;
                    }
                    else if (curCourse.x2 < curCourse.x1)
                    {
                        if (curCourse.x2 < aftCourse.x1) head.ht = HEAD_TYPE.L_HEAD;
                        else head.ht = HEAD_TYPE.O_HEAD;
                    }


                    curOctopus2.ListOfHead.Add(head);
                    head.transform.parent = curOctopus2.transform;

                    octopusSet.m_nHeadCount++;
                }

                //	Pile Leg
                if (TREATMENT.sideState != TREATMENT.TREATEMENT_SIDE.NONE && layer < pileBarCount)
                {
                    for (int i = 0; i < (yarnInfo != null ? yarnInfo.filaments : 1); i++)
                    {
                        LEG leg = Instantiate(legPrefab);
                        leg.isPile = true;
                        leg.Layer = layer;
                        leg.yarn = yarnInfo;
                        leg.isTransParent = info.transparent;
                        leg.isTreated = false;
                        leg.link = nextPoint2;
                        leg.ls = LEG_STATE.NORMAL_LEG;
                        leg.ratio = curCourse.runin;

                        if (curCourse.x2 > aftCourse.x1)
                            leg.lt = LEG_TYPE.RL_LEG;
                        else if (curCourse.x2 < aftCourse.x1)
                            leg.lt = LEG_TYPE.LR_LEG;
                        else
                        {
                            if (curCourse.x2 < curCourse.x1)
                                leg.lt = LEG_TYPE.RR_LEG;
                            else
                                leg.lt = LEG_TYPE.LL_LEG;
                        }

                        curOctopus2.ListOfLeg.Add(leg);
                        leg.transform.parent = curOctopus2.transform;

                        octopusSet.m_nLegCount++;
                    }
                }
                else
                {
                    // Otherwise a single leg is made, flagged pile only for pile layers.
                    LEG leg = Instantiate(legPrefab);

                    if (layer < pileBarCount)
                    {
                        leg.isPile = true;
                    }

                    leg.Layer = layer;
                    leg.yarn = yarnInfo;
                    leg.isTransParent = info.transparent;
                    leg.isTreated = false;
                    leg.link = nextPoint2;
                    leg.ls = LEG_STATE.NORMAL_LEG;
                    leg.ratio = curCourse.runin;

                    if (curCourse.x2 > aftCourse.x1) leg.lt = LEG_TYPE.RL_LEG;
                    else if (curCourse.x2 < aftCourse.x1) leg.lt = LEG_TYPE.LR_LEG;
                    else
                    {
                        if (curCourse.x2 < curCourse.x1) leg.lt = LEG_TYPE.RR_LEG;
                        else leg.lt = LEG_TYPE.LL_LEG;
                    }

                    curOctopus2.ListOfLeg.Add(leg);
                    leg.transform.parent = curOctopus2.transform;

                    octopusSet.m_nLegCount++;
                }
            }
        }
        else if (curX1 > curX2)
        {

            // Running left mirrors the loop above: from curX1 down to curX2 + 1, each cell links
            // to its left neighbour.
            for (int curr = curX1; curr > curX2; curr -= 1)
            {
                POINT curPoint = octopusSet.ClipXY(curr, course_index);
                POINT nextPoint2;
                nextPoint2.x = curPoint.x - 1;
                nextPoint2.y = curPoint.y;

                Octopus curOctopus2 = octopusSet.GetOctopus(curPoint.x, curPoint.y);
                curOctopus2.posX = curPoint.x * context.realDistX;
                curOctopus2.posY = curPoint.y * context.realDistY;

                if (layer < pileBarCount)
                {
                    OctopusData data = new OctopusData();
                    data.Layer = layer;
                    data.curKeyX = curPoint.x;
                    data.curKeyY = curPoint.y;

                    int nextX = GetNextOctopusKeyX(aftCourse.x1, aftCourse.x2, x, curBar.xStart);
                    int nextY = course_index + 1;

                    data.nextKeyX = nextX;
                    data.nextKeyY = nextY;

                    curOctopus2.datas.Add(data);
                }

                curOctopus2.used = true;
                curOctopus2.hasHead = true;

                if (curCourse.isShearing)
                {
                    for (int i = 0; i < Common.COUNT_SHEARING; i++)
                    {
                        HEAD head = Instantiate(headPrefab);
                        head.isFront = isFrontBar;
                        head.Layer = layer;
                        head.yarn = yarnInfo;
                        head.isTransParent = info.transparent;
                        head.ratio = curCourse.runin;
                        head.isLoop = curCourse.isLoop;
                        head.isShearing = curCourse.isShearing;
                        head.shearing_Head_Number = i;

                        if (layer < pileBarCount) head.isPile = true;

                        if (curCourse.x2 > curCourse.x1)
                        {
                            if (curCourse.x2 > aftCourse.x1) head.ht = HEAD_TYPE.R_HEAD;
                            else head.ht = HEAD_TYPE.O_HEAD;
                        }
                        else if (curCourse.x2 < curCourse.x1)
                        {
                            if (curCourse.x2 < aftCourse.x1) head.ht = HEAD_TYPE.L_HEAD;
                            else head.ht = HEAD_TYPE.O_HEAD;
                        }


                        curOctopus2.ListOfHead.Add(head);
                        head.transform.parent = curOctopus2.transform;

                        octopusSet.m_nHeadCount++;
                    }
                }
                else
                {
                    HEAD head = Instantiate(headPrefab);
                    head.isFront = isFrontBar;
                    head.Layer = layer;
                    head.yarn = yarnInfo;
                    head.isTransParent = info.transparent;
                    head.ratio = curCourse.runin;
                    head.isLoop = curCourse.isLoop;
                    head.isShearing = curCourse.isShearing;

                    if (layer < pileBarCount) head.isPile = true;

                    if (curCourse.x2 > curCourse.x1)
                    {
                        if (curCourse.x2 > aftCourse.x1) head.ht = HEAD_TYPE.R_HEAD;
                        else head.ht = HEAD_TYPE.O_HEAD;
                    }
                    else if (curCourse.x2 < curCourse.x1)
                    {
                        if (curCourse.x2 < aftCourse.x1) head.ht = HEAD_TYPE.L_HEAD;
                        else head.ht = HEAD_TYPE.O_HEAD;
                    }


                    curOctopus2.ListOfHead.Add(head);
                    head.transform.parent = curOctopus2.transform;

                    octopusSet.m_nHeadCount++;
                }

                //	Pile Leg
                if (TREATMENT.sideState != TREATMENT.TREATEMENT_SIDE.NONE && layer < pileBarCount)
                {
                    for (int i = 0; i < (yarnInfo != null ? yarnInfo.filaments : 1); i++)
                    {
                        LEG leg = Instantiate(legPrefab);
                        leg.isPile = true;
                        leg.Layer = layer;
                        leg.yarn = yarnInfo;
                        leg.isTransParent = info.transparent;
                        leg.isTreated = false;
                        leg.link = nextPoint2;
                        leg.ratio = curCourse.runin;
                        leg.ls = LEG_STATE.NORMAL_LEG;

                        if (curCourse.x2 > aftCourse.x1)
                            leg.lt = LEG_TYPE.RL_LEG;
                        else if (curCourse.x2 < aftCourse.x1)
                            leg.lt = LEG_TYPE.LR_LEG;
                        else
                        {
                            if (curCourse.x2 < curCourse.x1)
                                leg.lt = LEG_TYPE.RR_LEG;
                            else
                                leg.lt = LEG_TYPE.LL_LEG;
                        }

                        curOctopus2.ListOfLeg.Add(leg);
                        leg.transform.parent = curOctopus2.transform;

                        octopusSet.m_nLegCount++;
                    }
                }
                else
                {
                    LEG leg = Instantiate(legPrefab);

                    if (layer < pileBarCount)
                    {
                        leg.isPile = true;
                    }

                    leg.Layer = layer;
                    leg.yarn = yarnInfo;
                    leg.isTransParent = info.transparent;
                    leg.isTreated = false;
                    leg.link = nextPoint2;
                    leg.ratio = curCourse.runin;
                    leg.ls = LEG_STATE.NORMAL_LEG;

                    if (curCourse.x2 > aftCourse.x1) leg.lt = LEG_TYPE.RL_LEG;
                    else if (curCourse.x2 < aftCourse.x1) leg.lt = LEG_TYPE.LR_LEG;
                    else
                    {
                        if (curCourse.x2 < curCourse.x1) leg.lt = LEG_TYPE.RR_LEG;
                        else leg.lt = LEG_TYPE.LL_LEG;
                    }

                    curOctopus2.ListOfLeg.Add(leg);
                    leg.transform.parent = curOctopus2.transform;

                    octopusSet.m_nLegCount++;
                }
            }

        }

        // The next course's x1, lowered by one when it is the larger of its pair, gives the upward
        // link target.
        int cur1 = aftCourse.x1 + x + curBar.xStart;
        int cur2 = aftCourse.x2 + x + curBar.xStart;

        if (cur1 > cur2) cur1 -= 1;
        if (cur2 > cur1) cur2 -= 1;

        // The end cell sits at curX2, this course's lowered x2. If x1 and x2 become equal after
        // lowering, for example (2, 3), neither loop ran and this is the only cell.
        POINT curPoint1 = octopusSet.ClipXY(curX2, course_index);
        POINT nextPoint;
        // nextPoint is measured from the clipped end cell and lies one row up.
        nextPoint.x = curPoint1.x + (cur1 - curX2);
        nextPoint.y = curPoint1.y + 1;

        Octopus curOctopus1 = octopusSet.GetOctopus(curPoint1.x, curPoint1.y);
        curOctopus1.posX = curPoint1.x * context.realDistX;
        curOctopus1.posY = curPoint1.y * context.realDistY;

        if (layer < pileBarCount)
        {
            OctopusData data = new OctopusData();
            data.Layer = layer;
            data.curKeyX = curPoint1.x;
            data.curKeyY = curPoint1.y;

            int nextX = GetNextOctopusKeyX(aftCourse.x1, aftCourse.x2, x, curBar.xStart);
            int nextY = course_index + 1;

            data.nextKeyX = nextX;
            data.nextKeyY = nextY;

            curOctopus1.datas.Add(data);
        }


        curOctopus1.used = true;
        curOctopus1.hasHead = true;

        if (curCourse.isShearing)
        {
            for (int i = 0; i < Common.COUNT_SHEARING; i++)
            {
                HEAD head = Instantiate(headPrefab);
                head.isFront = isFrontBar;
                head.Layer = layer;
                head.isTransParent = info.transparent;
                head.ratio = curCourse.runin;
                head.yarn = yarnInfo;
                head.isLoop = curCourse.isLoop;
                head.isShearing = curCourse.isShearing;
                head.shearing_Head_Number = i;

                if (layer < pileBarCount) head.isPile = true;

                if (curCourse.x2 > curCourse.x1)
                {
                    if (curCourse.x2 > aftCourse.x1) head.ht = HEAD_TYPE.R_HEAD;
                    else head.ht = HEAD_TYPE.O_HEAD;
                }
                else if (curCourse.x2 < curCourse.x1)
                {
                    if (curCourse.x2 < aftCourse.x1) head.ht = HEAD_TYPE.L_HEAD;
                    else head.ht = HEAD_TYPE.O_HEAD;
                }


                curOctopus1.ListOfHead.Add(head);
                head.transform.parent = curOctopus1.transform;

                octopusSet.m_nHeadCount++;
            }
        }
        else
        {
            HEAD head = Instantiate(headPrefab);
            head.isFront = isFrontBar;
            head.Layer = layer;
            head.isTransParent = info.transparent;
            head.ratio = curCourse.runin;
            head.yarn = yarnInfo;
            head.isLoop = curCourse.isLoop;
            head.isShearing = curCourse.isShearing;

            if (layer < pileBarCount) head.isPile = true;

            if (curCourse.x2 > curCourse.x1)
            {
                if (curCourse.x2 > aftCourse.x1) head.ht = HEAD_TYPE.R_HEAD;
                else head.ht = HEAD_TYPE.O_HEAD;
            }
            else if (curCourse.x2 < curCourse.x1)
            {
                if (curCourse.x2 < aftCourse.x1) head.ht = HEAD_TYPE.L_HEAD;
                else head.ht = HEAD_TYPE.O_HEAD;
            }


            curOctopus1.ListOfHead.Add(head);
            head.transform.parent = curOctopus1.transform;

            octopusSet.m_nHeadCount++;
        }

        // The same treatment rule as in the crossing cells applies here, linking to nextPoint.
        if (TREATMENT.sideState != TREATMENT.TREATEMENT_SIDE.NONE && layer < pileBarCount)
        {
            for (int i = 0; i < (yarnInfo != null ? yarnInfo.filaments : 1); i++)
            {
                LEG leg = Instantiate(legPrefab);
                if (layer < pileBarCount)
                {
                    leg.isPile = true;
                }
                leg.Layer = layer;
                leg.yarn = yarnInfo;
                leg.isTransParent = info.transparent;
                leg.ratio = curCourse.runin;
                leg.isTreated = false;
                leg.link = nextPoint;
                leg.ls = LEG_STATE.NORMAL_LEG;

                if (curCourse.x2 > aftCourse.x1) leg.lt = LEG_TYPE.RL_LEG;
                else if (curCourse.x2 < aftCourse.x1) leg.lt = LEG_TYPE.LR_LEG;
                else
                {
                    if (curCourse.x2 < curCourse.x1) leg.lt = LEG_TYPE.RR_LEG;
                    else leg.lt = LEG_TYPE.LL_LEG;
                }

                curOctopus1.ListOfLeg.Add(leg);
                leg.transform.parent = curOctopus1.transform;

                octopusSet.m_nLegCount++;
            }
        }
        else
        {
            LEG leg = Instantiate(legPrefab);

            if (layer < pileBarCount)
            {
                leg.isPile = true;
            }

            leg.Layer = layer;
            leg.yarn = yarnInfo;
            leg.isTransParent = info.transparent;
            leg.ratio = curCourse.runin;
            leg.isTreated = false;
            leg.link = nextPoint;
            leg.ls = LEG_STATE.NORMAL_LEG;

            if (curCourse.x2 > aftCourse.x1) leg.lt = LEG_TYPE.RL_LEG;
            else if (curCourse.x2 < aftCourse.x1) leg.lt = LEG_TYPE.LR_LEG;
            else
            {
                if (curCourse.x2 < curCourse.x1) leg.lt = LEG_TYPE.RR_LEG;
                else leg.lt = LEG_TYPE.LL_LEG;
            }

            curOctopus1.ListOfLeg.Add(leg);
            leg.transform.parent = curOctopus1.transform;

            octopusSet.m_nLegCount++;
        }
    }

    /// <summary>
    /// Returns the x2-based column of a course for key data: x2 + x + xStart, lowered by one when
    /// it exceeds x1 + x + xStart. For example, x1 = 3, x2 = 6, x = 0 and xStart = 0 give 5; the
    /// result is not clipped.
    /// </summary>
    private int GetNextOctopusKeyX(int x1, int x2, int x, int xStart)
    {
        int curX1 = x2 + x + xStart;
        int curX2 = x1 + x + xStart;

        if (curX1 > curX2) curX1 -= 1;
        if (curX2 > curX1) curX2 -= 1;

        return curX1;
    }

    /// <summary>
    /// Runs Before_Optimize, then optionally relaxes the cells' X positions (and Y with
    /// span_effect), then After_Optimize, all on one face's set.
    /// </summary>
    private void Optimize(BarFace barFace)
    {
        Before_Optimize(barFace);

        OctopusSet octopusSet = GetOctopusSet(barFace);
        int curWidth = context.arrWidth[(int)barFace];
        int curHeight = context.nHeight;

        if (optimization)
        {
            // The grid is swept 32 times in row-major order: i runs to width × height × 32, with x
            // = i % width and y = (i / width) % height. A 10 × 5 grid gives 1600 visits, 32 per
            // cell.
            int constant = 32;

            for (int i = 0; i < curWidth * curHeight * constant; i++)
            {
                int x = i % curWidth;
                int y = (i / curWidth) % curHeight;

                Octopus c = octopusSet.GetOctopus(x, y);
                if (!c.used) continue;


                // Finds the nearest used cell to the right within curWidth steps, together with
                // its real X; r is reset to null on each miss, so it stays null when none is
                // found.
                Octopus r = null;
                float rx = 0;
                for (int k = 1; k <= curWidth; k++)
                {
                    r = octopusSet.GetOctopus(x + k, y);
                    if (r.used)
                    {
                        rx = octopusSet.FindRealPosX(r, x + k);
                        break;
                    }
                    r = null;
                }

                // Finds the nearest used cell to the left in the same way, together with its real
                // X.
                Octopus l = null;
                float lx = 0;
                for (int k = 1; k <= curWidth; k++)
                {
                    l = octopusSet.GetOctopus(x - k, y);
                    if (l.used)
                    {
                        lx = octopusSet.FindRealPosX(l, x - k);
                        break;
                    }
                    l = null;
                }

                float mid = octopusSet.FindMidPoint_X(c, x, y, project.guidebar);

                // With span_effect, posY is shifted so the cell's real Y equals FindMidPoint_Y.
                if (context.span_effect)
                {
                    float my = octopusSet.FindMidPoint_Y(c, x, y, project.guidebar);

                    c.posY += my - octopusSet.FindRealPosY(c, y);
                }

                // c.used is already true here, so mu is 1 and the branches depend only on which
                // neighbours were found.
                int lu = 0;
                int ml = 0;
                int mu = 0;
                if (r != null && r.used) lu += 1;
                if (l != null && l.used) ml += 1;
                if (c.used) mu += 1;

                // Target X is mid with both neighbours, the larger of lx and mid with only a right
                // neighbour, the smaller of rx and mid with only a left one, and mid with none.
                // posX is shifted by the target minus the current real X.
                if (mu == 1 && lu == 1 && ml == 1)
                {
                    c.posX += mid - octopusSet.FindRealPosX(c, x);
                }
                else if (mu == 1 && lu == 1)
                {
                    if (lx > mid)
                        c.posX += lx - octopusSet.FindRealPosX(c, x);
                    else
                        c.posX += mid - octopusSet.FindRealPosX(c, x);
                }
                else if (mu == 1 && ml == 1)
                {
                    if (rx < mid)
                        c.posX += rx - octopusSet.FindRealPosX(c, x);
                    else
                        c.posX += mid - octopusSet.FindRealPosX(c, x);
                }
                else
                {
                    c.posX += mid - octopusSet.FindRealPosX(c, x);
                }
            }

        }

        After_Optimize(barFace);
    }

    /// <summary>
    /// Prepares a face's set after building. It clears heads on cells with no used cell above, then
    /// records every LEG and SLEG link as MLEG entries on the cells they connect.
    /// </summary>
    private void Before_Optimize(BarFace barFace)
    {
        int curWidth = context.arrWidth[(int)barFace];
        int curHeight = context.nHeight;
        OctopusSet octopusSet = GetOctopusSet(barFace);

        for (int x = 0; x < curWidth; x++)
        {
            for (int y = 0; y < curHeight; y++)
            {
                Octopus curOctopus = octopusSet.GetOctopus(x, y);

                if (!curOctopus.used) continue;

                // A used cell whose upper neighbour is unused loses hasHead, and its heads are
                // subtracted from m_nHeadCount; the HEAD objects stay in ListOfHead.
                Octopus nextOctopus = octopusSet.GetOctopus(x, y + 1);
                if (!nextOctopus.used)
                {
                    curOctopus.hasHead = false;
                    octopusSet.m_nHeadCount -= curOctopus.ListOfHead.Count;
                }
            }
        }


        for (int x = 0; x < curWidth; x++)
        {
            for (int y = 0; y < curHeight; y++)
            {
                Octopus curOctopus = octopusSet.GetOctopus(x, y);

                if (!curOctopus.used) continue;

                // Each LEG adds an MLEG to its target cell, pointing back at (x, y) shifted by the
                // same offset ClipXY applied to the target. If ClipXY maps link x 12 to 2, the
                // offset is -10 and the MLEG's link x is x - 10.
                for (int i = 0; i < curOctopus.ListOfLeg.Count; i++)
                {
                    LEG curLeg = curOctopus.ListOfLeg[i];

                    if (curLeg.ls == LEG_STATE.NO_LEG) continue;

                    POINT clipedPoint = octopusSet.ClipXY(curLeg.link.x, curLeg.link.y);

                    Octopus clipedOctopus = octopusSet.GetOctopus(clipedPoint.x, clipedPoint.y);

                    MLEG m = new MLEG();

                    m.yarn = curLeg.yarn;
                    m.ls = curLeg.ls;
                    m.ratio = curLeg.ratio;

                    m.link.x = x + clipedPoint.x - curLeg.link.x;
                    m.link.y = y + clipedPoint.y - curLeg.link.y;
                    clipedOctopus.ListOfMLeg.Add(m);

                    octopusSet.m_nMLegCount++;
                }

            }
        }

        for (int x = 0; x < curWidth; x++)
        {
            for (int y = 0; y < curHeight; y++)
            {
                Octopus curOctopus = octopusSet.GetOctopus(x, y);

                if (!curOctopus.used) continue;

                // Straight legs with a C_SLEG end get no MLEG entries; each other leg gets one at
                // each end, linking to the opposite end.
                for (int i = 0; i < curOctopus.ListOfSLeg.Count; i++)
                {
                    Octopus chainlinkOctopus = null;
                    Octopus bottomOctopus = null;

                    POINT chainlinkPoint, bottomPoint;

                    SLEG curSLeg = curOctopus.ListOfSLeg[i];

                    if (curSLeg.ls == LEG_STATE.NO_LEG) continue;

                    if (curSLeg.slt1 == SLEG_TYPE.C_SLEG || curSLeg.slt2 == SLEG_TYPE.C_SLEG) continue;

                    // The upper end moves one cell left when slt1 is R_SLEG or slt2 is RR_SLEG;
                    // the lower end moves one left of the link when slt2 is R_SLEG or RR_SLEG.
                    if ((curSLeg.slt1 == SLEG_TYPE.R_SLEG) || (curSLeg.slt2 == SLEG_TYPE.RR_SLEG))
                    {
                        chainlinkOctopus = octopusSet.GetOctopus(x - 1, y);
                        chainlinkPoint.x = x - 1;
                        chainlinkPoint.y = y;
                    }
                    else
                    {
                        chainlinkOctopus = curOctopus;
                        chainlinkPoint.x = x;
                        chainlinkPoint.y = y;
                    }

                    if ((curSLeg.slt2 == SLEG_TYPE.R_SLEG) || (curSLeg.slt2 == SLEG_TYPE.RR_SLEG))
                    {
                        POINT clipedPoint = octopusSet.ClipXY((curSLeg.link.x - 1), curSLeg.link.y);

                        bottomOctopus = octopusSet.GetOctopus(clipedPoint);
                        bottomPoint.x = curSLeg.link.x - 1;
                        bottomPoint.y = curSLeg.link.y;
                    }
                    else
                    {
                        POINT clipedPoint = octopusSet.ClipXY(curSLeg.link.x, curSLeg.link.y);
                        bottomOctopus = octopusSet.GetOctopus(clipedPoint);
                        bottomPoint.x = curSLeg.link.x;
                        bottomPoint.y = curSLeg.link.y;
                    }

                    MLEG m = new MLEG();
                    POINT clipedChainlinkPoint = octopusSet.ClipXY(chainlinkPoint.x, chainlinkPoint.y);

                    m.yarn = curSLeg.yarn;
                    // Each stored link is the opposite end shifted by the clip offset of the cell
                    // it is stored on, as in the LEG pass.
                    m.link.x = bottomPoint.x + clipedChainlinkPoint.x - chainlinkPoint.x;
                    m.link.y = bottomPoint.y + clipedChainlinkPoint.y - chainlinkPoint.y;
                    m.ls = curSLeg.ls;
                    m.ratio = curSLeg.ratio;

                    chainlinkOctopus.ListOfMLeg.Add(m);
                    octopusSet.m_nMLegCount++;

                    POINT clipedBottomPoint = octopusSet.ClipXY(bottomPoint.x, bottomPoint.y);

                    m.link.x = chainlinkPoint.x + clipedBottomPoint.x - bottomPoint.x;
                    m.link.y = chainlinkPoint.y + clipedBottomPoint.y - bottomPoint.y;

                    bottomOctopus.ListOfMLeg.Add(m);
                    octopusSet.m_nMLegCount++;
                }
            }
        }
    }

    /// <summary>
    /// Derives head_wideness for each used cell whose upper neighbour is also used, from the slope
    /// between the two cells and the head types above.
    /// </summary>
    private void After_Optimize(BarFace barFace)
    {
        int curWidth = context.arrWidth[(int)barFace];
        int curHeight = context.nHeight;
        OctopusSet octopusSet = GetOctopusSet(barFace);

        for (int x = 0; x < curWidth; x++)
        {
            for (int y = 0; y < curHeight; y++)
            {

                Octopus curOctopus = octopusSet.GetOctopus(x, y);
                Octopus nextOctopus = octopusSet.GetOctopus(x, y + 1);
                if (!curOctopus.used || !nextOctopus.used)
                    continue;

                // Width compares both cells' real X at column x; height compares rows y and y + 1.
                // Width 0 gives about π/2, otherwise atan(height / width); both inputs are
                // non-negative, so the angle lies in [0, π/2].
                float width = Mathf.Abs(octopusSet.FindRealPosX(curOctopus, x) - octopusSet.FindRealPosX(nextOctopus, x));
                float height = Mathf.Abs(octopusSet.FindRealPosY(curOctopus, y) - octopusSet.FindRealPosY(nextOctopus, y + 1));
                float angle = 0;

                if (width == 0)
                {
                    angle = 1.570795f;
                }
                else
                {
                    angle = Mathf.Atan(height / width);
                }


                if (angle < 0) angle *= -1;

                // O_HEAD adds 1 to headCount, L_HEAD adds 2 and R_HEAD adds nothing.
                int headCount = 0;
                for (int i = 0; i < nextOctopus.ListOfHead.Count; i++)
                {
                    HEAD head = nextOctopus.ListOfHead[i];
                    if (head.ht == HEAD_TYPE.O_HEAD) ++headCount;
                    else if (head.ht == HEAD_TYPE.L_HEAD) headCount += 2;
                }

                if (curOctopus.hasHead)
                {
                    if (nextOctopus.ListOfHead.Count > 0)
                    {
                        // With n heads above, the base value (2n - headCount) × headCount / n² is
                        // 1 at headCount = n and 0 at 0 or 2n. It is averaged with angle / (π/2)
                        // and then halved. One O_HEAD at angle π/4 gives (0.5 × 1 + 0.5 × 0.5) ×
                        // 0.5 = 0.375.
                        curOctopus.head_wideness = (nextOctopus.ListOfHead.Count * 2 - headCount) * headCount / Mathf.Pow(nextOctopus.ListOfHead.Count, 2);
                        curOctopus.head_wideness = 0.5f * curOctopus.head_wideness + 0.5f * (angle / 1.570795f);
                        curOctopus.head_wideness *= 0.5f;
                    }
                    else curOctopus.head_wideness = 0;
                }

                // Clamped to [0, 1] for every visited cell, including cells without hasHead, whose
                // value is not written above.
                if (curOctopus.head_wideness < 0) curOctopus.head_wideness = 0;
                else if (curOctopus.head_wideness > 1) curOctopus.head_wideness = 1.0f;


            }
        }
    }

    /// <summary>
    /// Draws each built face with its own SimulationRender: front for Tricot, front and back for
    /// DoubleRaschel, and back plus a textured jacquard object for Jacquard.
    /// </summary>
    private void Render()
    {
        ProjectType _curProj = project.environment.type;
        if (_curProj == ProjectType.ProjectTricot)
        {
            SimulationRender render = new SimulationRender();
            render.Draw(frontOctopusSet, context, BarFace.FaceFront);
        }
        else if (_curProj == ProjectType.ProjectDoubleRaschel)
        {
            SimulationRender render = new SimulationRender();
            render.Draw(frontOctopusSet, context, BarFace.FaceFront);

            SimulationRender backRender = new SimulationRender();
            backRender.Draw(backOctopusSet, context, BarFace.FaceBack);

        }
        else if (_curProj == ProjectType.ProjectJacquard)
        {
            SimulationRender renderer = new SimulationRender();
            renderer.Draw(backOctopusSet, context, BarFace.FaceBack);

            GameObject jac = Instantiate(jacquard);
            jac.GetComponent<MeshRenderer>().material.mainTexture = (Texture2D)Resources.Load("1");

            // Width matches the back grid, spacing × needle count × 0.01, the same scale used to
            // center the parent in StartSimulation.
            float _width = context.realDistX * context.arrWidth[(int)BarFace.FaceBack] * 0.01f;
            float _height = context.realDistY * project.environment.course * 0.01f * 6;    //     mm -> cm

            jac.transform.localScale = new Vector3(_width, _height, 1);
            // Placed at the parent's world position, the grid center, before parenting; assigning
            // transform.parent keeps that world position.
            jac.transform.position = octopusSetParent.transform.position;
            jac.transform.parent = octopusSetParent.transform;

        }
    }

    private void LoadData(string fileName)
    {
        // ref lets DataManager assign a new Project to the field.
        DataManager.LoadData(ref project, fileName);
    }



    /// <summary>
    /// Shows or hides every LEG and SLEG flagged isPile in both sets by toggling its GameObject;
    /// heads and non-pile elements are untouched.
    /// </summary>
    public void Show_PileLeg(bool isShow)
    {
        for (int i = 0; i < frontOctopusSet.octopusList.Count; i++)
        {
            Octopus oct = frontOctopusSet.octopusList[i];

            for (int j = 0; j < oct.ListOfLeg.Count; j++)
            {
                if (oct.ListOfLeg[j].isPile) oct.ListOfLeg[j].gameObject.SetActive(isShow);
            }

            for (int j = 0; j < oct.ListOfSLeg.Count; j++)
            {
                if (oct.ListOfSLeg[j].isPile) oct.ListOfSLeg[j].gameObject.SetActive(isShow);
            }
        }

        for (int i = 0; i < backOctopusSet.octopusList.Count; i++)
        {
            Octopus oct = backOctopusSet.octopusList[i];

            for (int j = 0; j < oct.ListOfLeg.Count; j++)
            {
                if (oct.ListOfLeg[j].isPile) oct.ListOfLeg[j].gameObject.SetActive(isShow);
            }

            for (int j = 0; j < oct.ListOfSLeg.Count; j++)
            {
                if (oct.ListOfSLeg[j].isPile) oct.ListOfSLeg[j].gameObject.SetActive(isShow);
            }
        }
    }

    /// <summary>
    /// Clears the guide bar data in project and both sets; context and the bar counts keep their
    /// values until the next StartSimulation.
    /// </summary>
    public void Clear()
    {
        project.guidebar.Clear();
        frontOctopusSet.Clear();
        backOctopusSet.Clear();
    }
}
