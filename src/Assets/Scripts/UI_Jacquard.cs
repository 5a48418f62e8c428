/*
 * Runs an orthographic camera for a jacquard simulation panel and keeps the width, cpc and fuzz
 * fields in step with the project settings. Initialize places the camera and fills the fields.
 * Each frame, Updated moves the zoom slider from the scroll wheel, writes back any field that
 * parses, pans with the middle mouse button, and sets the orthographic size from the slider.
 * Set_FaceFront and Set_FaceBack switch between views of opposite sides.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UI_Jacquard : UIParent
{
    [SerializeField] private Slider zoom_slider;
    [SerializeField] private Toggle[] toggle_Face;

    [SerializeField] private InputField width;
    [SerializeField] private InputField cpc;
    [SerializeField] private InputField fuzz;

    private Vector2 camPos;

    public override void Initialize(Vector2 camPos)
    {
        this.camPos = camPos;

        // A slider value of 0.5 gives Zoom a size of 50 - 24 = 26.
        zoom_slider.value = 0.5f;

        UIManager.uiMgr.mainCam.orthographic = true;
        UIManager.uiMgr.mainCam.transform.position = new Vector3(camPos.x, camPos.y, -10f);


        toggle_Face[0].isOn = true;
        toggle_Face[1].isOn = false;

        width.text = ProgramManager.mgr.simulation.project.environment.width.ToString();
        cpc.text = ProgramManager.mgr.simulation.project.simulationInfo.fTexCPC.ToString();
        fuzz.text = ProgramManager.mgr.simulation.project.simulationInfo.nFuzz.ToString();

        UIManager.uiMgr.DebugMessage("Jacquard loading complete!");
    }

    public override void Updated()
    {
        // The slider clamps its value to its range, so repeated scrolling stops at the ends. With
        // a 0 to 1 range, Zoom's size stays between 50 and 2.
        if (Input.mouseScrollDelta.y >= 1.0f)
            zoom_slider.value += 0.05f;
        else if (Input.mouseScrollDelta.y <= -1.0f)
            zoom_slider.value -= 0.05f;

        if (float.TryParse(width.text, out float fWidth))
            ProgramManager.mgr.simulation.project.environment.width = fWidth;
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
    }

    public void Set_FaceBack()
    {
        // Back view: 200 units along +z, turned 180 degrees about y to look along -z. In
        // orthographic mode the distance does not change the apparent size.
        UIManager.uiMgr.mainCam.transform.position = new Vector3(camPos.x, camPos.y, 200f);
        UIManager.uiMgr.mainCam.transform.rotation = Quaternion.Euler(Vector3.up * 180);
    }

    public void Zoom()
    {
        UIManager.uiMgr.mainCam.orthographicSize = 50 - zoom_slider.value * 48;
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

        // The normalized offset pans one unit per frame along the camera's right and up axes,
        // opposite to the mouse direction. The origin is reset every frame.
        if (bDrag == true)
        {
            Vector3 dist = Input.mousePosition - originTouchPos;
            dist.Normalize();

            UIManager.uiMgr.mainCam.transform.position += UIManager.uiMgr.mainCam.transform.right * -dist.x;
            UIManager.uiMgr.mainCam.transform.position += UIManager.uiMgr.mainCam.transform.up * -dist.y;

            originTouchPos = Input.mousePosition;
        }
    }

    private Vector3 originTouchPos;
    private bool bDrag = false;
}
