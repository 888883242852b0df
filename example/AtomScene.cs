// The host's part: builds the scene as a user would have it in the editor, runs the engine's
// player loop and reads typed commands. The tests build the scene through this class too.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Sets up a fresh scene for the atom model, steps the engine one 1/60 s frame at a time, and turns
/// each typed command into control changes or pointer input. The reply is a text snapshot of the
/// controls, the info text and the atom's live particles.
/// </summary>
public class AtomScene
{
    public const string Usage = "usage: protons N | neutrons N | electrons on|off | decay TYPE | press X Y | release X Y | tap | wait S | quit";
    /// <summary>
    /// One frame lasts a sixtieth of a second; with the stub's fixed step of 0.02 s, "wait 1" runs
    /// 60 frames and about 50 physics steps.
    /// </summary>
    public const float FrameLength = 1f / 60f;

    public readonly AtomManager atom;
    public readonly Slider protons, neutrons;
    public readonly Toggle electrons;
    public readonly Dropdown decay;
    public readonly Text info;

    public AtomScene()
    {
        // Every object already in the scene is destroyed and a fresh Mouse replaces the pointer,
        // so a second AtomScene in the same process starts empty, with no stale press or position.
        foreach (Transform t in Object.FindObjectsByType<Transform>(FindObjectsSortMode.None)) Object.Destroy(t.gameObject);
        Pointer.current = new Mouse();

        // The camera sits 10 units back on −z, looking along +z at the atom at the origin.
        new GameObject("Main Camera").AddComponent<Camera>().transform.position = new Vector3(0, 0, -10);
        GameObject events = new GameObject("EventSystem");
        events.AddComponent<EventSystem>();
        events.AddComponent<InputSystemUIInputModule>();

        atom = new GameObject("Atom").AddComponent<AtomManager>();
        atom.centerPoint = atom.transform;
        atom.trailMaterial = new Material();
        // Prefabs stay out of the live scene, so only their copies are counted; Instantiate adds
        // "(Clone)" to each copy's name, and Kind relies on that suffix.
        atom.protonPrefab = Particle("Proton");
        atom.neutronPrefab = Particle("Neutron");
        atom.electronPrefab = Particle("Electron");
        // Electron copies inherit this kinematic flag, so physics steps never move them.
        atom.electronPrefab.GetComponent<Rigidbody>().isKinematic = true;

        AtomUIManager ui = new GameObject("UI").AddComponent<AtomUIManager>();
        ui.protonSlider = protons = Control<Slider>(0);
        ui.neutronSlider = neutrons = Control<Slider>(1);
        // Limits and rounding are set before the value because a slider clamps only when a value
        // is written: with the default maxValue of 1, writing 6 would leave 1.
        protons.maxValue = 118; neutrons.maxValue = 180;
        protons.wholeNumbers = neutrons.wholeNumbers = true;
        // No listener exists yet, because AtomUIManager adds them in Start.
        protons.value = neutrons.value = 6;
        ui.electronToggle = electrons = Control<Toggle>(2);
        ui.decayDropdown = decay = Control<Dropdown>(3);
        ui.infoText = info = Control<Text>(4);
        atom.uiManager = ui;

        // This first frame runs Start on each behaviour, so the UI manager fills the dropdown and
        // builds the first model from 6 and 6, carbon-12 in its table.
        Frames(1);
    }

    static GameObject Particle(string name)
    {
        GameObject prefab = GameObject.CreatePrefab(name);
        prefab.AddComponent<Rigidbody>();
        prefab.AddComponent<SphereCollider>();
        return prefab;
    }

    // The controls sit side by side along the bottom of the screen.
    static T Control<T>(int slot) where T : UIBehaviour, new()
    {
        T control = new GameObject(typeof(T).Name).AddComponent<T>();
        // On a 1280-pixel screen each slot is 256 px wide and 80 px tall, so the dropdown in slot
        // 3 spans x 768 to 1024.
        control.screenRect = new Rect(slot * Screen.width / 5f, 0, Screen.width / 5f, 80);
        return control;
    }

    void Frames(int count)
    {
        for (int i = 0; i < count; i++) Time.RunFrame(FrameLength);
    }

    void Point(float x, float y, bool down)
    {
        Pointer.current.position.value = new Vector2(x, y);
        // The flag is set before the frame runs so that frame's Update sees it; RunFrame clears
        // both flags at its end, so a press lasts one frame.
        if (down) Pointer.current.press.wasPressedThisFrame = true; else Pointer.current.press.wasReleasedThisFrame = true;
        Frames(1);
    }

    // Carries out one typed command and returns what is on screen, or the usage line.
    public string Run(string line)
    {
        // A blank line leaves no words, so words[0] throws IndexOutOfRangeException and the usage
        // line comes back.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (words[0])
            {
                case "protons": protons.value = int.Parse(words[1]); break;
                case "neutrons": neutrons.value = int.Parse(words[1]); break;
                case "electrons": electrons.isOn = words[1] == "on" || (words[1] == "off" ? false : throw new FormatException()); break;
                // The name must match an option exactly, such as a DecayType name, and -1 from
                // IndexOf gives the usage line; writing the value runs no listener.
                case "decay": decay.value = decay.options.IndexOf(words[1]) is int i and >= 0 ? i : throw new FormatException(); break;
                case "press": Point(float.Parse(words[1]), float.Parse(words[2]), true); break;
                case "release": Point(float.Parse(words[1]), float.Parse(words[2]), false); break;
                case "tap": Point(Screen.width / 2f, Screen.height / 2f, true); Point(Screen.width / 2f, Screen.height / 2f, false); break;
                // "wait 0.5" gives Round(0.5 × 60) = 30 frames, and a zero or negative time runs
                // none.
                case "wait": Frames((int)MathF.Round(float.Parse(words[1]) / FrameLength)); break;
                default: throw new FormatException();
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
        {
            // Only these two exception types give the usage line; any other exception goes to the
            // caller.
            return Usage;
        }
        return Show();
    }

    // The kind of a live object that the atom made, or null for the scene's own objects.
    static string Kind(string name) =>
        name.StartsWith("FissionTarget_") ? "FissionTarget_"
        : name == "AlphaParticle" ? name
        : name.EndsWith("(Clone)") ? new[] { "Proton", "Neutron", "Electron" }.FirstOrDefault(name.StartsWith) ?? "other"
        : null;

    // The live objects other than the scene's own, by kind, with their distances from the atom's centre.
    public Dictionary<string, List<float>> Census() =>
        Object.FindObjectsByType<Transform>(FindObjectsSortMode.None)
            .GroupBy(t => Kind(t.gameObject.name))
            .Where(g => g.Key != null)
            .ToDictionary(g => g.Key, g => g.Select(t => Vector3.Distance(t.position, atom.centerPoint.position)).ToList());

    public string Show()
    {
        StringBuilder text = new StringBuilder($"t={Time.time:F2}s  protons {protons.value}  neutrons {neutrons.value}  electrons {(electrons.isOn ? "on" : "off")}  decay {decay.options[decay.value]}\n");
        text.AppendLine("  " + info.text.Replace("\n", " | "));
        // Kinds come out in name order, whatever order the scene is in. Each group has at least
        // one member, so Min and Max always have values.
        foreach (var kind in Census().OrderBy(k => k.Key))
        {
            text.AppendLine($"  {kind.Key} x{kind.Value.Count}, {kind.Value.Min():F2} to {kind.Value.Max():F2} from the centre");
        }
        return text.ToString().TrimEnd();
    }
}
