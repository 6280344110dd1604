// Stand-in for UnityEngine coroutines (Coroutine, YieldInstruction, WaitForEndOfFrame, WaitForSeconds, WaitUntil, WaitWhile; Unity engine), stepped by EngineHost.RunFrame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>
    /// Yielding this instruction does not wait for the physics step here: it matches no case in
    /// Coroutine.Advance and falls to the default, so the routine resumes after Update on the next
    /// frame, unlike Unity, which resumes it after the next FixedUpdate.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        private enum Wait
        {
            NextFrame,
            EndOfFrame,
            Seconds,
            Custom,
            Other
        }

        internal static readonly List<Coroutine> running = new List<Coroutine>();
        internal static bool inEndOfFramePass;

        internal MonoBehaviour owner;
        internal IEnumerator routine;
        private bool done;
        private Wait wait;
        private int resumeFrame;
        private float resumeTime;
        private CustomYieldInstruction custom;
        private readonly List<Coroutine> waiters = new List<Coroutine>();

        private Coroutine()
        {
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner, routine = routine };
            running.Add(c);
            c.Advance();
            return c;
        }

        internal void Stop()
        {
            done = true;
            running.Remove(this);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.owner == owner)
                {
                    c.Stop();
                }
            }
        }

        internal static void Clear()
        {
            running.Clear();
        }

        // Runs the routine to its next yield and decides when it resumes.
        private void Advance()
        {
            if (done)
            {
                return;
            }
            bool moved;
            try
            {
                moved = routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e, owner);
                moved = false;
            }
            if (done)
            {
                return;
            }
            if (!moved)
            {
                Finish();
                return;
            }
            object yielded = routine.Current;
            resumeFrame = Time.frameCount + 1;
            switch (yielded)
            {
                case null:
                    wait = Wait.NextFrame;
                    break;
                case WaitForEndOfFrame _:
                    wait = Wait.EndOfFrame;
                    resumeFrame = EngineHost.inFrame && !inEndOfFramePass ? Time.frameCount : Time.frameCount + 1;
                    break;
                case WaitForSeconds w:
                    wait = Wait.Seconds;
                    resumeTime = Time.time + w.seconds;
                    break;
                case CustomYieldInstruction cy:
                    wait = Wait.Custom;
                    custom = cy;
                    break;
                case Coroutine other:
                    WaitFor(other);
                    break;
                case IEnumerator nested:
                    WaitFor(Start(owner, nested));
                    break;
                default:
                    wait = Wait.NextFrame;
                    break;
            }
        }

        private void WaitFor(Coroutine other)
        {
            if (other.done)
            {
                wait = Wait.NextFrame;
                return;
            }
            wait = Wait.Other;
            other.waiters.Add(this);
        }

        private void Finish()
        {
            done = true;
            running.Remove(this);
            foreach (Coroutine waiter in waiters)
            {
                if (!waiter.done && waiter.wait == Wait.Other)
                {
                    waiter.Advance();
                }
            }
            waiters.Clear();
        }

        // After Update: routines waiting for the next frame, for time or for a condition.
        internal static void StepAfterUpdate()
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.done || Time.frameCount < c.resumeFrame)
                {
                    continue;
                }
                bool ready;
                switch (c.wait)
                {
                    case Wait.NextFrame:
                        ready = true;
                        break;
                    case Wait.Seconds:
                        ready = Time.time >= c.resumeTime;
                        break;
                    case Wait.Custom:
                        ready = !KeepWaiting(c);
                        break;
                    default:
                        ready = false;
                        break;
                }
                if (ready)
                {
                    c.Advance();
                }
            }
        }

        // After LateUpdate: routines waiting for the end of the frame.
        internal static void StepEndOfFrame()
        {
            inEndOfFramePass = true;
            try
            {
                foreach (Coroutine c in running.ToArray())
                {
                    if (!c.done && c.wait == Wait.EndOfFrame && Time.frameCount >= c.resumeFrame)
                    {
                        c.Advance();
                    }
                }
            }
            finally
            {
                inEndOfFramePass = false;
            }
        }

        private static bool KeepWaiting(Coroutine c)
        {
            try
            {
                return c.custom.keepWaiting;
            }
            catch (Exception e)
            {
                Debug.LogException(e, c.owner);
                c.Stop();
                return true;
            }
        }
    }
}
