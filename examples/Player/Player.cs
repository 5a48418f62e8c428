// Plays the Unity player's part (Unity can't run here): builds the scene that the scripts expect, sets the
// serialised fields as Unity's scene loading does, calls Awake and Start, then runs one frame per line of input:
// the line's input or click, then Update, then one status line of what the screen would show.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using DoubleRaschel;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Wires every object by hand and reaches the scripts' private serialised fields and their private
/// Awake, Start and Update through reflection. Set, Get and Field find a field by name anywhere up
/// a type's base classes. Main builds the Player, calls Start once, then alternates Frame and
/// Status for each input line. Frame clears the static Input state, applies one command, then runs
/// ProgramManager.Update. Click and SetControl send a command to the first of UIManager, the shown
/// panel or Simulation that has a matching method or field. Run prints every script exception and
/// lets the loop go on.
/// </summary>
public class Player
{
    /// <summary>
    /// Lets reflection reach private fields and methods as well as public ones, which the scripts'
    /// serialised fields and messages such as Awake need.
    /// </summary>
    const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    public readonly ProgramManager programManager;
    public readonly Simulation simulation;
    public readonly UIManager uiManager;
    public readonly UIParent[] panels;
    public readonly Camera camera;
    public readonly GameObject canvas;
    public readonly GameObject popup;
    public readonly GameObject octopusSets;

    public Player(string fileName)
    {
        // Every frame is given a fixed step of one thirtieth of a second, whatever real time
        // passes between input lines.
        Time.deltaTime = 1f / 30f;
        // The stub's Camera constructor makes each new camera Camera.main, which is also where
        // Texture2D.ReadPixels takes its colour.
        camera = new GameObject("Main Camera").AddComponent<Camera>();
        camera.transform.position = new Vector3(0f, 1f, -10f);

        simulation = new GameObject("Simulation").AddComponent<Simulation>();
        octopusSets = new GameObject("OctopusSets");
        octopusSets.transform.parent = simulation.transform;
        simulation.octopusSetParent = octopusSets.transform;
        Octopus octopusPrefab = new GameObject("Octopus").AddComponent<Octopus>();
        simulation.frontOctopusSet = NewOctopusSet("Front", octopusPrefab);
        simulation.backOctopusSet = NewOctopusSet("Back", octopusPrefab);
        Set(simulation, "slegPrefab", NewMeshPart<SLEG>("SLEG"));
        Set(simulation, "legPrefab", NewMeshPart<LEG>("LEG"));
        HEAD headPrefab = new GameObject("HEAD").AddComponent<HEAD>();
        foreach (string side in new[] { "LeftHighHead", "RightHighHead" })
        {
            // Each head gets a left and a right child part, and Meshes later reads these fields
            // back by the same names.
            GameObject part = NewChild(side, headPrefab.gameObject);
            Set(headPrefab, side + "_meshFilter", part.AddComponent<MeshFilter>());
            Set(headPrefab, side + "_meshRenderer", part.AddComponent<MeshRenderer>());
        }
        Set(simulation, "headPrefab", headPrefab);
        GameObject jacquard = new GameObject("Jacquard");
        jacquard.AddComponent<MeshFilter>();
        jacquard.AddComponent<MeshRenderer>();
        Set(simulation, "jacquard", jacquard);

        uiManager = new GameObject("UIManager").AddComponent<UIManager>();
        canvas = new GameObject("Canvas");
        popup = NewChild("Popup", canvas);
        // Starts inactive, so Status reports the popup hidden until a script activates it.
        popup.SetActive(false);
        // Order matters: panels[1] is UI_DoubleRaschel, and all three start active, so ShownPanel
        // gives UI_Tricot until a script deactivates it.
        panels = new UIParent[] { NewPanel<UI_Tricot>(), NewPanel<UI_DoubleRaschel>(), NewPanel<UI_Jacquard>() };
        Set(panels[1], "obj", octopusSets);
        AddControls(uiManager, canvas);
        Set(uiManager, "uiObjectParent", canvas);
        Set(uiManager, "uiObjects", panels);
        Set(uiManager, "popupObject", popup);
        uiManager.mainCam = camera;

        programManager = new GameObject("ProgramManager").AddComponent<ProgramManager>();
        programManager.simulation = simulation;
        Set(programManager, "FileName", fileName);
        Set(programManager, "uiMgr", uiManager);
    }

    /// <summary>
    /// Decided by activeSelf alone, so a panel counts as shown even under a hidden canvas; gives
    /// null when no panel is active.
    /// </summary>
    public UIParent ShownPanel { get { return panels.FirstOrDefault(panel => panel.gameObject.activeSelf); } }

    public void Start()
    {
        // Each message runs in its own Run, so if Awake throws, the exception is printed and Start
        // still runs.
        Run(() => Call(programManager, "Awake"));
        Run(() => Call(programManager, "Start"));
    }

