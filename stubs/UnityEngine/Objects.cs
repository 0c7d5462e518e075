// Stand-in for the engine's object model (UnityEngine): Object, GameObject, Component, Behaviour,
// MonoBehaviour and Transform. It draws nothing; it keeps the hierarchy, copies it on Instantiate and
// lets Engine run the scripts' messages. Not the engine; written from the game's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objectName;
        internal bool destroyed;
        public string name { get => this is Component c && c.gameObject != null ? c.gameObject.name : objectName; set { if (this is Component c && c.gameObject != null) c.gameObject.name = value; else objectName = value; } }

        static bool IsNull(Object o) => (object)o == null || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Engine.Clone(original, position, rotation);

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj) { if (obj) Engine.pendingDestroy.Add(obj); }

        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject g = obj is GameObject go ? go : ((Component)obj).gameObject;
            // Unity ignores DontDestroyOnLoad on an object that is not a root and only warns; this
            // stub instead marks the root of the object's hierarchy as kept.
            g.transform.root.gameObject.kept = true;
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isPrefab, kept, selfActive = true;
        public Transform transform { get; }
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            Engine.objects.Add(this);
        }

        public GameObject gameObject => this;
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => selfActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            selfActive = value;
            // Unity runs OnDisable when an object goes inactive and OnEnable when it comes back;
            // this stub does nothing on false and on true only calls Engine.AwakeTree.
            if (value && activeInHierarchy) Engine.AwakeTree(this);
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is Collider collider) Physics.colliders.Add(collider);
            if (c is Rigidbody body) Physics.bodies.Add(body);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            Attach(c);
            if (activeInHierarchy) Engine.AwakeTree(this);
            return c;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in components) if (c is T t && !c.destroyed) return t;
            return null;
        }

        public T GetComponentInChildren<T>() where T : class
        {
            if (!activeInHierarchy) return null;
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in transform.children)
            {
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return null;
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            // Unity sends no message to an inactive GameObject; this stub never checks
            // activeInHierarchy, so inactive objects still receive it.
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour b && !b.destroyed) received |= Engine.Call(b, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>Only active scene objects are found; prefabs are not.</summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject g in Engine.objects)
                if (!g.destroyed && !g.isPrefab && g.name == name && g.activeInHierarchy) return g;
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() where T : class => gameObject.GetComponentInChildren<T>();
        public void SendMessage(string methodName, object value, SendMessageOptions options) => gameObject.SendMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// In Unity enabled is a property whose change runs OnEnable or OnDisable; here it is a
        /// plain field and setting it runs nothing.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        /// <summary>Runs at once up to the first yield, then goes on from Engine's frames.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopAllCoroutines() => Engine.StopCoroutines(this);
    }

    public class Transform : Component, IEnumerable
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;
        internal long stamp;

        void Touch() { stamp = ++Engine.transformStamp; }
        /// <summary>The newest change on the way to the root: a cached world value stays good while it is unchanged.</summary>
        internal long ChainStamp => parentTransform == null ? stamp : Math.Max(stamp, parentTransform.ChainStamp);

        public Vector3 localPosition { get => localPos; set { localPos = value; Touch(); } }
        public Quaternion localRotation { get => localRot; set { localRot = value; Touch(); } }
        public Vector3 localScale { get => localScl; set { localScl = value; Touch(); } }
        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public Transform root => parentTransform == null ? this : parentTransform.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        internal Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPos + localRot * Vector3.Scale(localScl, p);
            return parentTransform == null ? local : parentTransform.TransformPoint(local);
        }

        internal Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentTransform != null) p = parentTransform.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRot) * (p - localPos);
            return new Vector3(localScl.x == 0 ? 0 : v.x / localScl.x, localScl.y == 0 ? 0 : v.y / localScl.y, localScl.z == 0 ? 0 : v.z / localScl.z);
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPos : parentTransform.TransformPoint(localPos);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRot : parentTransform.rotation * localRot;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 lossyScale => parentTransform == null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl);
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public void Rotate(Vector3 eulers) { localRotation = localRot * Quaternion.Euler(eulers); }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        internal void Detach()
        {
            parentTransform?.children.Remove(this);
            parentTransform = null;
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (newParent != null && newParent.gameObject.isPrefab != gameObject.isPrefab) Engine.MarkPrefab(gameObject, newParent.gameObject.isPrefab);
            Touch();
            if (worldPositionStays)
            {
                rotation = rot;
                position = pos;
                Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
                if (ps.x != 0 && ps.y != 0 && ps.z != 0) localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
            if (gameObject.activeInHierarchy) Engine.AwakeTree(gameObject);
        }
    }
}
