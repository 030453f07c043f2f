// Stand-in for the Unity engine: coroutines and their yield instructions, and the serializer's part that
// fills and copies script fields as the editor's scene and prefab data would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public class WaitForEndOfFrame : YieldInstruction { }

    public class WaitUntil : YieldInstruction
    {
        internal Func<bool> _done;
        public WaitUntil(Func<bool> predicate) { _done = predicate; }
    }

    public class WaitWhile : YieldInstruction
    {
        internal Func<bool> _done;
        public WaitWhile(Func<bool> predicate) { _done = () => !predicate(); }
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal readonly MonoBehaviour _owner;
        internal bool _done, _endOfFrame;
        int _frame;
        float _until = float.MinValue;
        Func<bool> _condition;
        Coroutine _waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { _owner = owner; _stack.Push(routine); }

        internal bool Ready(bool endOfFrame)
        {
            if (_done || _endOfFrame != endOfFrame || _frame == Time.frameCount) return false;
            if (Time.time < _until) return false;
            if (_waitFor != null && !_waitFor._done) return false;
            return _condition == null || _condition();
        }

        internal void Step()
        {
            _condition = null; _waitFor = null; _until = float.MinValue; _endOfFrame = false;
            while (!_done)
            {
                bool moved;
                try { moved = _stack.Peek().MoveNext(); }
                catch (Exception e) { Host.Exception(e); _done = true; return; }
                if (!moved)
                {
                    _stack.Pop();
                    if (_stack.Count == 0) _done = true;
                    continue;
                }
                object y = _stack.Peek().Current;
                if (y is IEnumerator nested) { _stack.Push(nested); continue; }
                if (y is WaitUntil u) { if (u._done()) continue; _condition = u._done; }
                else if (y is WaitWhile w) { if (w._done()) continue; _condition = w._done; }
                else if (y is Coroutine c) { if (c._done) continue; _waitFor = c; }
                else if (y is WaitForSeconds s) _until = Time.time + s._seconds;
                else if (y is WaitForEndOfFrame) _endOfFrame = true;
                _frame = Host._inEndOfFrame && _endOfFrame ? Time.frameCount : (Host._inFrame && !_endOfFrame ? Time.frameCount : -1);
                return;
            }
        }
    }

    static class Serialization
    {
        static bool Serialized(FieldInfo f, bool engine)
        {
            if (f.IsStatic || f.IsNotSerialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return engine || f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            for (; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
                   && t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialized(f, t.Assembly == typeof(Object).Assembly)) yield return f;
        }

        static bool SerializableClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Object).IsAssignableFrom(t) && t != typeof(string) && !t.IsArray;
        }

        static object New(Type t)
        {
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
        }

        /// <summary>Gives null serialized strings, arrays, lists and classes the empty values the editor's data holds.</summary>
        internal static void Fill(object o, int depth)
        {
            if (depth > 6 || o.GetType().Assembly == typeof(Object).Assembly) return;
            foreach (var f in Fields(o.GetType()))
            {
                Type t = f.FieldType;
                object v = f.GetValue(o);
                if (v == null)
                {
                    if (t == typeof(string)) v = "";
                    else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
                    else if (SerializableClass(t)) { v = New(t); Fill(v, depth + 1); }
                    if (v != null) f.SetValue(o, v);
                }
            }
        }

        /// <summary>Copies the serialized fields of a component into its clone, pointing references inside the copied hierarchy at the clone.</summary>
        internal static void Copy(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour b) ((Behaviour)to)._enabled = b._enabled;
            foreach (var f in Fields(from.GetType())) f.SetValue(to, Value(f.GetValue(from), map, 0));
        }

        static object Value(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || depth > 6) return v;
            if (v is Array a)
            {
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Value(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) list.Add(Value(e, map, depth + 1));
                return list;
            }
            // An instance of a class that is not serializable is shared between the original and
            // the clone here; Unity's Instantiate does not copy such an unserialized field.
            if (!t.IsValueType && !SerializableClass(t)) return v;
            object n = t.IsValueType ? v : New(t);
            // Inside a copied class or struct, this copies every instance field not marked
            // NonSerialized, including readonly fields and private ones without SerializeField,
            // whereas Unity copies only the fields it serializes.
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(n, Value(f.GetValue(v), map, depth + 1));
            return n;
        }
    }
}
