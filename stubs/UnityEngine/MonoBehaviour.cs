// A plain stand-in for the Unity engine: behaviours, coroutines and the player's frame loop,
// with only the members that the game's scripts and the example call.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Component
    {
        internal bool Started;
        internal bool Removed;
        internal List<Routine> Routines = new List<Routine>();

        /// <summary>
        /// Runs the routine at once up to its first yield; the frame loop resumes it.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            var entry = new Routine { Body = routine, Frame = Engine.FrameCount };
            Routines.Add(entry);
            entry.Resume();
        }

        public void StopAllCoroutines() { Routines.Clear(); }
    }

    public class WaitForSeconds
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public class WaitForEndOfFrame
    {
    }

    internal class Routine
    {
        internal IEnumerator Body;
        internal int Frame;
        internal float Wait;
        internal bool Done;

        internal void Resume()
        {
            Done = !Body.MoveNext();
            Wait = Body.Current is WaitForSeconds seconds ? seconds.Seconds : 0f;
        }
    }

    /// <summary>
    /// The player's frame loop. A host starts a scene with Reset, builds its objects, then calls
    /// RunFrame until QuitRequested.
    /// </summary>
    public static class Engine
    {
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly Dictionary<System.Type, MethodInfo[]> _messages = new Dictionary<System.Type, MethodInfo[]>();

        internal static int FrameCount;

        /// <summary>True once Application.Quit was called, as when the player closes.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Empties the running scene for a new one.</summary>
        public static void Reset()
        {
            _behaviours.Clear();
            FrameCount = 0;
            QuitRequested = false;
            SceneManagement.SceneManager.ActiveScene = null;
        }

        /// <summary>
        /// One frame: Start once for each active behaviour that has not started, Update on each
        /// active behaviour, then the coroutines that were running before this frame.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            if (QuitRequested)
            {
                return;
            }
            FrameCount++;
            Time.deltaTime = deltaTime;
            MonoBehaviour[] behaviours = _behaviours.ToArray();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour.Started && behaviour.gameObject.activeSelf)
                {
                    behaviour.Started = true;
                    Send(behaviour, 1);
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.Started && behaviour.gameObject.activeSelf && !behaviour.Removed)
                {
                    Send(behaviour, 2);
                }
            }
            foreach (MonoBehaviour behaviour in _behaviours.ToArray())
            {
                foreach (Routine routine in behaviour.Routines.ToArray())
                {
                    if (routine.Frame < FrameCount && behaviour.Routines.Contains(routine) && (routine.Wait -= deltaTime) <= 0f)
                    {
                        routine.Resume();
                    }
                }
                behaviour.Routines.RemoveAll(r => r.Done);
            }
        }

        internal static void Wake(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                behaviour.Started = false;
                behaviour.Routines = new List<Routine>();
                _behaviours.Add(behaviour);
                Send(behaviour, 0);
            }
        }

        internal static void Remove(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                behaviour.Removed = true;
                _behaviours.Remove(behaviour);
            }
        }

        /// <summary>
        /// Calls Awake (0), Start (1) or Update (2), which the scripts may keep private, by name.
        /// </summary>
        private static void Send(MonoBehaviour behaviour, int message)
        {
            System.Type type = behaviour.GetType();
            if (!_messages.TryGetValue(type, out MethodInfo[] methods))
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                methods = new[] { type.GetMethod("Awake", flags, System.Type.EmptyTypes), type.GetMethod("Start", flags, System.Type.EmptyTypes), type.GetMethod("Update", flags, System.Type.EmptyTypes) };
                _messages[type] = methods;
            }
            methods[message]?.Invoke(behaviour, null);
        }
    }
}
