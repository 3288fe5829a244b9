// Stand-in for the DOTween package: tweens advance by Time.deltaTime once a frame; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum LoopType { Restart, Yoyo }

    public class Tween
    {
        internal object target;
        internal float duration, elapsed;
        internal bool started, paused, complete;
        internal Action begin;
        internal Action<float> apply;
        internal TweenCallback onComplete;
        internal int loops = 1, loop;
        internal LoopType loopType;

        public bool IsPlaying() => !paused && !complete;

        public void Kill() => DOTween.tweens.Remove(this);

        public void Restart()
        {
            elapsed = loop = 0;
            paused = complete = false;
            if (started)
            {
                apply(0);
            }
            if (!DOTween.tweens.Contains(this))
            {
                DOTween.tweens.Add(this);
            }
        }

        /// <summary>Moves the tween on by dt; true once it has completed.</summary>
        internal virtual bool Step(float dt)
        {
            if (!started)
            {
                started = true;
                begin?.Invoke();
            }
            elapsed += dt;
            while (elapsed >= duration && (loops < 0 || loop + 1 < loops) && duration > 0)
            {
                elapsed -= duration;
                loop++;
            }
            float t = duration > 0 ? Math.Min(elapsed / duration, 1) : 1;
            apply(loopType == LoopType.Yoyo && loop % 2 == 1 ? 1 - t : t);
            if (t < 1 || (loops >= 0 && loop + 1 < loops))
            {
                return false;
            }
            complete = true;
            onComplete?.Invoke();
            return true;
        }
    }

    public class Tweener : Tween
    {
    }

    /// <summary>Plays its interval, then each appended tween in order.</summary>
    public class Sequence : Tween
    {
        private readonly List<Tween> _items = new List<Tween>();
        private float _interval;

        public Sequence PrependInterval(float interval)
        {
            _interval += interval;
            return this;
        }

        public Sequence Append(Tween tween)
        {
            DOTween.tweens.Remove(tween);
            _items.Add(tween);
            return this;
        }

        /// <summary>
        /// This Step never invokes onComplete and ignores loops, so OnComplete and SetLoops on a
        /// sequence have no effect in this stub, unlike DOTween, where a sequence fires its
        /// completion callback and can loop.
        /// </summary>
        internal override bool Step(float dt)
        {
            _interval -= dt;
            if (_interval > 0)
            {
                return false;
            }
            while (_items.Count > 0 && _items[0].Step(-_interval))
            {
                _interval = 0;
                _items.RemoveAt(0);
            }
            _interval = 0;
            complete = _items.Count == 0;
            return complete;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        public static Sequence Sequence()
        {
            var sequence = new Sequence();
            tweens.Add(sequence);
            return sequence;
        }

        internal static Tweener Play(object target, float duration, Action begin, Action<float> apply)
        {
            var tween = new Tweener { target = target, duration = duration, begin = begin, apply = apply };
            tweens.Add(tween);
            return tween;
        }

        internal static void Step(float dt)
        {
            foreach (var tween in tweens.ToList())
            {
                if (tween.target is UnityEngine.Object o && !o || tween.complete)
                {
                    tweens.Remove(tween);
                }
                else if (!tween.paused && tween.Step(dt))
                {
                    tweens.Remove(tween);
                }
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            var start = Vector3.zero;
            return DOTween.Play(target, duration, () => start = target.localScale,
                t => target.localScale = Vector3.Lerp(start, endValue, t));
        }

        /// <summary>
        /// The elasticity argument is ignored here, and the shake is a plain decaying sine, unlike
        /// DOTween, which uses elasticity to shape the punch.
        /// </summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato,
            float elasticity)
        {
            var start = Vector3.zero;
            return DOTween.Play(target, duration, () => start = target.localScale,
                t => target.localScale = start + Punch(punch, vibrato, t));
        }

        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato,
            float elasticity)
        {
            var start = Vector3.zero;
            return DOTween.Play(target, duration, () => start = target.localPosition,
                t => target.localPosition = start + Punch(punch, vibrato, t));
        }

        /// <summary>A shake that dies down and is back at the start when t reaches 1.</summary>
        private static Vector3 Punch(Vector3 punch, int vibrato, float t) =>
            punch * (MathF.Sin(t * MathF.PI * Math.Max(vibrato, 1)) * (1 - t));

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            var start = target.color;
            return DOTween.Play(target, duration, () => start = target.color,
                t => target.color = Color.Lerp(start, endValue, t));
        }

        /// <summary>Pauses the tweens of that target.</summary>
        public static int DOPause(this Component target)
        {
            var found = DOTween.tweens.Where(t => ReferenceEquals(t.target, target)).ToList();
            found.ForEach(t => t.paused = true);
            return found.Count;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }

        public static T SetLoops<T>(this T tween, int loops, LoopType loopType) where T : Tween
        {
            tween.loops = loops;
            tween.loopType = loopType;
            return tween;
        }
    }
}
