// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityAction) and UI components (UnityEngine.UI plus
// Canvas, CanvasGroup, Animator): plain state holders, nothing is drawn or laid out.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    internal class PersistentCall
    {
        internal Object target; internal MethodInfo method; internal object[] args;
        internal void Invoke(object eventArg)
        {
            if (!target) return;
            var a = args ?? (method.GetParameters().Length == 1 ? new[] { eventArg } : null);
            try { method.Invoke(target, a); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
    }

    // Persistent (view-wired) calls run first and survive RemoveAllListeners, as in Unity.
    public abstract class UnityEventBase
    {
        internal List<PersistentCall> persistent = new List<PersistentCall>();
        internal UnityEventBase CloneFor(Func<Object, Object> remap)
        {
            var e = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            e.persistent = persistent.Select(p => new PersistentCall { target = remap(p.target), method = p.method, args = p.args }).ToList();
            return e;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke()
        {
            foreach (var p in persistent.ToList()) p.Invoke(null);
            foreach (var c in calls.ToList()) c();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke(T0 arg)
        {
            foreach (var p in persistent.ToList()) p.Invoke(arg);
            foreach (var c in calls.ToList()) c(arg);
        }
    }
}

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public sealed class Canvas : Behaviour { public RenderMode renderMode { get; set; } }
    public sealed class CanvasGroup : Behaviour { public float alpha { get; set; } = 1f; }
    // No animation clips here: the last trigger set is kept for the host and tests to read.
    public class Animator : Behaviour
    {
        public string LastTrigger { get; private set; }
        public void SetTrigger(string name) => LastTrigger = name;
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public abstract class Graphic : MonoBehaviour { public Color color { get; set; } = new Color(1, 1, 1, 1); }
    public class Text : Graphic { string t = ""; public string text { get => t; set => t = value ?? ""; } }
    public class Image : Graphic { public Sprite sprite { get; set; } }

    public class Selectable : MonoBehaviour { public bool interactable { get; set; } = true; }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        string t = "";
        public string text { get => t; set => t = value ?? ""; }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        float min, max = 1, v;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float minValue { get => min; set { min = value; Set(v); } }
        public float maxValue { get => max; set { max = value; Set(v); } }
        public float value { get => v; set => Set(value); }
        void Set(float x)
        {
            x = Math.Clamp(x, Math.Min(min, max), Math.Max(min, max));
            if (x == v) return;
            v = x;
            onValueChanged.Invoke(v);
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }
        Vector2 pos = new Vector2(0, 1);
        public RectTransform content { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        // Every set fires, as a drag to the bottom does in Unity: there, added cells move the list off the bottom first.
        public float verticalNormalizedPosition { get => pos.y; set { pos.y = value; onValueChanged.Invoke(pos); } }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { } // no layout here
    }
}
