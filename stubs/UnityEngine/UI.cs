// A plain stand-in for the Unity engine's UI, events, rendering enums, scenes and TextMesh Pro text
// (UnityEngine.UI, UnityEngine.Events, UnityEngine.Rendering, UnityEngine.SceneManagement, TMPro), written
// for this project with only the members its callers use. Nothing is drawn; a click is onClick.Invoke().
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => _calls.Add(call);
        public void Invoke() { foreach (var c in _calls.ToArray()) c(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> _calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => _calls.Add(call);
        public void Invoke(T0 arg0) { foreach (var c in _calls.ToArray()) c(arg0); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : MonoBehaviour
    {
        public class ToggleEvent : UnityEvent<bool> { }
        private bool _isOn;
        public ToggleEvent onValueChanged { get; } = new ToggleEvent();
        public bool isOn
        {
            get => _isOn;
            set { if (_isOn == value) return; _isOn = value; onValueChanged.Invoke(value); }
        }
        public void SetIsOnWithoutNotify(bool value) => _isOn = value;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1 }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>The one scene: valid for objects in it, not for assets or destroyed objects.</summary>
    public struct Scene
    {
        private readonly bool _valid;
        internal Scene(bool valid) { _valid = valid; }
        public bool IsValid() => _valid;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text { get; set; } = "";
    }
}
