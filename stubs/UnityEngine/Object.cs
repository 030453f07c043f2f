// Stand-in for the Unity engine: objects, components and their transforms, written from the scripts' calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int _ids;
        readonly int _id = ++_ids;
        internal bool _destroyed;
        string _name = "";

        public virtual string name { get { return _name; } set { _name = value; } }
        public int GetInstanceID() { return _id; }

        static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o._destroyed; }
        public static implicit operator bool(Object o) { return Alive(o); }
        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null)) return !Alive(b);
            if (ReferenceEquals(b, null)) return !Alive(a);
            return false;
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object x ? this == x : o == null && !Alive(this); }
        public override int GetHashCode() { return _id; }
        public override string ToString() { return name; }

        /// <summary>
        /// Only GameObjects and components are cloned here. Unity's `Instantiate` also copies other
        /// objects, such as ScriptableObjects.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            Host._building++;
            GameObject clone;
            try { clone = Clone(source, map); }
            finally { Host._building--; }
            clone.name = source.name + "(Clone)";
            clone.transform.SetParent(parent, false);
            foreach (var pair in map)
                if (pair.Key is Component c && !(c is Transform)) Serialization.Copy(c, (Component)pair.Value, map);
            Host.Activate(clone);
            return (T)map[original];
        }

        static GameObject Clone(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            go._active = source._active;
            map[source] = go;
            foreach (var c in source._components)
            {
                if (c is Transform t)
                {
                    if (t is RectTransform r) go.AddComponent<RectTransform>().sizeDelta = r.sizeDelta;
                    go.transform._lp = t._lp; go.transform._lr = t._lr; go.transform._ls = t._ls;
                    map[t] = go.transform;
                }
                else map[c] = go.AddComponent(c.GetType());
            }
            foreach (var child in source.transform._children)
                Clone(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        public static void Destroy(Object o)
        {
            if (o is GameObject || o is Component) Host._toDestroy.Add(o);
            else if (!ReferenceEquals(o, null)) o._destroyed = true;
        }

        public static void DontDestroyOnLoad(Object o)
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject._keep = true;
        }

        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object[] FindObjectsOfType(Type type)
        {
            return Host._objects.Where(g => g.activeInHierarchy).SelectMany(g => g._components)
                .Where(c => type.IsInstanceOfType(c)).ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _active = true, _asset, _keep;

        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
            Host._objects.Add(this);
        }

        void Attach(Component c) { c._go = this; _components.Add(c); }

        public Transform transform { get { return (Transform)_components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return _active; } }
        public bool activeInHierarchy
        {
            get { return _active && (transform._parent == null || transform._parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (_active == value) return;
            bool was = activeInHierarchy;
            _active = value;
            if (was != activeInHierarchy) Host.Propagate(this, !was);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in req.types)
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            var c = (Component)Activator.CreateInstance(type, true);
            if (c is RectTransform rect)
            {
                var old = transform;
                rect._parent = old._parent; rect._lp = old._lp; rect._lr = old._lr; rect._ls = old._ls;
                rect._children.AddRange(old._children);
                foreach (var ch in rect._children) ch._parent = rect;
                if (old._parent != null) old._parent._children[old._parent._children.IndexOf(old)] = rect;
                rect._go = this;
                _components[0] = rect;
                return rect;
            }
            Serialization.Fill(c, 0);
            Attach(c);
            if (c is Behaviour b) Host._behaviours.Add(b);
            if (activeInHierarchy && !_asset && Host._building == 0) Host.Activate(c);
            return c;
        }

        public Component GetComponent(Type type) { return _components.FirstOrDefault(c => type.IsInstanceOfType(c)); }
        public T GetComponent<T>()
        {
            foreach (var c in _components) if (c is T t) return t;
            return default(T);
        }
        public T[] GetComponents<T>() { return _components.OfType<T>().ToArray(); }
        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>();
            transform.Visit(t => { if (t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>()); });
            return list.ToArray();
        }

        public bool CompareTag(string tag) { return this.tag == tag; }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Host._objects.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
        }

        /// <summary>Calls the named method on each script of the object, as the engine does for its messages.</summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (var c in _components.ToArray()) Host.Send(c, methodName, value);
        }
    }

    public class Component : Object
    {
        internal GameObject _go;
        public GameObject gameObject { get { return _go; } }
        public Transform transform { get { return _go.transform; } }
        public override string name { get { return _go.name; } set { _go.name = value; } }
        public string tag { get { return _go.tag; } set { _go.tag = value; } }
        public T GetComponent<T>() { return _go.GetComponent<T>(); }
        public T[] GetComponents<T>() { return _go.GetComponents<T>(); }
        public T[] GetComponentsInChildren<T>() { return _go.GetComponentsInChildren<T>(); }
        public bool CompareTag(string tag) { return _go.CompareTag(tag); }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        internal bool _awoken, _onEnabled, _started;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (_awoken && _go.activeInHierarchy)
                {
                    if (value) Host.Activate(this);
                    else Host.Deactivate(this, false);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            Host._coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine._done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (var co in Host._coroutines) if (co._owner == this) co._done = true;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Unity calls `Awake` and `OnEnable` on a new ScriptableObject. This stub only fills its
        /// fields and calls neither.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var o = (T)Activator.CreateInstance(typeof(T), true);
            Serialization.Fill(o, 0);
            return o;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        internal Vector3 _lp;
        internal Quaternion _lr = Quaternion.identity;
        internal Vector3 _ls = Vector3.one;

        public Transform parent { get { return _parent; } set { SetParent(value, true); } }
        public Transform root { get { return _parent == null ? this : _parent.root; } }
        public int childCount { get { return _children.Count; } }
        public Transform GetChild(int index) { return _children[index]; }
        public IEnumerator GetEnumerator() { return _children.ToList().GetEnumerator(); }
        public int GetSiblingIndex() { return _parent == null ? 0 : _parent._children.IndexOf(this); }
        public void SetSiblingIndex(int index)
        {
            if (_parent == null) return;
            _parent._children.Remove(this);
            _parent._children.Insert(Math.Max(0, Math.Min(index, _parent._children.Count)), this);
        }

        /// <summary>
        /// With `worldPositionStays`, this keeps world position and rotation but leaves
        /// `localScale` as it was. Unity also adjusts `localScale` so that the world scale is kept.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position; Quaternion rot = rotation;
            bool was = gameObject.activeInHierarchy;
            if (_parent != null) _parent._children.Remove(this);
            _parent = p;
            if (p != null) p._children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
            if (was != gameObject.activeInHierarchy) Host.Propagate(gameObject, !was);
        }

        public Vector3 localPosition { get { return _lp; } set { _lp = value; } }
        public Vector3 localScale { get { return _ls; } set { _ls = value; } }

        public Vector3 position
        {
            get { return _parent == null ? _lp : _parent.TransformPoint(_lp); }
            set { _lp = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return _parent == null ? _lr : _parent.rotation * _lr; }
            set { _lr = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = _lp + _lr * Vector3.Scale(_ls, p);
            return _parent == null ? local : _parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = _parent == null ? p : _parent.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(_lr) * (local - _lp);
            return new Vector3(v.x / _ls.x, v.y / _ls.y, v.z / _ls.z);
        }

        internal void Visit(Action<Transform> action)
        {
            action(this);
            foreach (var ch in _children.ToList()) ch.Visit(action);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        public Rect rect { get { return new Rect(0, 0, sizeDelta.x, sizeDelta.y); } }
    }
}
