/*
 * Owns one UI panel per project type, shows the panel whose array index equals the ProjectType
 * value and forwards each frame's update to it. The static CantFindFile flag links it to
 * DataManager: once that flag is false, Updated only shows the popup. Capture hides the UI, waits
 * for the end of the frame, reads screen pixels and writes a PNG. Buttons use it for screenshots
 * and for re-running the simulation.
 */
using DoubleRaschel;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    public static UIManager uiMgr = null;
    [SerializeField] GameObject uiObjectParent;
    [SerializeField] UIParent[] uiObjects;

    [SerializeField] Text debugMessage;
    [SerializeField] Slider r, g, b;

    public Camera mainCam;
    private int curIndex;

    private Texture2D screenCap;

    public static bool CantFindFile = true;
    [SerializeField] GameObject popupObject;

    private Vector2 camPos;

    public void Initialize(ProjectType type, Vector2 camPos)
    {
        // The newest instance replaces and destroys any earlier one.
        if (uiMgr == null)
            uiMgr = this;
        else if (uiMgr != this)
        {
            Destroy(uiMgr.gameObject);
            uiMgr = this;
        }

        this.camPos = camPos;


        // This depends on uiObjects being ordered like the enum's integer values. If type is past
        // the end, every panel is hidden and curIndex keeps its previous value, initially 0.
        for (int i = 0; i < uiObjects.Length; i++)
        {
            if (i == (int)type)
            {
                curIndex = i;
                uiObjects[i].gameObject.SetActive(true);
                uiObjects[i].Initialize(camPos);
            }
            else
                uiObjects[i].gameObject.SetActive(false);
        }

        mainCam.backgroundColor = Color.black;
        r.value = 0.0f;
        g.value = 0.0f;
        b.value = 0.0f;
        // This renders one black-background capture of a fixed 994x503 region, in
        // bottom-left-origin screen pixels, to Resources/simulation.png.
        StartCoroutine(Capture(new Rect(72.5f, 54.25f, 994, 503), 994, 503, 75, 108, Application.dataPath + "/Resources/", "simulation.png"));
    }

    public void Updated()
    {
        // 파일이 로드되지 않은 경우 Popup만 출력하도록 설정함.
        if (!CantFindFile)
        {
            // The popup is activated on every call, and nothing in this class hides it again.
            popupObject.SetActive(true);
        }
        else
        {
            uiObjects[curIndex].Updated();

            // Esc 누를시 UI 숨김/표시
            if (Input.GetKeyDown(KeyCode.Escape))
                uiObjectParent.SetActive(!uiObjectParent.activeInHierarchy);
        }
    }

    // Product web site
    public void Open_URL()
    {
        Application.OpenURL("http://www.product-site.example/");
    }

    public void DebugMessage(string msg)
    {
        debugMessage.text = msg;
    }

    public void SetColor()
    {
        mainCam.backgroundColor = new Color(r.value, g.value, b.value);
    }

    // Capture Screen and Save it as png.
    public IEnumerator Capture(Rect rect, int pixelWidth, int pixelHeight, int destX, int destY, string path, string fileName)
    {
        // The UI is hidden so it is left out of the image. If writing the file throws, the
        // coroutine stops and the UI stays hidden.
        uiObjectParent.SetActive(false);
        // We should only read the screen buffer after rendering is complete
        yield return new WaitForEndOfFrame();

        // Create a texture of the capture size
        screenCap = new Texture2D(pixelWidth, pixelHeight);

        // Read screen contents into the texture
        screenCap.ReadPixels(rect, 0, 0);
        screenCap.Apply();

        // Encode texture into PNG
        byte[] bytes = screenCap.EncodeToPNG();
        // The PNG bytes are already encoded, so the texture can be released here.
        Destroy(screenCap);

        string sDirPath = path;
        DirectoryInfo di = new DirectoryInfo(sDirPath);
        if (!di.Exists)
        {
            // DirectoryInfo.Create also creates any missing parent folders.
            di.Create();
        }

        // Write the PNG to the target folder
        File.WriteAllBytes(sDirPath + fileName, bytes);
        uiObjectParent.SetActive(true);

        DebugMessage("Screen shot saved this path : " + path);
    }
    public void Button_Simulation()
    {
        StartCoroutine(New_Simulation());
    }

    public void Button_Screenshot()
    {
        StartCoroutine(Capture(new Rect(0, 0, 1280, 720), 1280, 720, 0, 0, Application.dataPath + "/ScreenShot/" + ProgramManager.fileName, "/SavedScreen_" + System.DateTime.Now.ToString("yyMMddHHmmss") + ".Png"));
    }

    public void ExitSimulation()
    {
        Application.Quit();
    }

    public IEnumerator New_Simulation()
    {
        // Clearing first and waiting 0.1 seconds leaves time for frames that show the loading
        // message before StartSimulation runs. The panel is then reinitialized with the camera
        // position stored earlier by Initialize.
        ProgramManager.mgr.simulation.Clear();

        DebugMessage("Loading... Please wait");

        yield return new WaitForSeconds(0.1f);

        ProgramManager.mgr.simulation.StartSimulation();
        uiObjects[curIndex].Initialize(camPos);
    }
}
