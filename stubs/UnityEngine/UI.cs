// Stand-in for the engine's (Unity's) UI, event system and TextMesh Pro: graphics keep their state,
// the raycaster hits rects in screen pixels, buttons keep listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        List<(MonoBehaviour target, string method, object argument)> _persistent = new List<(MonoBehaviour, string, object)>();

        /// <summary>A call stored with its target, as a scene stores one; a cloned object calls its own copy.</summary>
        public void AddPersistentListener(MonoBehaviour target, string method, object argument = null) => _persistent.Add((target, method, argument));

        public void Invoke()
        {
            // Only persistent calls are held and run, by name through Host.Call. Unity's
            // UnityEvent also runs listeners added with AddListener, which this stub does not
            // have.
            foreach (var p in _persistent.ToArray()) Host.Call(p.target, p.method, p.argument == null ? null : new[] { p.argument });
        }

        internal UnityEvent Remapped(Dictionary<Object, Object> map)
        {
            var copy = (UnityEvent)MemberwiseClone();
            copy._persistent = _persistent.Select(p => (map.TryGetValue(p.target, out Object t) ? (MonoBehaviour)t : p.target, p.method, p.argument)).ToList();
            return copy;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
        public Rect GetPixelAdjustedRect() => rectTransform.rect;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
    }

    public struct SpriteState
    {
        public Sprite pressedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;
        public SpriteState spriteState { get; set; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick { get; private set; } = new ButtonClickedEvent();

        internal void Remap(Dictionary<Object, Object> map) { onClick = (ButtonClickedEvent)onClick.Remapped(map); }

        /// <summary>A press: the listeners run only while the button can be pressed.</summary>
        public void Press()
        {
            if (interactable && gameObject.activeInHierarchy) onClick.Invoke();
        }
    }

    /// <summary>Hits active raycast-target graphics under its canvas whose rect holds the point,
    /// topmost (drawn last) first.</summary>
    public class GraphicRaycaster : Behaviour
    {
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var hits = new List<Graphic>();
            Walk(transform, hits);
            foreach (Graphic g in Enumerable.Reverse(hits))
            {
                if (!g.raycastTarget || !g.enabled || !(g.transform is RectTransform r)) continue;
                Vector2 c = r.ScreenCenter(), s = r.sizeDelta;
                if (Math.Abs(eventData.position.x - c.x) <= s.x / 2 && Math.Abs(eventData.position.y - c.y) <= s.y / 2)
                    resultAppendList.Add(new RaycastResult { gameObject = g.gameObject });
            }
        }

        static void Walk(Transform t, List<Graphic> list)
        {
            if (!t.gameObject.activeInHierarchy) return;
            list.AddRange(t.gameObject._components.OfType<Graphic>());
            foreach (Transform c in t._children) Walk(c, list);
        }
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// The body is empty in this stub, so no layout is recomputed. In Unity this call rebuilds
        /// the layout of the root and its children at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour { }

    public class PointerEventData
    {
        /// <summary>
        /// The event system argument is ignored in this stub, whereas Unity's event data keeps it.
        /// </summary>
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public class TMP_Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public float alpha { get => color.a; set { Color c = color; c.a = value; color = c; } }
        public void SetText(string value) { text = value; }
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }
}
