/*
 * Runs the camera, view modes and yarn visibility for a double raschel simulation panel, and keeps
 * its input fields in step with shared simulation settings. Initialize seeds the camera and fields
 * once. Updated then runs each frame: it applies scroll and any field text that parses, then calls
 * Zoom, MoveCamera and ShortKey in that order. The is2D flag chooses between orthographic zoom and
 * a forward dolly, and it gates the 3D-only keys and the orbit. curState decides whether a mode
 * switch must rebuild the simulation, and every rebuild calls Clear, Set_RepeatCount and
 * StartSimulation in that order.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UI_DoubleRaschel : UIParent
{
    /// <summary>
    /// View states for the panel. Within this class only the Load_ coroutines assign curState.
    /// Initialize reads it to pick a camera setup, and Load_2D and Load_3D rebuild the simulation
    /// only when leaving FABRIC or ONE_REPEAT.
    /// </summary>
    public enum MODE
    {
        DEMENTION_2,
        DEMENTION_3,
        FABRIC,
        ONE_REPEAT
    }

    /// <summary>
    /// Yarn toggles by index: 0 drives Click_Front, 1 drives Click_Back and 2 drives Click_Pile.
    /// Initialize indexes 0 to 2 directly, so the array needs at least three entries.
    /// </summary>
    [SerializeField] private Toggle[]   toggle_Yarn;
    /// <summary>
    /// View-mode toggles by index: 0 gates Set_2D, 1 gates Set_3D and 2 gates Set_OneLoop.
    /// </summary>
    [SerializeField] private Toggle[]   toggle_ShowMode;

    [Header("[Fabric]")]
    [SerializeField] private Toggle     toggle_Fabric;
    /// <summary>
    /// Read only by Check_Fabric, and only while toggle_Fabric is on. Initialize fills them from
    /// the counts in DoubleRaschel.Common.
    /// </summary>
    [SerializeField] private InputField repeat_X;
    [SerializeField] private InputField repeat_Y;
    /// <summary>
    /// width, cpc and fuzz are parsed every frame in Updated and written straight into the project,
    /// so an edit takes effect as soon as its text parses.
    /// </summary>
    [SerializeField] private InputField width;
    [SerializeField] private InputField cpc;
    [SerializeField] private InputField fuzz;
    /// <summary>
    /// Read by Check_Optimize and copied into simulation.optimization.
    /// </summary>
    [SerializeField] private Toggle     toggle_Optimize;
    /// <summary>
    /// Parsed every frame into DoubleRaschel.Common.PILE_HEIGHT. Text that fails to parse leaves
    /// the last value in place.
    /// </summary>
    [SerializeField] private InputField input_PileHeight;

    [SerializeField] private Toggle[]   toggle_Sides;

    /// <summary>
    /// Starts at DEMENTION_2, so the first Initialize takes the orthographic branch. The first
    /// switch to 2D or 3D also does not rebuild the simulation.
    /// </summary>
    private MODE curState = MODE.DEMENTION_2;
    /// <summary>
    /// Base camera x and y handed in by Initialize. Every camera reset in this class reuses them,
    /// except key 3 in ShortKey, which uses a fixed x.
    /// </summary>
    private Vector2 camPos;

    public override void Initialize(Vector2 camPos)
    {
        this.camPos = camPos;

        // Initialize sets the 2D zoom ceiling to 200 and Load_2D later sets it to 26. Zoom reads
        // whichever was stored last.
        maxZoomValue = 200;

        // ONE_REPEAT matches neither branch, so the camera, zoomValue and is2D keep whatever they
        // held before.
        if (curState == MODE.DEMENTION_2 || curState == MODE.FABRIC)
        {
            UIManager.uiMgr.mainCam.orthographic = true;
            UIManager.uiMgr.mainCam.transform.position = new Vector3(camPos.x, camPos.y, -10f);
            
            // With maxZoomValue 200 and zoomValue 0.5, Zoom computes an orthographic size of 200 -
            // (100 - 2) = 102.
            zoomValue = 0.5f;

            // is2D is set true only here and in Load_2D. It routes Zoom, MoveCamera and ShortKey
            // onto their 2D paths.
            is2D = true;
        }
        else if (curState == MODE.DEMENTION_3)
        {
            // Same perspective pose as Load_3D and key 1 in ShortKey: 100 units back on z, no
            // rotation, 35 degree field of view.
            UIManager.uiMgr.mainCam.transform.position = new Vector3(camPos.x, camPos.y, -100f);
            UIManager.uiMgr.mainCam.transform.rotation = Quaternion.Euler(Vector3.zero);
            UIManager.uiMgr.mainCam.orthographic = false;
            UIManager.uiMgr.mainCam.fieldOfView = 35f;
            
            // In 3D, Zoom ignores zoomValue and moves the camera instead, although Updated still
            // steps zoomValue on scroll.
            zoomValue = 0.0f;
        }
        
        // All three yarn toggles are switched on every time the panel initializes.
        toggle_Yarn[0].isOn = true;
        toggle_Yarn[1].isOn = true;
        toggle_Yarn[2].isOn = true;

        // The fields are filled from the current shared values. Until the user edits them, the
        // per-frame parse in Updated writes those same values back.
        repeat_X.text   = DoubleRaschel.Common.COUNT_REPEAT_X.ToString();
        repeat_Y.text   = DoubleRaschel.Common.COUNT_REPEAT_Y.ToString();
        width.text      = ProgramManager.mgr.simulation.project.environment.width.ToString();
        cpc.text        = ProgramManager.mgr.simulation.project.simulationInfo.fTexCPC.ToString();
        fuzz.text       = ProgramManager.mgr.simulation.project.simulationInfo.nFuzz.ToString();

        input_PileHeight.text = DoubleRaschel.Common.PILE_HEIGHT.ToString();

        UIManager.uiMgr.DebugMessage("DoubleRaschel loading complete!");
    }

    public override void Updated()
    {
        // Only scroll deltas of at least 1 in size count, so smaller fractional deltas are
        // ignored. Each step is 0.05. Growth stops once the value reaches 1.0, but the lower check
        // is >= 0, so one step down from 0.0 gives -0.05. With a max of 26, Zoom turns that into
        // 26 - (-1.3 - 2) = 29.3.
        if (Input.mouseScrollDelta.y >= 1.0f && zoomValue < 1.0f)
            zoomValue += 0.05f;
        else if (Input.mouseScrollDelta.y <= -1.0f && zoomValue >= 0.0f)
            zoomValue -= 0.05f;

        // Each field is parsed every frame. Empty or malformed text fails TryParse and leaves the
        // stored value unchanged, so half-typed input such as "-" has no effect.
        if (float.TryParse(width.text, out float fWidth))
            ProgramManager.mgr.simulation.project.environment.width = fWidth;
        if (float.TryParse(cpc.text, out float fCPC))
            ProgramManager.mgr.simulation.project.simulationInfo.fTexCPC = fCPC;

        if (int.TryParse(fuzz.text, out int nFuzz))
            ProgramManager.mgr.simulation.project.simulationInfo.nFuzz = nFuzz;

        if (int.TryParse(input_PileHeight.text, out int nPileHeight))
            DoubleRaschel.Common.PILE_HEIGHT = nPileHeight;

        // Zoom runs before ShortKey. In 3D, a shortcut's camera reset therefore overrides this
        // frame's dolly.
        Zoom();
        
        MoveCamera();

        ShortKey();
    }

    /// <summary>
    /// zoomValue is the 2D zoom fraction: 0.5 from Initialize, 0 from Load_2D. maxZoomValue scales
    /// that fraction into an orthographic size.
    /// </summary>
    private float zoomValue;
    private float maxZoomValue;
    public void Zoom()
    {
        if (is2D == true)
        {
            // max - (zoom * max - 2) equals max * (1 - zoom) + 2. A zoom of 1 gives 2 whatever the
            // max, and a zoom of 0 gives max + 2, which is 28 after Load_2D sets 26.
            UIManager.uiMgr.mainCam.orthographicSize = maxZoomValue - (zoomValue * maxZoomValue - 2.0f);
        }
        else
        {
            // In 3D each qualifying scroll moves the camera 5 world units along its own forward
            // axis, so the dolly follows any orbit rotation.
            if (Input.mouseScrollDelta.y >= 1.0f)
                UIManager.uiMgr.mainCam.transform.Translate(UIManager.uiMgr.mainCam.transform.forward * 5f, Space.World);
            else if (Input.mouseScrollDelta.y <= -1.0f)
                UIManager.uiMgr.mainCam.transform.Translate(UIManager.uiMgr.mainCam.transform.forward * -5f, Space.World);
        }
    }

    /// <summary>
    /// originTouchPos is the mouse position at the press, and the pan re-reads it every frame.
    /// originObjRot is the camera rotation when an orbit began.
    /// </summary>
    private Vector3 originTouchPos;
    private Quaternion originObjRot;
    /// <summary>
    /// bTouch marks a right-button orbit and bDrag a middle-button pan. Each stays set from its
    /// button's down event until its up event.
    /// </summary>
    private bool bTouch = false;
    private bool bDrag = false;
    /// <summary>
    /// Starts false. Initialize sets it true in the 2D and FABRIC branch, and after that only the
    /// Load_ coroutines change it.
    /// </summary>
    private bool is2D = false;

    /// <summary>
    /// Model that Q, E, W and S rotate. The number-key shortcuts and every Load_ coroutine reset it
    /// to no rotation.
    /// </summary>
    [SerializeField] private GameObject obj;
    public void MoveCamera()
    {
        if (is2D == false)
        {
            // The else-if chain lets only one key act per frame, in the order Q, E, W, S. Q and E
            // turn obj about its local up axis, W and S about its local right axis, at 80 degrees
            // per second scaled by frame time.
            if (Input.GetKey(KeyCode.Q))
            {
                obj.transform.Rotate(Vector3.up, -80f * Time.deltaTime);
            }
            else if (Input.GetKey(KeyCode.E))
            {
                obj.transform.Rotate(Vector3.up, 80f * Time.deltaTime);
            }
            else if (Input.GetKey(KeyCode.W))
            {
                obj.transform.Rotate(Vector3.right, 80f * Time.deltaTime);
            }
            else if (Input.GetKey(KeyCode.S))
            {
                obj.transform.Rotate(Vector3.right, -80f * Time.deltaTime);
            }
        }

        // A middle press starts a pan. Because of the else-if, a middle and a right press in the
        // same frame start only the pan. A right press is ignored in 2D, so no orbit starts there.
        if (Input.GetMouseButtonDown(2))
        {
            originTouchPos = Input.mousePosition;
            bDrag = true;
        }
        else if (Input.GetMouseButtonDown(1) && is2D == false)
        {
            originTouchPos = Input.mousePosition;
            // The start rotation is kept so the orbit is computed from the total mouse offset
            // since the press, not accumulated frame by frame.
            originObjRot = UIManager.uiMgr.mainCam.transform.rotation;
            bTouch = true;
        } 

        // Releases are checked apart from presses, so a release clears its flag even if the view
        // mode changed during the drag.
        if (Input.GetMouseButtonUp(1))
        {
            bTouch = false;
        }

        if (Input.GetMouseButtonUp(2))
        {
            bDrag = false;
        }

        if (bTouch == true)
        {
            // The orbit adds 0.1 degree per pixel of offset to the Euler angles saved at the
            // press. Moving 100 pixels right adds 10 degrees of yaw, and moving up lowers the x
            // angle. Mouse positions have a z of zero, so roll is left as it was.
            Vector3 dist = Input.mousePosition - originTouchPos;

            UIManager.uiMgr.mainCam.transform.rotation = Quaternion.Euler(
                new Vector3(originObjRot.eulerAngles.x - dist.y * 0.1f,
                            originObjRot.eulerAngles.y + dist.x * 0.1f,
                            originObjRot.eulerAngles.z - dist.z * 0.1f));
        }

        if (bDrag == true)
        {
            Vector3 dist = Input.mousePosition - originTouchPos;
            // Normalizing makes the pan one world unit per frame, opposite to the mouse's
            // direction, however far the mouse moved. A zero offset stays zero, so a still mouse
            // leaves the camera in place.
            dist.Normalize();

            // Moving along the camera's own right and up axes keeps the pan aligned with the
            // screen even after an orbit.
            UIManager.uiMgr.mainCam.transform.position += UIManager.uiMgr.mainCam.transform.right * -dist.x;
            UIManager.uiMgr.mainCam.transform.position += UIManager.uiMgr.mainCam.transform.up * -dist.y;

            // Resetting the origin each frame makes the next offset a per-frame change rather than
            // the total since the press.
            originTouchPos = Input.mousePosition;
        }
    }

    public void ShortKey()
    {
        // The number-key shortcuts act only in 3D. While a right-button orbit is held, the next
        // frame's MoveCamera overwrites their rotation from the saved start rotation.
        if (is2D == false)
        {
            // Key 1 gives the front view: z -100 looking along +z, the same pose Load_3D sets.
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                obj.transform.rotation = Quaternion.Euler(Vector3.zero);
                UIManager.uiMgr.mainCam.transform.position = new Vector3(camPos.x, camPos.y, -100f);
                UIManager.uiMgr.mainCam.transform.rotation = Quaternion.Euler(Vector3.zero);
            }

            // Key 2 mirrors key 1: 100 units on the other side, turned 180 degrees about y to look
            // along -z.
            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                obj.transform.rotation = Quaternion.Euler(Vector3.zero);
                UIManager.uiMgr.mainCam.transform.position = new Vector3(camPos.x, camPos.y, 100f);
                UIManager.uiMgr.mainCam.transform.rotation = Quaternion.Euler(Vector3.up * 180);
            }

            // Key 3 gives a side view. A 90 degree yaw faces +x, and the position uses fixed x
            // -180 and z 0 instead of camPos.x.
            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                obj.transform.rotation = Quaternion.Euler(Vector3.zero);
                UIManager.uiMgr.mainCam.transform.position = new Vector3(-180f, camPos.y, 0f);
                UIManager.uiMgr.mainCam.transform.rotation = Quaternion.Euler(Vector3.up * 90);
            }
        }
    }

    /// <summary>
    /// Each of these three callbacks starts its coroutine only when its own toggle is on. A call
    /// made while the toggle is off does nothing.
    /// </summary>
    public void Set_2D()
    {
        if (toggle_ShowMode[0].isOn == true)
            StartCoroutine(Load_2D());
    }

    public void Set_3D()
    {
        if (toggle_ShowMode[1].isOn == true)
            StartCoroutine(Load_3D());
    }

    public void Set_OneLoop()
    {
        if (toggle_ShowMode[2].isOn == true)
            StartCoroutine(Load_OneLoop());
    }

    public System.Collections.IEnumerator Load_2D()
    {
        UIManager.uiMgr.DebugMessage("Loading... Please wait");
        // The message is posted before the 0.3 second wait. The camera and simulation work below
        // therefore runs in a later frame, after the message can appear.
        yield return new WaitForSeconds(0.3f);

        UIManager.uiMgr.mainCam.orthographic = true;
        UIManager.uiMgr.mainCam.transform.position = new Vector3(camPos.x, camPos.y, -10f);
        UIManager.uiMgr.mainCam.transform.rotation = Quaternion.Euler(Vector3.zero);

        obj.transform.rotation = Quaternion.Euler(Vector3.zero);

        // zoomValue 0 with maxZoomValue 26 gives Zoom an orthographic size of 26 - (0 - 2) = 28.
        // The 26 replaces Initialize's 200 until Initialize runs again.
        zoomValue = 0.0f;
        maxZoomValue = 26f;

        // The simulation is rebuilt only when leaving FABRIC or ONE_REPEAT. Coming from
        // DEMENTION_3 keeps the current build and changes only the camera. The rebuild turns
        // one-loop mode off and uses a 1 x 1 repeat, whatever counts DoubleRaschel.Common holds.
        if (curState == MODE.FABRIC || curState == MODE.ONE_REPEAT)
        {
            ProgramManager.mgr.simulation.Clear();

            DoubleRaschel.Common.IS_ONE_LOOP = false;
            
            ProgramManager.mgr.simulation.context.Set_RepeatCount(1, 1);
            ProgramManager.mgr.simulation.StartSimulation();
        }

        // The state and is2D are set last, after the wait and any rebuild, so Updated keeps using
        // the old mode's paths until this point.
        curState = MODE.DEMENTION_2;
        is2D = true;
        
        UIManager.uiMgr.DebugMessage("2D Mode Loading complete!");
    }
    /// <summary>
    /// Same flow as Load_2D, with a perspective camera at z -100 and a 35 degree field of view.
    /// zoomValue and maxZoomValue are left alone because Zoom moves the camera in 3D.
    /// </summary>
    public System.Collections.IEnumerator Load_3D()
    {
        UIManager.uiMgr.DebugMessage("Loading... Please wait");
        yield return new WaitForSeconds(0.3f);

        UIManager.uiMgr.mainCam.transform.position = new Vector3(camPos.x, camPos.y, -100f);
        UIManager.uiMgr.mainCam.transform.rotation = Quaternion.Euler(Vector3.zero);
        UIManager.uiMgr.mainCam.orthographic = false;
        UIManager.uiMgr.mainCam.fieldOfView = 35f;

        obj.transform.rotation = Quaternion.Euler(Vector3.zero);

        // Same rebuild rule as Load_2D: only when leaving FABRIC or ONE_REPEAT, with one-loop mode
        // off and a 1 x 1 repeat.
        if (curState == MODE.FABRIC || curState == MODE.ONE_REPEAT)
        {
            ProgramManager.mgr.simulation.Clear();

            DoubleRaschel.Common.IS_ONE_LOOP = false;

            ProgramManager.mgr.simulation.context.Set_RepeatCount(1, 1);
            ProgramManager.mgr.simulation.StartSimulation();
        }

        curState = MODE.DEMENTION_3;
        is2D = false;

        UIManager.uiMgr.DebugMessage("3D Mode Loading complete!");
    }

    /// <summary>
    /// Uses a shorter 0.1 second wait. Unlike the other two loads it always rebuilds, setting
    /// IS_ONE_LOOP true between Clear and StartSimulation.
    /// </summary>
    public System.Collections.IEnumerator Load_OneLoop()
    {
        UIManager.uiMgr.DebugMessage("Loading... Please wait");
        yield return new WaitForSeconds(0.1f);

        UIManager.uiMgr.mainCam.transform.position = new Vector3(camPos.x, camPos.y, -100f);
        UIManager.uiMgr.mainCam.transform.rotation = Quaternion.Euler(Vector3.zero);
        UIManager.uiMgr.mainCam.orthographic = false;
        UIManager.uiMgr.mainCam.fieldOfView = 35f;

        obj.transform.rotation = Quaternion.Euler(Vector3.zero);

        ProgramManager.mgr.simulation.Clear();

        DoubleRaschel.Common.IS_ONE_LOOP = true;

        ProgramManager.mgr.simulation.context.Set_RepeatCount(1, 1);
        ProgramManager.mgr.simulation.StartSimulation();

        // is2D is false, so the 3D zoom, orbit and shortcut paths apply in this mode too.
        curState = MODE.ONE_REPEAT;
        is2D = false;

        UIManager.uiMgr.DebugMessage("3D Mode Loading complete!");
    }

    /// <summary>
    /// Matches the front set's non-pile heads, legs and SLegs to toggle_Yarn[0]. Pile pieces are
    /// left to Click_Pile, so the three toggles split the work: front non-pile, back non-pile, and
    /// pile in both sets.
    /// </summary>
    public void Click_Front()
    {
        // The set is read from the simulation at click time. If its octopusList is empty, nothing
        // changes.
        DoubleRaschel.OctopusSet set = ProgramManager.mgr.simulation.frontOctopusSet;

        if (toggle_Yarn[0].isOn == true)
        {
            for (int i = 0; i < set.octopusList.Count; i++)
            {
                for (int j = 0; j < set.octopusList[i].ListOfHead.Count; j++)
                {
                    if (set.octopusList[i].ListOfHead[j].isPile == false)
                        set.octopusList[i].ListOfHead[j].gameObject.SetActive(true);

                }
                for (int j = 0; j < set.octopusList[i].ListOfLeg.Count; j++)
                {
                    if (set.octopusList[i].ListOfLeg[j].isPile == false)
                        set.octopusList[i].ListOfLeg[j].gameObject.SetActive(true);

                }
                for (int j = 0; j < set.octopusList[i].ListOfSLeg.Count; j++)
                {
                    if (set.octopusList[i].ListOfSLeg[j].isPile == false)
                        set.octopusList[i].ListOfSLeg[j].gameObject.SetActive(true);
                }
            }
        }
        else if (toggle_Yarn[0].isOn == false)
        {
            for (int i = 0; i < set.octopusList.Count; i++)
            {
                for (int j = 0; j < set.octopusList[i].ListOfHead.Count; j++)
                {
                    if (set.octopusList[i].ListOfHead[j].isPile == false)
                        set.octopusList[i].ListOfHead[j].gameObject.SetActive(false);
                }
                for (int j = 0; j < set.octopusList[i].ListOfLeg.Count; j++)
                {
                    if (set.octopusList[i].ListOfLeg[j].isPile == false)
                        set.octopusList[i].ListOfLeg[j].gameObject.SetActive(false);
                }
                for (int j = 0; j < set.octopusList[i].ListOfSLeg.Count; j++)
                {
                    if (set.octopusList[i].ListOfSLeg[j].isPile == false)
                        set.octopusList[i].ListOfSLeg[j].gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Mirror of Click_Front for the back set, driven by toggle_Yarn[1].
    /// </summary>
    public void Click_Back()
    {
        DoubleRaschel.OctopusSet set = ProgramManager.mgr.simulation.backOctopusSet;

        if (toggle_Yarn[1].isOn == true)
        {
            for (int i = 0; i < set.octopusList.Count; i++)
            {
                for (int j = 0; j < set.octopusList[i].ListOfHead.Count; j++)
                {
                    if (set.octopusList[i].ListOfHead[j].isPile == false)
                        set.octopusList[i].ListOfHead[j].gameObject.SetActive(true);
                }
                for (int j = 0; j < set.octopusList[i].ListOfLeg.Count; j++)
                {
                    if (set.octopusList[i].ListOfLeg[j].isPile == false)
                        set.octopusList[i].ListOfLeg[j].gameObject.SetActive(true);
                }
                for (int j = 0; j < set.octopusList[i].ListOfSLeg.Count; j++)
                {
                    if (set.octopusList[i].ListOfSLeg[j].isPile == false)
                        set.octopusList[i].ListOfSLeg[j].gameObject.SetActive(true);
                }
            }
        }
        else if (toggle_Yarn[1].isOn == false)
        {
            for (int i = 0; i < set.octopusList.Count; i++)
            {
                for (int j = 0; j < set.octopusList[i].ListOfHead.Count; j++)
                {
                    if (set.octopusList[i].ListOfHead[j].isPile == false)
                        set.octopusList[i].ListOfHead[j].gameObject.SetActive(false);
                }
                for (int j = 0; j < set.octopusList[i].ListOfLeg.Count; j++)
                {
                    if (set.octopusList[i].ListOfLeg[j].isPile == false)
                        set.octopusList[i].ListOfLeg[j].gameObject.SetActive(false);
                }
                for (int j = 0; j < set.octopusList[i].ListOfSLeg.Count; j++)
                {
                    if (set.octopusList[i].ListOfSLeg[j].isPile == false)
                        set.octopusList[i].ListOfSLeg[j].gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Handles only pile pieces, in both the front and back sets, driven by toggle_Yarn[2].
    /// </summary>
    public void Click_Pile()
    {
        DoubleRaschel.OctopusSet frontSet   = ProgramManager.mgr.simulation.frontOctopusSet;
        DoubleRaschel.OctopusSet backSet    = ProgramManager.mgr.simulation.backOctopusSet;

        // The front set is handled first, then the back. Each set applies the same on or off state
        // to every head, leg and SLeg that has isPile set.
        if (toggle_Yarn[2].isOn == true)
        {
            for (int i = 0; i < frontSet.octopusList.Count; i++)
            {
                for (int j = 0; j < frontSet.octopusList[i].ListOfHead.Count; j++)
                {
                    if (frontSet.octopusList[i].ListOfHead[j].isPile == true)
                        frontSet.octopusList[i].ListOfHead[j].gameObject.SetActive(true);
                }
                for (int j = 0; j < frontSet.octopusList[i].ListOfLeg.Count; j++)
                {
                    if (frontSet.octopusList[i].ListOfLeg[j].isPile == true)
                        frontSet.octopusList[i].ListOfLeg[j].gameObject.SetActive(true);
                }
                for (int j = 0; j < frontSet.octopusList[i].ListOfSLeg.Count; j++)
                {
                    if (frontSet.octopusList[i].ListOfSLeg[j].isPile == true)
                        frontSet.octopusList[i].ListOfSLeg[j].gameObject.SetActive(true);
                }
            }
            for (int i = 0; i < backSet.octopusList.Count; i++)
            {
                for (int j = 0; j < backSet.octopusList[i].ListOfHead.Count; j++)
                {
                    if (backSet.octopusList[i].ListOfHead[j].isPile == true)
                        backSet.octopusList[i].ListOfHead[j].gameObject.SetActive(true);
                }
                for (int j = 0; j < backSet.octopusList[i].ListOfLeg.Count; j++)
                {
                    if (backSet.octopusList[i].ListOfLeg[j].isPile == true)
                        backSet.octopusList[i].ListOfLeg[j].gameObject.SetActive(true);
                }
                for (int j = 0; j < backSet.octopusList[i].ListOfSLeg.Count; j++)
                {
                    if (backSet.octopusList[i].ListOfSLeg[j].isPile == true)
                        backSet.octopusList[i].ListOfSLeg[j].gameObject.SetActive(true);
                }
            }
        }
        else if (toggle_Yarn[2].isOn == false)
        {
            for (int i = 0; i < frontSet.octopusList.Count; i++)
            {
                for (int j = 0; j < frontSet.octopusList[i].ListOfHead.Count; j++)
                {
                    if (frontSet.octopusList[i].ListOfHead[j].isPile == true)
                        frontSet.octopusList[i].ListOfHead[j].gameObject.SetActive(false);
                }
                for (int j = 0; j < frontSet.octopusList[i].ListOfLeg.Count; j++)
                {
                    if (frontSet.octopusList[i].ListOfLeg[j].isPile == true)
                        frontSet.octopusList[i].ListOfLeg[j].gameObject.SetActive(false);
                }
                for (int j = 0; j < frontSet.octopusList[i].ListOfSLeg.Count; j++)
                {
                    if (frontSet.octopusList[i].ListOfSLeg[j].isPile == true)
                        frontSet.octopusList[i].ListOfSLeg[j].gameObject.SetActive(false);
                }
            }
            for (int i = 0; i < backSet.octopusList.Count; i++)
            {
                for (int j = 0; j < backSet.octopusList[i].ListOfHead.Count; j++)
                {
                    if (backSet.octopusList[i].ListOfHead[j].isPile == true)
                        backSet.octopusList[i].ListOfHead[j].gameObject.SetActive(false);
                }
                for (int j = 0; j < backSet.octopusList[i].ListOfLeg.Count; j++)
                {
                    if (backSet.octopusList[i].ListOfLeg[j].isPile == true)
                        backSet.octopusList[i].ListOfLeg[j].gameObject.SetActive(false);
                }
                for (int j = 0; j < backSet.octopusList[i].ListOfSLeg.Count; j++)
                {
                    if (backSet.octopusList[i].ListOfSLeg[j].isPile == true)
                        backSet.octopusList[i].ListOfSLeg[j].gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Only copies the toggle into simulation.optimization; nothing is rebuilt here.
    /// </summary>
    public void Check_Optimize()
    {
        ProgramManager.mgr.simulation.optimization = toggle_Optimize.isOn;
    }

    /// <summary>
    /// With the fabric toggle on, each repeat field that parses replaces its count in
    /// DoubleRaschel.Common, and a field that fails keeps the old count. With the toggle off, both
    /// counts drop to 1. curState and IS_ONE_LOOP are left unchanged.
    /// </summary>
    public void Check_Fabric()
    {
        if (toggle_Fabric.isOn == true)
        {
            if (int.TryParse(repeat_X.text, out int nRepeatX))
                DoubleRaschel.Common.COUNT_REPEAT_X = nRepeatX;
            if (int.TryParse(repeat_Y.text, out int nRepeatY))
                DoubleRaschel.Common.COUNT_REPEAT_Y = nRepeatY;
        }
        else
        {
            DoubleRaschel.Common.COUNT_REPEAT_X = 1;
            DoubleRaschel.Common.COUNT_REPEAT_Y = 1;
        }

        // The counts reach the context after Clear and before the restart. For example, repeat_X
        // "4" and repeat_Y "abc" with old counts of 2 x 2 restart at 4 x 2.
        ProgramManager.mgr.simulation.Clear();
        ProgramManager.mgr.simulation.context.Set_RepeatCount(DoubleRaschel.Common.COUNT_REPEAT_X, DoubleRaschel.Common.COUNT_REPEAT_Y);
        ProgramManager.mgr.simulation.StartSimulation();
    }
}
