// A stand-in for the Unity engine's input system, event system and UI controls, with only the
// members this project calls; the host feeds the pointer one frame at a time. It is not Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        /// <summary>
        /// In the Input System these are read-only values computed from device state; here the host
        /// writes them and Time.RunFrame clears them.
        /// </summary>
        public bool wasPressedThisFrame, wasReleasedThisFrame;
    }

    public class Vector2Control
    {
        public Vector2 value;
        public Vector2 ReadValue() => value;
    }

    public class IntegerControl
    {
        public int value;
        public int ReadValue() => value;
    }

    public class TouchControl
    {
        public readonly IntegerControl touchId = new IntegerControl();
    }
}

namespace UnityEngine.InputSystem
{
    public class InputDevice { }

    public class Pointer : InputDevice
    {
        public static Pointer current;
        public readonly ButtonControl press = new ButtonControl();
        public readonly Vector2Control position = new Vector2Control();
        public InputDevice device => this;
    }

    public class Mouse : Pointer { }

    public class Touchscreen : Pointer
    {
        public readonly TouchControl primaryTouch = new TouchControl();
    }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : MonoBehaviour { }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        // Stand-in only: where the control lies on the screen, in pixels from the bottom left.
        public Rect screenRect;
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current => FindAnyObjectByType<EventSystem>();

        // Stand-in only: −1 asks about the current pointer; any other id must be the current touch's.
        public bool IsPointerOverGameObject(int pointerId) => Pointer.current != null &&
            (pointerId < 0 || Pointer.current is Touchscreen touch && touch.primaryTouch.touchId.ReadValue() == pointerId) &&
            FindObjectsByType<UIBehaviour>(FindObjectsSortMode.None).Any(ui => ui.screenRect.Contains(Pointer.current.position.ReadValue()));
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent<T>
    {
        readonly List<Action<T>> listeners = new List<Action<T>>();
        public void AddListener(Action<T> call) => listeners.Add(call);
        public void Invoke(T arg) { foreach (Action<T> call in listeners.ToArray()) call(arg); }
    }
}

namespace UnityEngine.UI
{
    public class Slider : UIBehaviour
    {
        /// <summary>
        /// Unlike Unity, changing minValue, maxValue or wholeNumbers here does not re-clamp the
        /// current value.
        /// </summary>
        public float minValue, maxValue = 1f;
        public bool wholeNumbers;
        public readonly UnityEvent<float> onValueChanged = new UnityEvent<float>();
        float current;

        public float value
        {
            get => current;
            set { float old = current; SetValueWithoutNotify(value); if (current != old) onValueChanged.Invoke(current); }
        }

        public void SetValueWithoutNotify(float input) => current = Mathf.Clamp(wholeNumbers ? Mathf.Round(input) : input, minValue, maxValue);
    }

    public class Toggle : UIBehaviour
    {
        public readonly UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        bool on = true;

        public bool isOn
        {
            get => on;
            set { if (on == value) return; on = value; onValueChanged.Invoke(on); }
        }
    }

    public class Dropdown : UIBehaviour
    {
        public readonly List<string> options = new List<string>();
        /// <summary>
        /// This is a plain field: unlike Unity's Dropdown.value, writing it neither clamps to the
        /// options nor fires onValueChanged, which this stub lacks.
        /// </summary>
        public int value;
        public void ClearOptions() => options.Clear();
        public void AddOptions(List<string> names) => options.AddRange(names);
    }

    public class Text : UIBehaviour
    {
        public string text = "";
    }
}
