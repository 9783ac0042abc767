// Stand-in for Unity's UI, audio, animation and event modules (UnityEngine.UI, UnityEngine.Events,
// UnityEngine.EventSystems, Animator, AudioSource, SpriteRenderer). Headless: a component keeps
// its values and tells the host what changed on screen; only the members the scripts call.
using System.Collections.Generic;
using System.Linq;
using EngineHost;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() { foreach (var call in listeners.ToList()) call(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 arg0) { foreach (var call in listeners.ToList()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        private static EventSystem currentSystem;
        private GameObject selected;

        public static EventSystem current
        {
            get
            {
                // A missing event system is made on first use, unlike Unity, where current stays
                // null until one exists in the scene.
                if (currentSystem == null) currentSystem = new GameObject("EventSystem").AddComponent<EventSystem>();
                return currentSystem;
            }
        }

        public GameObject currentSelectedGameObject => selected;
        public void SetSelectedGameObject(GameObject go)
        {
            selected = go;
            Engine.Report("selected", go, "focus");
        }
    }
}

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public float volume = 1;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            // No sound is played, and isPlaying stays true until Stop is called, unlike Unity,
            // where it turns false when a clip ends.
            isPlaying = true;
            Engine.Report("sound", gameObject, "playing");
        }

        public void Stop()
        {
            if (isPlaying) Engine.Report("sound", gameObject, "stopped");
            isPlaying = false;
        }
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public string state;

        /// <summary>
        /// Only records the state name and nothing animates, unlike Unity's Animator.
        /// </summary>
        public void Play(string stateName) => state = stateName;
        public void PlayInFixedTime(int stateNameHash) => state = "#" + stateNameHash;
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        private string value = "";
        public int fontSize = 14;
        public bool supportRichText = true;

        public string text
        {
            get => value;
            set
            {
                if (this.value == value) return;
                this.value = value;
                Engine.Report("text", gameObject, value);
            }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public Sprite overrideSprite;
        public float fillAmount = 1;
    }

    public class Canvas : Behaviour { }

    public class GridLayoutGroup : Behaviour
    {
        public Vector2 cellSize = new Vector2(100, 100);
    }

    /// <summary>Navigation follows the order of the selectables in the scene.</summary>
    public class Selectable : Behaviour
    {
        public bool interactable = true;

        public void Select() => EventSystem.current.SetSelectedGameObject(gameObject);

        private Selectable Neighbour(int step)
        {
            var all = Engine.Live.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Selectable>()).ToList();
            int index = all.IndexOf(this) + step;
            return index >= 0 && index < all.Count ? all[index] : null;
        }

        public Selectable FindSelectableOnDown() => Neighbour(1);
        /// <summary>
        /// Right gives the same neighbour as Down, and Left the same as Up, whereas Unity picks the
        /// neighbour by its direction on screen.
        /// </summary>
        public Selectable FindSelectableOnRight() => Neighbour(1);
        public Selectable FindSelectableOnUp() => Neighbour(-1);
        public Selectable FindSelectableOnLeft() => Neighbour(-1);
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        public string text = "";
        public bool isFocused => EventSystem.current.currentSelectedGameObject == gameObject;
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        private float current;
        public float minValue = 0;
        public float maxValue = 1;
        public SliderEvent onValueChanged = new SliderEvent();

        public float value
        {
            get => current;
            set
            {
                float clamped = System.Math.Clamp(value, minValue, maxValue);
                if (clamped == current) return;
                current = clamped;
                onValueChanged.Invoke(current);
            }
        }
    }
}
