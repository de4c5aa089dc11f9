// Stand-in for the DOTween plug-in (DG.Tweening): a tween engine stepped once a frame by the host
// on scaled time, with sequences, eases, ids, kills and the shortcuts the game uses.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    /// <summary>
    /// Only six eases exist in this stub, while DOTween offers many more, such as InOutQuad and
    /// OutBack.
    /// </summary>
    public enum Ease { Linear, InSine, OutQuad, OutCubic, OutElastic, OutBounce }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd }

    public abstract class Tween
    {
        internal object id, target;
        internal float duration, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal float amplitude = 1.70158f, period;
        internal TweenCallback onComplete;
        internal bool started, finished;

        /// <summary>Moves to a time within the tween; the start values are taken on the first call.</summary>
        internal abstract void Goto(float time);

        internal void Complete()
        {
            if (finished) return;
            Goto(duration);
            finished = true;
            onComplete?.Invoke();
        }

        internal float Eased(float t) => DOTween.Evaluate(ease, duration <= 0 ? 1 : Math.Min(1, t / duration), amplitude, period);
    }

    public class Tweener : Tween
    {
        readonly Action _start;
        readonly Action<float> _apply;
        internal Tweener(object target, float duration, Action start, Action<float> apply)
        {
            this.target = target; this.duration = duration; _start = start; _apply = apply;
        }
        internal override void Goto(float time)
        {
            if (!started) { started = true; _start?.Invoke(); }
            elapsed = time;
            if (target is UnityEngine.Object o && o == null) return;
            _apply(Eased(time));
        }
    }

    public class Sequence : Tween
    {
        readonly List<(float at, Tween tween, TweenCallback callback)> _items = new List<(float, Tween, TweenCallback)>();
        internal Sequence() { ease = Ease.Linear; }

        public Sequence Append(Tween t)
        {
            DOTween.Remove(t);
            _items.Add((duration, t, null));
            duration += t.duration;
            return this;
        }
        public Sequence AppendInterval(float interval) { duration += interval; return this; }
        public Sequence AppendCallback(TweenCallback callback) { _items.Add((duration, null, callback)); return this; }

        internal override void Goto(float time)
        {
            started = true;
            float t = Eased(time) * duration;
            elapsed = time;
            foreach (var item in _items.ToArray())
            {
                if (t + 1e-5f < item.at) break;
                if (item.callback != null)
                {
                    _items.Remove(item);
                    item.callback();
                }
                else if (!item.tween.finished)
                {
                    float local = Math.Min(t - item.at, item.tween.duration);
                    if (local >= item.tween.duration - 1e-5f) item.tween.Complete();
                    else item.tween.Goto(local);
                }
            }
        }
    }

    /// <summary>
    /// Nothing here advances by itself: DOTween drives its tweens from its own component every
    /// frame, while this stub moves them only when Step is called.
    /// </summary>
    public static class DOTween
    {
        static List<Tween> _active = new List<Tween>();

        static DOTween() { Host.Resetting += () => _active = new List<Tween>(); }

        internal static T Add<T>(T t) where T : Tween { _active.Add(t); return t; }
        internal static void Remove(Tween t) { _active.Remove(t); }

        public static Sequence Sequence() => Add(new Sequence());

        /// <summary>Kills the tweens with that id or target; complete plays them to their end first.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            var hit = _active.Where(t => Equals(t.id, targetOrId) || Equals(t.target, targetOrId)).ToList();
            foreach (Tween t in hit)
            {
                _active.Remove(t);
                if (complete) t.Complete();
                t.finished = true;
            }
            return hit.Count;
        }

        /// <summary>One step of every running tween, called by the host each frame.</summary>
        public static void Step(float dt)
        {
            foreach (Tween t in _active.ToArray())
            {
                if (t.finished || !_active.Contains(t)) continue;
                if (!t.started) t.Goto(0);
                float time = t.elapsed + dt;
                if (time >= t.duration) { _active.Remove(t); t.Complete(); }
                else t.Goto(time);
            }
        }

        internal static float Evaluate(Ease ease, float t, float amplitude, float period)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1 - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutCubic: return 1 - (float)Math.Pow(1 - t, 3);
                case Ease.OutElastic:
                    {
                        if (t <= 0 || t >= 1) return t <= 0 ? 0 : 1;
                        float p = period <= 0 ? 0.3f : period;
                        float a = Math.Max(1f, amplitude);
                        float s = p / (2 * (float)Math.PI) * (float)Math.Asin(1 / a);
                        return a * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t - s) * (2 * Math.PI) / p) + 1;
                    }
                case Ease.OutBounce:
                    {
                        const float n = 7.5625f, d = 2.75f;
                        if (t < 1 / d) return n * t * t;
                        if (t < 2 / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
                        if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
                        t -= 2.625f / d; return n * t * t + 0.984375f;
                    }
                default: return 1 - (1 - t) * (1 - t);
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween
        {
            t.ease = ease; t.amplitude = amplitude; t.period = period; return t;
        }
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        static Tweener To(object target, float duration, Action start, Action<float> apply) =>
            DOTween.Add(new Tweener(target, duration, start, apply));

        static Tweener Move(Transform t, float duration, Func<Vector3, Vector3> end, bool local)
        {
            Vector3 from = Vector3.zero, to = Vector3.zero;
            return To(t, duration, () => { from = local ? t.localPosition : t.position; to = end(from); },
                e => { Vector3 p = Vector3.LerpUnclamped(from, to, e); if (local) t.localPosition = p; else t.position = p; });
        }

        /// <summary>
        /// The snapping argument is ignored by every shortcut in this stub, while in DOTween true
        /// rounds the tweened values to whole numbers.
        /// </summary>
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) => Move(t, duration, _ => endValue, false);
        public static Tweener DOMoveY(this Transform t, float endValue, float duration, bool snapping = false) => Move(t, duration, p => new Vector3(p.x, endValue, p.z), false);
        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false) => Move(t, duration, p => new Vector3(p.x, endValue, p.z), true);

        public static Tweener DOBlendableLocalMoveBy(this Transform t, Vector3 byValue, float duration, bool snapping = false)
        {
            Vector3 applied = Vector3.zero;
            return To(t, duration, null, e => { Vector3 next = byValue * e; t.localPosition += next - applied; applied = next; });
        }

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration)
        {
            Vector3 from = Vector3.zero;
            return To(t, duration, () => from = t.localScale, e => t.localScale = Vector3.LerpUnclamped(from, endValue, e));
        }
        public static Tweener DOScale(this Transform t, float endValue, float duration) => DOScale(t, Vector3.one * endValue, duration);
        public static Tweener DOScaleY(this Transform t, float endValue, float duration)
        {
            Vector3 from = Vector3.zero;
            return To(t, duration, () => from = t.localScale, e => t.localScale = new Vector3(t.localScale.x, from.y + (endValue - from.y) * e, t.localScale.z));
        }

        static Tweener Rotate(Transform t, Vector3 endValue, float duration, RotateMode mode, bool local)
        {
            Quaternion startRot = Quaternion.identity;
            Vector3 from = Vector3.zero, delta = Vector3.zero;
            return To(t, duration, () =>
            {
                startRot = local ? t.localRotation : t.rotation;
                from = startRot.eulerAngles;
                delta = endValue - from;
                if (mode == RotateMode.Fast)
                    for (int k = 0; k < 3; k++) { float d = ((delta[k] % 360) + 540) % 360 - 180; delta[k] = d; }
            }, e =>
            {
                Quaternion q = mode == RotateMode.WorldAxisAdd ? Quaternion.Euler(endValue * e) * startRot
                    : Quaternion.Euler(from + delta * e);
                if (local) t.localRotation = q; else t.rotation = q;
            });
        }
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) => Rotate(t, endValue, duration, mode, false);
        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) => Rotate(t, endValue, duration, mode, true);

        /// <summary>An arc of the given height ending at endValue, as a Sequence.</summary>
        public static Sequence DOJump(this Transform t, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            Vector3 from = Vector3.zero;
            var hop = new Tweener(t, duration, () => from = t.position, e =>
            {
                float f = (e * numJumps) % 1f;
                if (e >= 1f) f = 0;
                t.position = Vector3.LerpUnclamped(from, endValue, e) + Vector3.up * (4 * jumpPower * f * (1 - f));
            }) { ease = Ease.Linear };
            Sequence s = DOTween.Sequence().Append(hop);
            s.target = t;
            return s;
        }

        public static int DOKill(this Component t, bool complete = false) => DOTween.Kill(t, complete);
    }

    public static class ShortcutExtensions46
    {
        public static Tweener DOFade(this Graphic g, float endValue, float duration)
        {
            float from = 0;
            return DOTween.Add(new Tweener(g, duration, () => from = g.color.a, e => { Color c = g.color; c.a = from + (endValue - from) * e; g.color = c; }));
        }

        static Tweener Anchor(RectTransform r, float endValue, float duration, bool x)
        {
            Vector2 from = Vector2.zero;
            return DOTween.Add(new Tweener(r, duration, () => from = r.anchoredPosition, e =>
            {
                Vector2 p = r.anchoredPosition;
                if (x) p.x = from.x + (endValue - from.x) * e; else p.y = from.y + (endValue - from.y) * e;
                r.anchoredPosition = p;
            }));
        }
        public static Tweener DOAnchorPosX(this RectTransform r, float endValue, float duration, bool snapping = false) => Anchor(r, endValue, duration, true);
        public static Tweener DOAnchorPosY(this RectTransform r, float endValue, float duration, bool snapping = false) => Anchor(r, endValue, duration, false);
    }
}