    // One frame: the line's input or click, then Update.
    public void Frame(string line)
    {
        // Runs of spaces collapse; a blank line yields no words, matches no case, and the frame
        // only runs Update.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Input lasts one frame: keys and buttons from the last line are gone, and because
        // keysHeld is cleared too, holding a key takes a key line each frame. mousePosition is not
        // reset and keeps its last move.
        Input.keysDown.Clear();
        Input.keysHeld.Clear();
        Array.Clear(Input.mouseButtonsDown);
        Array.Clear(Input.mouseButtonsUp);
        Input.mouseScrollDelta = new Vector2(0f, 0f);
        // A malformed line, such as a missing word or an unparsable number, throws inside Run, is
        // printed, and Update below still runs.
        Run(() =>
        {
            switch (words.Length > 0 ? words[0] : "")
            {
                // click NAME [true|false]: the flag defaults to false and reaches only
                // one-parameter handlers.
                case "click": Click(words[1], words.Length > 2 && bool.Parse(words[2])); break;
                case "set": SetControl(words[1], words[2]); break;
                case "key":
                    KeyCode key = Enum.Parse<KeyCode>(words[1]);
                    Input.keysDown.Add(key);
                    Input.keysHeld.Add(key);
                    break;
                case "scroll": Input.mouseScrollDelta = new Vector2(0f, Number(words[1])); break;
                // "mouse 0 down" sets mouseButtonsDown[0]; any third word other than down marks
                // the button as released.
                case "mouse": (words[2] == "down" ? Input.mouseButtonsDown : Input.mouseButtonsUp)[int.Parse(words[1])] = true; break;
                case "move": Input.mousePosition = new Vector3(Number(words[1]), Number(words[2]), 0f); break;
            }
        });
        Run(() => Call(programManager, "Update"));
    }

