// Stand-in for Unity's UnityEvents, EventSystem with pointer drags, and uGUI components (Graphic,
// Text, Image, RawImage, Selectable, Button, Toggle with ToggleGroup, Slider, InputField, Canvas).
// Values and events only; no layout or drawing, so LayoutRebuilder has nothing to do.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public abstract class UnityEventBase<TAction> : UnityEventBase
    {
        readonly List<TAction> listeners = new List<TAction>();

        public void AddListener(TAction call) { listeners.Add(call); }
        public void RemoveListener(TAction call) { listeners.RemoveAll(l => l.Equals(call)); }
        public void RemoveAllListeners() { listeners.Clear(); }

        /// <summary>Listeners run in the order they were added; one added or removed meanwhile waits for the next Invoke.</summary>
        protected IEnumerable<TAction> Listeners() { return listeners.ToArray(); }
    }

    public class UnityEvent : UnityEventBase<UnityAction>
    {
        public void Invoke() { foreach (UnityAction call in Listeners()) call(); }
    }

    public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
    {
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in Listeners()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
    }

    public class EventSystem : UIBehaviour
    {
        GameObject selected;

        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get { return selected; } }

        public void SetSelectedGameObject(GameObject selected) { this.selected = selected; }

        void OnEnable() { if (current == null) current = this; }

        void OnDisable() { if (current == this) current = null; }
    }

    public class PointerEventData
    {
        /// <summary>
        /// The event system is dropped. Unity's PointerEventData keeps it and also carries the
        /// button, press position and raycast results, none of which exist here.
        /// </summary>
        public PointerEventData(EventSystem eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
    }

    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
}

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        [SerializeField] float m_ScaleFactor = 1;

        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = value; } }

        public static void ForceUpdateCanvases() { }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public class Image : Graphic
    {
        [SerializeField] Sprite m_Sprite;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
    }

    public class RawImage : Graphic
    {
        [SerializeField] Texture m_Texture;

        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
    }

    public class Text : Graphic
    {
        [SerializeField] string m_Text = "";
        [SerializeField] Font m_Font;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public Font font { get { return m_Font; } set { m_Font = value; } }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; } }

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        /// <summary>The next active Selectable in hierarchy order; null after the last.</summary>
        public Selectable FindSelectableOnDown() { return Neighbour(1); }

        public Selectable FindSelectableOnUp() { return Neighbour(-1); }

        /// <summary>
        /// Unity picks the neighbour by screen position and navigation settings and skips controls
        /// that are not interactable. This stub steps through enabled controls in the order
        /// Engine.All returns them, interactable or not.
        /// </summary>
        Selectable Neighbour(int step)
        {
            List<Selectable> all = Engine.All<Selectable>().FindAll(s => s.enabled);
            int index = all.IndexOf(this) + step;
            return all.Contains(this) && index >= 0 && index < all.Count ? all[index] : null;
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : Events.UnityEvent<bool> { }

        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;

        /// <summary>In a group, switching on turns the others off first, and the last one on stays on unless the group allows none.</summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                List<Toggle> others = m_Group == null ? new List<Toggle>() : Engine.All<Toggle>().FindAll(t => t != this && t.m_Group == m_Group);
                if (!value && m_Group != null && !m_Group.allowSwitchOff && !others.Exists(t => t.isOn)) return;
                m_IsOn = value;
                if (value) foreach (Toggle other in others) other.isOn = false;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] bool m_AllowSwitchOff;

        public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : Events.UnityEvent<float> { }

        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1;
        [SerializeField] float m_Value;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float value
        {
            get { return m_Value; }
            set
            {
                float clamped = System.Math.Max(m_MinValue, System.Math.Min(m_MaxValue, value));
                if (m_Value == clamped) return;
                m_Value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Password }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        public class OnChangeEvent : Events.UnityEvent<string> { }

        public class SubmitEvent : Events.UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] ContentType m_ContentType;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        /// <summary>Asked for each typed character; '\0' drops it.</summary>
        public OnValidateInput onValidateInput { get; set; }
        public ContentType contentType { get { return m_ContentType; } set { m_ContentType = value; } }

        public string text
        {
            get { return m_Text; }
            set
            {
                if (m_Text == (value ?? "")) return;
                m_Text = value ?? "";
                onValueChanged.Invoke(m_Text);
            }
        }

        /// <summary>
        /// All three do nothing here. In Unity, ActivateInputField gives the field keyboard focus
        /// for editing, and ForceLabelUpdate refreshes the shown text at once.
        /// </summary>
        public void ForceLabelUpdate() { }
        public void ActivateInputField() { }
        public void DeactivateInputField() { }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
