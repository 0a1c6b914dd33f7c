// Stand-in for Unity's UnityEngine (the engine is not available here): objects, components and the
// transform hierarchy, doing the plain thing the game's scripts rely on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

    public class Object {
        string objectName;
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        /// <summary>
        /// The object goes at the end of the frame; from then on it compares equal to null.
        /// </summary>
        public static void Destroy(Object obj) {
            PlayerLoop.destroyQueue.Add(obj);
        }

        static bool IsNull(Object obj) => ReferenceEquals(obj, null) || obj.destroyed;

        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object obj ? this == obj : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";
    }

    public enum PrimitiveType { Sphere }

    public enum Space { World, Self }

    public class GameObject : Object {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        /// <summary>
        /// Any string is accepted here; Unity throws when a tag that is not defined is assigned.
        /// </summary>
        public string tag = "Untagged";
        public Transform transform { get; }

        public GameObject(string name) {
            this.name = name;
            all.Add(this);
            transform = AddComponent<Transform>();
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only Awake is sent on activation, and AddComponent does the same. Unity also sends
        /// OnEnable, and OnDisable on deactivation, which this stub never does.
        /// </summary>
        public void SetActive(bool value) {
            active = value;
            if (activeInHierarchy) {
                AwakeAll(this);
            }
        }

        static void AwakeAll(GameObject go) {
            foreach (Component c in go.components.ToArray()) {
                if (c is MonoBehaviour b) {
                    b.AwakeOnce();
                }
            }
            foreach (Transform child in go.transform.children.ToArray()) {
                if (child.gameObject.activeSelf) {
                    AwakeAll(child.gameObject);
                }
            }
        }

        public T AddComponent<T>() where T : Component {
            T component = Activator.CreateInstance<T>();
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour b && activeInHierarchy) {
                b.AwakeOnce();
            }
            return component;
        }

        public T GetComponent<T>() {
            foreach (Component c in components) {
                if (c is T found) {
                    return found;
                }
            }
            return default;
        }

        public Component GetComponent(string type) => components.Find(c => c.GetType().Name == type);

        /// <summary>
        /// Depth first through active objects only, this one first.
        /// </summary>
        public T GetComponentInChildren<T>() {
            if (!activeInHierarchy) {
                return default;
            }
            T found = GetComponent<T>();
            if (found != null) {
                return found;
            }
            foreach (Transform child in transform.children) {
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) {
                    return found;
                }
            }
            return default;
        }

        /// <summary>
        /// Calls the named method on every behaviour of this object that has one.
        /// </summary>
        public void SendMessage(string methodName) {
            bool received = false;
            foreach (Component c in components.ToArray()) {
                MethodInfo method = PlayerLoop.Method(c.GetType(), methodName);
                if (c is MonoBehaviour && method != null) {
                    received = true;
                    PlayerLoop.Call(method, c);
                }
            }
            if (!received) {
                Debug.Log("SendMessage " + methodName + " has no receiver!");
            }
        }

        /// <summary>
        /// Compares whole names only; Unity's Find also treats a name containing '/' as a path.
        /// </summary>
        public static GameObject Find(string name) => all.Find(g => g.name == name && g.activeInHierarchy);

        public static GameObject CreatePrimitive(PrimitiveType type) {
            GameObject primitive = new GameObject(type.ToString());
            // Unity's primitive also gets a MeshFilter; this one has only the renderer and the
            // collider.
            primitive.AddComponent<MeshRenderer>();
            primitive.AddComponent<SphereCollider>();
            return primitive;
        }

        internal void DestroyNow() {
            destroyed = true;
            foreach (Component c in components) {
                c.destroyed = true;
            }
            foreach (Transform child in transform.children.ToArray()) {
                child.gameObject.DestroyNow();
            }
            transform.SetParent(null);
            all.Remove(this);
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag => gameObject.tag;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Behaviour : Component {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour {
        internal bool awoken;
        internal bool started;

        internal void AwakeOnce() {
            if (!awoken) {
                awoken = true;
                PlayerLoop.Send(this, "Awake");
            }
        }

        /// <summary>
        /// Calls the named method, private ones too, after the given seconds of game time.
        /// </summary>
        public void Invoke(string methodName, float time) {
            PlayerLoop.invokes.Add(new PlayerLoop.Invocation(this, methodName, Time.timeAsDouble + time));
        }

        public void CancelInvoke(string methodName) {
            PlayerLoop.invokes.RemoveAll(i => ReferenceEquals(i.target, this) && i.methodName == methodName);
        }

        public Coroutine StartCoroutine(IEnumerator routine) {
            Coroutine coroutine = new Coroutine(this, routine);
            coroutine.Step();
            return coroutine;
        }
    }

    public class Transform : Component {
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>
        /// Position is stored per object, so moving a parent leaves its children's positions
        /// unchanged. In Unity, position is in world space and children follow their parent.
        /// </summary>
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value.x, value.y, value.z); }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Transform parent { get; private set; }
        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent) {
            if (!ReferenceEquals(parent, null)) {
                parent.children.Remove(this);
            }
            parent = newParent;
            if (!ReferenceEquals(newParent, null)) {
                newParent.children.Add(this);
            }
        }

        /// <summary>
        /// Moves the object in its own space, or along the world's axes.
        /// </summary>
        public void Translate(Vector3 translation, Space relativeTo = Space.Self) {
            position += relativeTo == Space.World ? translation : rotation * translation;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute {
    }
}