    // A button or toggle's event: the public method of UIManager, of the shown panel, or of Simulation.
    void Click(string name, bool value)
    {
        // Searched in this order, so a public method name shared by UIManager and a panel always
        // reaches UIManager.
        foreach (MonoBehaviour target in new MonoBehaviour[] { uiManager, ShownPanel, simulation })
        {
            MethodInfo method = target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public);
            if (method != null)
            {
                // A one-parameter handler receives the toggle value; any other is called with no
                // arguments.
                method.Invoke(target, method.GetParameters().Length == 1 ? new object[] { value } : null);
                return;
            }
        }
        throw new ArgumentException("no handler " + name);
    }

    // Sets the control NAME or NAME[i] declared by the shown panel or by UIManager.
    void SetControl(string name, string value)
    {
        // "name[2]" splits into name, 2 and an empty string, and a plain "name" into one part, so
        // parts[1] is read only for array fields.
        string[] parts = name.Split('[', ']');
        // Panel first, the reverse of Click's order, so a panel control hides a UIManager control
        // of the same name.
        foreach (MonoBehaviour owner in new MonoBehaviour[] { ShownPanel, uiManager })
        {
            object control = Get(owner, parts[0]);
            // Get gives null both for a field the owner doesn't declare and for one left unset;
            // either way the next owner is tried.
            if (control == null)
                continue;
            if (control is Array array)
                control = array.GetValue(int.Parse(parts[1]));
            // A control of any other type is left unchanged, yet the name still counts as found.
            if (control is InputField input) input.text = value;
            else if (control is Toggle toggle) toggle.isOn = bool.Parse(value);
            else if (control is Slider slider) slider.value = Number(value);
            return;
        }
        throw new ArgumentException("no control " + name);
    }

    public string Status()
    {
        Transform view = camera.transform;
        // Numbers use the invariant culture; vectors and colours print through their own ToString
        // with two decimals.
        return string.Format(CultureInfo.InvariantCulture,
            "message \"{0}\" | ui {1} | popup {2} | camera {3} position {4} rotation {5} background {6} | model rotation {7} | {8} | {9}",
            ((Text)Get(uiManager, "debugMessage")).text, canvas.activeInHierarchy ? "shown" : "hidden", popup.activeInHierarchy ? "shown" : "hidden",
            camera.orthographic ? "orthographic size " + camera.orthographicSize.ToString("F2", CultureInfo.InvariantCulture) : "perspective fov " + camera.fieldOfView.ToString(CultureInfo.InvariantCulture),
            view.position, view.rotation.eulerAngles, camera.backgroundColor, octopusSets.transform.rotation.eulerAngles,
            SetStatus(simulation.frontOctopusSet), SetStatus(simulation.backOctopusSet));
    }

    // The heads, legs and straight legs that are shown, their meshes' vertex count and the box their vertices span.
    static string SetStatus(OctopusSet set)
    {
        // Only parts active through the whole hierarchy are counted, so a part under a hidden
        // parent is left out.
        Component[][] parts = new[]
        {
            set.octopusList.SelectMany(octopus => octopus.ListOfHead).Where(Shown).ToArray<Component>(),
            set.octopusList.SelectMany(octopus => octopus.ListOfLeg).Where(Shown).ToArray<Component>(),
            set.octopusList.SelectMany(octopus => octopus.ListOfSLeg).Where(Shown).ToArray<Component>(),
        };
        // Meshes with no vertices are dropped, so a cleared mesh adds neither vertices nor its
        // bounds to the box.
        Mesh[] meshes = parts.SelectMany(kind => kind).SelectMany(Meshes).Where(mesh => mesh.vertices.Length > 0).ToArray();
        // The box spans each mesh's bounds from its last RecalculateBounds: (0,0,0)-(1,1,1) and
        // (-2,0,0)-(0,3,0) give (-2.00, 0.00, 0.00)-(1.00, 3.00, 1.00).
        string box = meshes.Length == 0 ? "none" : string.Format("{0}-{1}",
            new Vector3(meshes.Min(m => m.bounds.min.x), meshes.Min(m => m.bounds.min.y), meshes.Min(m => m.bounds.min.z)),
            new Vector3(meshes.Max(m => m.bounds.max.x), meshes.Max(m => m.bounds.max.y), meshes.Max(m => m.bounds.max.z)));
        return string.Format("{0}: heads {1} legs {2} straight legs {3} vertices {4} box {5}",
            set.name, parts[0].Length, parts[1].Length, parts[2].Length, meshes.Sum(mesh => mesh.vertices.Length), box);
    }

    static bool Shown(Component part) { return part.gameObject.activeInHierarchy; }

    /// <summary>
    /// A HEAD's meshes sit on its two side parts, read through the fields the constructor filled;
    /// any other part has one MeshFilter on its own object. Filters without a mesh add nothing.
    /// </summary>
    public static Mesh[] Meshes(Component part)
    {
        MeshFilter[] filters = part is HEAD
            ? new[] { (MeshFilter)Get(part, "LeftHighHead_meshFilter"), (MeshFilter)Get(part, "RightHighHead_meshFilter") }
            : new[] { part.gameObject.GetComponent<MeshFilter>() };
        return filters.Where(filter => filter.mesh != null).Select(filter => filter.mesh).ToArray();
    }

    OctopusSet NewOctopusSet(string name, Octopus octopusPrefab)
    {
        // Each set is a child of octopusSets, so deactivating that object hides both sets' parts
        // in SetStatus.
        OctopusSet set = NewChild(name, octopusSets).AddComponent<OctopusSet>();
        Set(set, "octopusPrefab", octopusPrefab);
        return set;
    }

    static T NewMeshPart<T>(string name) where T : Component, new()
    {
        GameObject part = new GameObject(name);
        T component = part.AddComponent<T>();
        // Filter and renderer sit on the part's own object, where Meshes finds the filter with
        // GetComponent.
        Set(component, "meshFilter", part.AddComponent<MeshFilter>());
        Set(component, "meshRenderer", part.AddComponent<MeshRenderer>());
        return component;
    }

    T NewPanel<T>() where T : UIParent, new()
    {
        T panel = NewChild(typeof(T).Name, canvas).AddComponent<T>();
        AddControls(panel, panel.gameObject);
        return panel;
    }

    // Each UI control that the owner declares (arrays of three) gets an object of its own under parent.
    static void AddControls(MonoBehaviour owner, GameObject parent)
    {
        foreach (FieldInfo field in owner.GetType().GetFields(AnyInstance))
        {
            Type type = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
            if (type.Namespace != typeof(Text).Namespace)
                continue;
            Array controls = Array.CreateInstance(type, field.FieldType.IsArray ? 3 : 1);
            for (int i = 0; i < controls.Length; i++)
            {
                GameObject control = NewChild(field.Name, parent);
                // AddComponent is generic and the type is known only at run time, so it is called
                // through MakeGenericMethod.
                controls.SetValue(typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(type).Invoke(control, null), i);
            }
            field.SetValue(owner, field.FieldType.IsArray ? controls : controls.GetValue(0));
        }
    }

    static GameObject NewChild(string name, GameObject parent)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    /// <summary>
    /// A name that no type in the chain declares makes Field return null, so Set throws where Get
    /// gives null.
    /// </summary>
    static void Set(object target, string field, object value) { Field(target, field).SetValue(target, value); }

    static object Get(object target, string field) { return Field(target, field)?.GetValue(target); }

    static FieldInfo Field(object target, string name)
    {
        // Walks up the base types because GetField does not return a private field declared by a
        // base class.
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, AnyInstance | BindingFlags.DeclaredOnly);
            if (field != null)
                return field;
        }
        return null;
    }

    static void Call(object target, string method) { target.GetType().GetMethod(method, AnyInstance).Invoke(target, null); }

    /// <summary>
    /// Invariant culture, so 0.5 parses the same whatever the machine's locale.
    /// </summary>
    static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }

    // As the Unity player does, an exception thrown by a script is printed and the frames go on.
    static void Run(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            // Methods called through reflection wrap their exceptions in
            // TargetInvocationException; the inner one is printed so the script's own exception
            // and stack show.
            Console.WriteLine((e is TargetInvocationException && e.InnerException != null ? e.InnerException : e).ToString());
        }
    }

    static void Main(string[] args)
    {
        Player player = new Player(args.Length > 0 ? args[0] : "Tricot");
        player.Start();
        string line;
        // Stops at the end of input or once a quit has been requested; a status line follows every
        // frame, even one whose line did nothing.
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
        {
            player.Frame(line);
            Console.WriteLine(player.Status());
        }
    }
}
