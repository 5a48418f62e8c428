/*
 * Runs an orthographic camera for a tricot simulation panel, with the same scroll-driven slider
 * zoom and middle-button pan as the jacquard panel but a wider zoom range. The chosen face is kept
 * in a static cameraState shared by all instances of the class, so Initialize restores the last
 * front or back view. The width, cpc and fuzz fields are written back every frame. Repeat counts
 * in DoubleRaschel.Common are applied only by Check_Fabric, which restarts the simulation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UI_Tricot : UIParent
{
    public enum CAMERA_STATE
    {
        FRONT,
        BACK
    }

    [SerializeField] private Slider zoom_slider;
    [SerializeField] private Toggle[] toggle_Face;

    [SerializeField] private InputField width;
    [SerializeField] private InputField cpc;
    [SerializeField] private InputField fuzz;

    [SerializeField] private Toggle toggle_Optimize;

    [SerializeField] private Toggle toggle_Fabric;
    [SerializeField] private InputField repeat_X;
    [SerializeField] private InputField repeat_Y;

    private Vector2 camPos;

    /// <summary>
    /// The field is static, so it outlives any one panel instance. Only Set_FaceFront and
    /// Set_FaceBack change it.
    /// </summary>
    private static CAMERA_STATE cameraState = CAMERA_STATE.FRONT;
    public override void Initialize(Vector2 camPos)
    {
        // camPos is stored first because Set_FaceFront and Set_FaceBack below position the camera
        // from it.
        this.camPos = camPos;

        zoom_slider.value = 0.5f;

        UIManager.uiMgr.mainCam.orthographic = true;

        if (cameraState == CAMERA_STATE.FRONT)
        {
            toggle_Face[0].isOn = true;
            toggle_Face[1].isOn = false;
            Set_FaceFront();
        }
        else
        {
            toggle_Face[0].isOn = false;
            toggle_Face[1].isOn = true;
            Set_FaceBack();
        }

        // Width here reads and writes simulationInfo.fTexWidth, where the other two panels use
        // environment.width.
        width.text = ProgramManager.mgr.simulation.project.simulationInfo.fTexWidth.ToString();
        cpc.text = ProgramManager.mgr.simulation.project.simulationInfo.fTexCPC.ToString();
        fuzz.text = ProgramManager.mgr.simulation.project.simulationInfo.nFuzz.ToString();
        repeat_X.text = DoubleRaschel.Common.COUNT_REPEAT_X.ToString();
        repeat_Y.text = DoubleRaschel.Common.COUNT_REPEAT_Y.ToString();

        UIManager.uiMgr.DebugMessage("Tricot loading complete!");
    }

    public override void Updated()
    {
        if (Input.mouseScrollDelta.y >= 1.0f)
            zoom_slider.value += 0.05f;
        else if (Input.mouseScrollDelta.y <= -1.0f)
            zoom_slider.value -= 0.05f;

        // A field whose text fails to parse leaves the stored setting unchanged, so partial input
        // has no effect.
        if (float.TryParse(width.text, out float fWidth))
            ProgramManager.mgr.simulation.project.simulationInfo.fTexWidth = fWidth;
        if (float.TryParse(cpc.text, out float fCPC))
            ProgramManager.mgr.simulation.project.simulationInfo.fTexCPC = fCPC;

        if (int.TryParse(fuzz.text, out int nFuzz))
            ProgramManager.mgr.simulation.project.simulationInfo.nFuzz = nFuzz;

        MoveCamera();
        Zoom();
    }

    public void Set_FaceFront()
    {
        UIManager.uiMgr.mainCam.transform.position = new Vector3(camPos.x, camPos.y, -10f);
        UIManager.uiMgr.mainCam.transform.rotation = Quaternion.Euler(Vector3.zero);

        cameraState = CAMERA_STATE.FRONT;
    }

    public void Set_FaceBack()
    {
        UIManager.uiMgr.mainCam.transform.position = new Vector3(camPos.x, camPos.y, 200f);
        UIManager.uiMgr.mainCam.transform.rotation = Quaternion.Euler(Vector3.up * 180);

        cameraState = CAMERA_STATE.BACK;
    }

    public void Zoom()
    {
        // Size is 200 - value * 198: 0 gives 200, 0.5 gives 101 and 1 gives 2.
        UIManager.uiMgr.mainCam.orthographicSize = 200 - zoom_slider.value * 198;
    }

    public void MoveCamera()
    {
        if (Input.GetMouseButtonDown(2))
        {
            originTouchPos = Input.mousePosition;
            bDrag = true;
        }

        if (Input.GetMouseButtonUp(2))
        {
            bDrag = false;
        }

        if (bDrag == true)
        {
            Vector3 dist = Input.mousePosition - originTouchPos;
            dist.Normalize();

            UIManager.uiMgr.mainCam.transform.position += UIManager.uiMgr.mainCam.transform.right * -dist.x;
            UIManager.uiMgr.mainCam.transform.position += UIManager.uiMgr.mainCam.transform.up * -dist.y;

            originTouchPos = Input.mousePosition;
        }
    }

    public void Check_Optimize()
    {
        ProgramManager.mgr.simulation.optimization = toggle_Optimize.isOn;
    }

    /// <summary>
    /// Same rebuild as the double raschel panel. Counts that parse are stored in
    /// DoubleRaschel.Common, and both reset to 1 when the toggle is off. Clear, Set_RepeatCount and
    /// StartSimulation then run in that order.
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

        ProgramManager.mgr.simulation.Clear();
        ProgramManager.mgr.simulation.context.Set_RepeatCount(DoubleRaschel.Common.COUNT_REPEAT_X, DoubleRaschel.Common.COUNT_REPEAT_Y);
        ProgramManager.mgr.simulation.StartSimulation();
    }

    private Vector3 originTouchPos;
    private bool bDrag = false;
}
