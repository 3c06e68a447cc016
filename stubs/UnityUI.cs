// Stand-in for Unity's UI: events with persistent (editor-set) and runtime listeners, the UI controls
// (UnityEngine.UI), the event system (UnityEngine.EventSystems) and TextMesh Pro's text, dropdown and field (TMPro).
// No drawing and no layout: the controls keep their values and fire their events.
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public enum UnityEventCallState
    {
        Off,
        EditorAndRuntime,
        RuntimeOnly
    }

    public abstract class UnityEventBase
    {
        private sealed class PersistentCall
        {
            public Object Target;
            public string Method;
            public UnityEventCallState State = UnityEventCallState.RuntimeOnly;
        }

        private readonly List<PersistentCall> _persistent = new();

        public int GetPersistentEventCount() => _persistent.Count;

        public Object GetPersistentTarget(int index) => _persistent[index].Target;

        public void SetPersistentListenerState(int index, UnityEventCallState state) => _persistent[index].State = state;

        /// <summary>A listener set in the editor, as the game's menu has them: it stays with a copy of the event.</summary>
        public void AddPersistentListener(Object target, string method) => _persistent.Add(new PersistentCall { Target = target, Method = method });

        /// <summary>The persistent listeners that are not Off and whose target lives, by method name.</summary>
        protected void InvokePersistent(params object[] args)
        {
            foreach (var call in _persistent.ToList())
            {
                if (call.State == UnityEventCallState.Off || call.Target == null)
                {
                    continue;
                }
                var method = call.Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .First(m => m.Name == call.Method && (m.GetParameters().Length == args.Length || m.GetParameters().Length == 0));
                method.Invoke(call.Target, method.GetParameters().Length == 0 ? null : args);
            }
        }

        /// <summary>A copy keeps the persistent listeners, its targets mapped, and none of the runtime ones.</summary>
        internal UnityEventBase Copy(Func<Object, Object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType());
            copy._persistent.AddRange(_persistent.Select(c => new PersistentCall { Target = map(c.Target), Method = c.Method, State = c.State }));
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _listeners = new();

        public void AddListener(UnityAction call) => _listeners.Add(call);

        public void Invoke()
        {
            InvokePersistent();
            foreach (var call in _listeners.ToList())
            {
                call();
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> _listeners = new();

        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (var call in _listeners.ToList())
            {
                call(arg0);
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }

    public class Image : Graphic
    {
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new();
        public Graphic targetGraphic { get; set; }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged { get; set; } = new();
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float _value;

        public SliderEvent onValueChanged { get; set; } = new();
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public bool wholeNumbers { get; set; }

        /// <summary>Clamped into the range, rounded when whole; a change fires onValueChanged.</summary>
        public float value
        {
            get => _value;
            set
            {
                var v = Math.Clamp(wholeNumbers ? MathF.Round(value) : value, minValue, Math.Max(minValue, maxValue));
                if (v == _value)
                {
                    return;
                }
                _value = v;
                onValueChanged.Invoke(v);
            }
        }

        public void SetValueWithoutNotify(float input) => _value = Math.Clamp(wholeNumbers ? MathF.Round(input) : input, minValue, Math.Max(minValue, maxValue));
    }

    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float>
        {
        }

        public ScrollEvent onValueChanged { get; set; } = new();
    }

    public class ScrollRect : MonoBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        public RectTransform content { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new();
    }

    public class LayoutElement : MonoBehaviour
    {
        public bool ignoreLayout { get; set; }
        public float minWidth { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float flexibleWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
    }

    public class HorizontalLayoutGroup : MonoBehaviour
    {
        public bool childControlWidth { get; set; }
        public bool childForceExpandWidth { get; set; }
    }

    public static class LayoutUtility
    {
        /// <summary>
        /// Unity asks every layout component on the object for its preferred height. This stub
        /// reads only a LayoutElement's positive preferredHeight and otherwise falls back to the
        /// rect height the host set.
        /// </summary>
        public static float GetPreferredHeight(RectTransform rect) =>
            rect.GetComponent<LayoutElement>() is { preferredHeight: > 0f } e ? e.preferredHeight : rect.rect.height;
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>What lies under the mouse, topmost first, as the host put it there.</summary>
        public List<GameObject> UnderMouse { get; } = new();

        private void OnEnable() => current = this;

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        public void RaycastAll(PointerEventData eventData, Il2CppSystem.Collections.Generic.List<RaycastResult> raycastResults)
        {
            // The pointer position in eventData is ignored. The hits are the host's UnderMouse
            // list, kept only where the object is alive and active, rather than the result of
            // Unity's raycasters.
            raycastResults.Clear();
            raycastResults.AddRange(UnderMouse.Where(go => go != null && go.activeInHierarchy).Select(go => new RaycastResult { gameObject = go }));
        }
    }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        public class Entry
        {
            public TriggerEvent callback = new();
        }

        public List<Entry> triggers { get; set; } = new();
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        Left,
        Center,
        Right
    }

    public enum TextOverflowModes
    {
        Overflow,
        Ellipsis
    }

    public class TMP_Text : Graphic
    {
        public string text { get; set; } = "";
        public TextAlignmentOptions alignment { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }
        public float fontSize { get; set; } = 24f;
    }

    public class TMP_Dropdown : Selectable
    {
        public class DropdownEvent : UnityEvent<int>
        {
        }

        private int _value;

        public DropdownEvent onValueChanged { get; set; } = new();

        /// <summary>The option texts, in order.</summary>
        public List<string> options { get; set; } = new();

        public int value
        {
            get => _value;
            set
            {
                var v = Math.Clamp(value, 0, Math.Max(0, options.Count - 1));
                if (v == _value || options.Count == 0)
                {
                    return;
                }
                SetValueWithoutNotify(v);
                onValueChanged.Invoke(v);
            }
        }

        public void SetValueWithoutNotify(int input) => _value = Math.Clamp(input, 0, Math.Max(0, options.Count - 1));

        public void ClearOptions()
        {
            options.Clear();
            SetValueWithoutNotify(0);
        }

        public void AddOptions(Il2CppSystem.Collections.Generic.List<string> added)
        {
            options.AddRange(added);
            SetValueWithoutNotify(_value);
        }
    }

    public class TMP_InputField : Selectable
    {
        public enum LineType
        {
            SingleLine,
            MultiLineSubmit,
            MultiLineNewline
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        public class SelectionEvent : UnityEvent<string>
        {
        }

        private string _text = "";

        public OnChangeEvent onValueChanged { get; set; } = new();
        public SubmitEvent onEndEdit { get; set; } = new();
        public SubmitEvent onSubmit { get; set; } = new();
        public SelectionEvent onSelect { get; set; } = new();
        public SelectionEvent onDeselect { get; set; } = new();
        public int characterLimit { get; set; }
        public LineType lineType { get; set; }
        public Graphic placeholder { get; set; }

        /// <summary>A change fires onValueChanged.</summary>
        public string text
        {
            get => _text;
            set
            {
                // characterLimit is not applied here, while TextMesh Pro's field cuts a longer
                // text down to the limit.
                if (_text == (value ?? ""))
                {
                    return;
                }
                _text = value ?? "";
                onValueChanged.Invoke(_text);
            }
        }

        public void SetTextWithoutNotify(string input) => _text = input ?? "";
    }
}
