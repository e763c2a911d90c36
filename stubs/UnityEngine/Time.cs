// Stand-in for Unity's player loop: Time.time, InvokeRepeating and coroutines. Nothing runs by itself:
// the stand-in-only call Time.Play(seconds) plays the loop for that long, advancing Time.time.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }

        // Stand-in only: plays the loop for the given seconds, calling each repeating invoke when it is due.
        public static void Play(float seconds)
        {
            Scheduler.Play(seconds);
        }
    }

    internal static class Scheduler
    {
        private class Repeat
        {
            public MonoBehaviour target;
            public string method;
            public float due;
            public float rate;
        }

        private static readonly List<Repeat> s_repeats = new List<Repeat>();
        private static readonly List<IEnumerator> s_routines = new List<IEnumerator>();

        internal static void Add(MonoBehaviour target, string method, float delay, float rate)
        {
            s_repeats.Add(new Repeat { target = target, method = method, due = Time.time + delay, rate = rate });
        }

        internal static void Cancel(MonoBehaviour target)
        {
            s_repeats.RemoveAll(r => ReferenceEquals(r.target, target));
        }

        internal static void Cancel(Component target)
        {
            if (target is MonoBehaviour behaviour)
            {
                Cancel(behaviour);
            }
        }

        internal static void Start(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                s_routines.Add(routine);
            }
        }

        internal static void Play(float seconds)
        {
            float end = Time.time + seconds;
            // Each Play call steps every coroutine once, whatever the seconds or the yielded
            // value; Unity resumes them frame by frame and honours waits such as WaitForSeconds.
            foreach (IEnumerator routine in s_routines.ToArray())
            {
                if (!routine.MoveNext())
                {
                    s_routines.Remove(routine);
                }
            }
            while (true)
            {
                Repeat next = s_repeats.Where(r => r.due <= end).OrderBy(r => r.due).FirstOrDefault();
                if (next == null)
                {
                    break;
                }
                Time.time = System.Math.Max(Time.time, next.due);
                next.due += next.rate;
                Messages.Send(next.target, next.method);
            }
            Time.time = end;
        }
    }
}
