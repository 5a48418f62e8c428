/*
 * Entry-point behaviour. Awake fixes the frame rate and window size, registers this object as the
 * static instance and publishes the Inspector file name statically. Start loads that file into the
 * simulation and sets up the UI only when loading succeeded, and Update forwards each frame to
 * UIManager.
 */
using UnityEngine;

public class ProgramManager : MonoBehaviour
{
    public static ProgramManager mgr = null;
    [Header("Simulation")] public Simulation simulation;
    [SerializeField] string FileName;
    public static string fileName;

    [Header("[UI Manager]")] [SerializeField] UIManager uiMgr;
    void Awake()
    {
        Application.targetFrameRate = 30;
        // 해상도 설정
        Screen.SetResolution(1280, 720, false);

        // The newest instance wins: an earlier registered manager's GameObject is destroyed.
        if (mgr == null)
            mgr = this;
        else if (mgr != this)
        {
            Destroy(mgr.gameObject);
            mgr = this;
        }

        // The static copy is read elsewhere, for example by UIManager when it builds the
        // screenshot folder path.
        fileName = FileName;
    }

    private void Start()
    {
        simulation.InitializeData(fileName);

        // DataManager.LoadData sets this flag to false when the file cannot be read, and then the
        // UI is never initialized.
        if (UIManager.CantFindFile)
            uiMgr.Initialize(simulation.project.environment.type, simulation.octopusSetParent.transform.position);
    }

    // Update is called once per frame
    private void Update()
    {
        uiMgr.Updated();
    }
}
