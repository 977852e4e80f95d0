// The stand-in engine's message calls, coroutines and Invoke timers (not Unity names).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace StandIn
{
    // Calls Unity's messages (Awake, Update, SendMessage targets…) by name, at any access level and through overrides.
    public static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static MethodInfo[] Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out var found)) return found;
            var list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(UnityEngine.Object); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(Flags))
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition && !list.Exists(o => o.GetBaseDefinition() == m.GetBaseDefinition()))
                        list.Add(m);
            return cache[(type, name)] = list.ToArray();
        }

        public static bool Has(object target, string name) => Find(target.GetType(), name).Length > 0;

        // Calls the method; a method that returns IEnumerator on a MonoBehaviour is run as a coroutine.
        public static bool Send(object target, string name, object arg)
        {
            MethodInfo[] methods = Find(target.GetType(), name);
            if (methods.Length == 0) return false;
            object result = Invoke(target, methods, arg);
            if (result is IEnumerator e && target is MonoBehaviour mb) CoroutineRunner.Start(mb, e, name);
            return true;
        }

        public static object Call(object target, string name, object arg)
        {
            MethodInfo[] methods = Find(target.GetType(), name);
            if (methods.Length == 0) throw new MissingMethodException(target.GetType().Name, name);
            return Invoke(target, methods, arg);
        }

        static object Invoke(object target, MethodInfo[] methods, object arg)
        {
            MethodInfo m = Array.Find(methods, x => x.GetParameters().Length == (arg != null ? 1 : 0)) ?? methods[0];
            object[] args = m.GetParameters().Length == 0 ? null : new[] { arg };
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                Debug.LogException(ex.InnerException);
                return null;
            }
        }
    }

    public sealed class CoroutineRunner
    {
        public enum Phase { Update, Fixed, EndOfFrame }
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingOn;
        float waitUntil;
        public IEnumerator Root { get; }
        public string MethodName { get; }
        public bool Done { get; private set; }
        internal Coroutine handle;

        CoroutineRunner(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner; Root = routine; MethodName = methodName;
            stack.Push(routine);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            var r = new CoroutineRunner(owner, routine, methodName);
            r.handle = new Coroutine { runner = r };
            owner.coroutines.Add(r);
            r.Advance();
            return r.handle;
        }

        public void Stop() { Done = true; owner.coroutines.Remove(this); }

        internal static void Step(MonoBehaviour mb, Phase phase)
        {
            foreach (CoroutineRunner r in mb.coroutines.ToArray())
                if (!r.Done && r.Ready(phase)) r.Advance();
        }

        bool Ready(Phase phase)
        {
            switch (waitingOn)
            {
                case null: return phase == Phase.Update;
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
                case WaitForFixedUpdate _: return phase == Phase.Fixed;
                case WaitForSeconds _: return phase == Phase.Update && Time.time >= waitUntil;
                case Coroutine c: return phase == Phase.Update && (c.runner == null || c.runner.Done);
                case AsyncOperation op: return phase == Phase.Update && op.isDone;
                default: return phase == Phase.Update;
            }
        }

        void Advance()
        {
            waitingOn = null;
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Stop(); return; }
                if (Done) return;
                if (!more) { stack.Pop(); continue; }
                object current = top.Current;
                if (current is IEnumerator nested) { stack.Push(nested); continue; }
                if (current is WaitForSeconds w) waitUntil = Time.time + w.seconds;
                waitingOn = current;
                return;
            }
            Stop();
        }
    }

    public sealed class InvokeEntry
    {
        public string MethodName { get; }
        float due;
        readonly float repeat;
        public InvokeEntry(string methodName, float due, float repeat) { MethodName = methodName; this.due = due; this.repeat = repeat; }

        internal static void Step(MonoBehaviour mb)
        {
            foreach (InvokeEntry e in mb.invokes.ToArray())
            {
                if (Time.time < e.due - 1e-6f || !mb.invokes.Contains(e)) continue;
                if (e.repeat > 0) e.due += e.repeat; else mb.invokes.Remove(e);
                Messages.Call(mb, e.MethodName, null);
            }
        }
    }
}

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction { internal StandIn.CoroutineRunner runner; }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1; readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.realtimeSinceStartup + seconds;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1; return false;
            }
        }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }
    public partial class AsyncOperation : YieldInstruction
    {
        internal bool done;
        public virtual bool isDone => done;
        /// <summary>
        /// Progress is fixed at 0 until done and 1 after in this stub, while Unity's reports how
        /// far the operation has got.
        /// </summary>
        public virtual float progress => isDone ? 1f : 0f;
        public int priority { get; set; }
        /// <summary>
        /// A handler added after Complete is never called in this stub, while Unity calls a handler
        /// registered after completion at once.
        /// </summary>
        public event Action<AsyncOperation> completed;
        internal void Complete() { done = true; completed?.Invoke(this); }
    }
}
