// Stands in for the uniSWF Flash-UI renderer: its tweener. A tween moves the target's named numeric
// fields/properties linearly to the given values over args["time"] seconds after args["delay"],
// one step per engine frame, then calls args["onComplete"] (no argument, or the target if it takes one).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace pumpkin.tweener
{
    public class TweenerObj
    {
        public readonly object target;
        public readonly float time;
        public readonly float delay;
        public readonly Delegate onComplete;
        public float elapsed;
        internal readonly List<MemberInfo> members = new List<MemberInfo>();
        internal readonly List<double> to = new List<double>();
        internal List<double> from;

        internal TweenerObj(object target, Hashtable args)
        {
            this.target = target;
            time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 0f;
            delay = args.ContainsKey("delay") ? Convert.ToSingle(args["delay"]) : 0f;
            onComplete = args["onComplete"] as Delegate;
            foreach (DictionaryEntry entry in args)
            {
                var key = (string)entry.Key;
                if (key == "time" || key == "delay" || key == "onComplete")
                {
                    continue;
                }
                var member = (MemberInfo)target.GetType().GetProperty(key) ?? target.GetType().GetField(key);
                if (member != null)
                {
                    members.Add(member);
                    to.Add(Convert.ToDouble(entry.Value));
                }
            }
        }

        // Hooked to the engine's frame end; a Host.Reset drops the hook, and with it the tween.
        internal void Advance()
        {
            elapsed += UnityEngine.Time.deltaTime;
            if (elapsed < delay)
            {
                return;
            }
            if (from == null)
            {
                from = members.ConvertAll(m => Convert.ToDouble(Get(m)));
            }
            float t = time <= 0f ? 1f : Math.Min(1f, (elapsed - delay) / time);
            for (int i = 0; i < members.Count; i++)
            {
                Set(members[i], from[i] + (to[i] - from[i]) * t);
            }
            if (t >= 1f)
            {
                Stop();
                if (onComplete is Action done)
                {
                    done();
                }
                else if (onComplete != null)
                {
                    onComplete.DynamicInvoke(target);
                }
            }
        }

        internal void Stop()
        {
            UnityEngine.Host.FrameEnded -= Advance;
            Tweener.s_tweens.Remove(this);
        }

        private object Get(MemberInfo m)
        {
            return m is PropertyInfo p ? p.GetValue(target) : ((FieldInfo)m).GetValue(target);
        }

        private void Set(MemberInfo m, double value)
        {
            if (m is PropertyInfo p)
            {
                p.SetValue(target, Convert.ChangeType(value, p.PropertyType));
            }
            else
            {
                var f = (FieldInfo)m;
                f.SetValue(target, Convert.ChangeType(value, f.FieldType));
            }
        }
    }

    public static class Tweener
    {
        internal static readonly List<TweenerObj> s_tweens = new List<TweenerObj>();

        public static TweenerObj addTween(object target, Hashtable args)
        {
            var tween = new TweenerObj(target, args);
            s_tweens.Add(tween);
            UnityEngine.Host.FrameEnded += tween.Advance;
            return tween;
        }

        public static void removeTweens(object target)
        {
            foreach (var tween in s_tweens.FindAll(tw => tw.target == target))
            {
                tween.Stop();
            }
        }
    }
}
