// Stand-in for the game engine's object model (UnityEngine): objects that read as null once
// destroyed, game objects with components, transforms and scripts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool mDestroyed;

        public string name { get; set; }

        internal static bool Alive(Object o)
        {
            return !ReferenceEquals(o, null) && !o.mDestroyed;
        }

        public static implicit operator bool(Object o) { return Alive(o); }

        public static bool operator ==(Object a, Object b)
        {
            return Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object other) { return other is Object && this == (Object)other; }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            // Only objects built as Prefab can be cloned here; anything else fails the cast,
            // whereas Unity clones any object.
            GameObject clone = ((Prefab)original).mBuild();
            clone.name = original.name + "(Clone)";
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            return clone;
        }

        /// <summary>
        /// Takes effect at the end of the frame; null and destroyed objects are ignored.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (Alive(obj))
            {
                Player.mDestroyQueue.Add(obj);
            }
        }

        /// <summary>
        /// A component passed here fails the cast, whereas Unity keeps the component's game object.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            ((GameObject)target).mKeep = true;
        }
    }

    internal class Prefab : Object
    {
        internal Func<GameObject> mBuild;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> mComponents = new List<Component>();
        internal bool mKeep;

        public string tag = "Untagged";
        public int layer;
        public bool active = true;
        public readonly Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            Player.mObjects.Add(this);
            transform = AddComponent<Transform>();
        }

        internal bool activeInHierarchy
        {
            get { return active && !mDestroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public Animation animation { get { return GetComponent<Animation>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }

        public void SetActiveRecursively(bool state)
        {
            active = state;
            foreach (Transform child in transform.mChildren)
            {
                child.gameObject.SetActiveRecursively(state);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(string className)
        {
            // Only types in the UnityEngine namespace are found, so a game script's name gives a
            // null type and the call throws.
            return AddComponent(Type.GetType("UnityEngine." + className));
        }

        private Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            mComponents.Add(component);
            // Awake runs at once, even on an inactive object, whereas Unity waits until the object
            // is active.
            Player.Call(component, "Awake");
            return component;
        }

        public Component GetComponent(Type type)
        {
            return mComponents.FirstOrDefault(type.IsInstanceOfType);
        }

        public T GetComponent<T>() where T : Component
        {
            return mComponents.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>() where T : Component
        {
            return mComponents.OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        /// <summary>
        /// This object's and its descendants', depth first, over active objects.
        /// </summary>
        public T[] GetComponentsInChildren<T>() where T : Component
        {
            if (!activeInHierarchy)
            {
                return new T[0];
            }
            return GetComponents<T>().Concat(transform.mChildren.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
        }

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, false);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, true);
        }

        private void SendMessage(string methodName, object value, bool withValue)
        {
            // A method that no script has is passed over silently, whereas Unity's default logs an
            // error.
            foreach (MonoBehaviour script in mComponents.OfType<MonoBehaviour>().ToArray())
            {
                if (withValue)
                {
                    Player.Call(script, methodName, value);
                }
                else
                {
                    Player.Call(script, methodName);
                }
            }
        }

        public static GameObject Find(string name)
        {
            return Player.Live().FirstOrDefault(o => o.name == name);
        }

        public static GameObject FindWithTag(string tag)
        {
            return Player.Live().FirstOrDefault(o => o.tag == tag);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Player.Live().Where(o => o.tag == tag).ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }
        public Animation animation { get { return gameObject.animation; } }
        public Collider collider { get { return gameObject.collider; } }
        public Camera camera { get { return gameObject.GetComponent<Camera>(); } }

        public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() where T : Component { return gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() where T : Component { return gameObject.GetComponentsInChildren<T>(); }
    }

    /// <summary>
    /// Children follow their parent's moves, keeping their offset from it.
    /// </summary>
    public class Transform : Component
    {
        internal readonly List<Transform> mChildren = new List<Transform>();
        private Vector3 mPosition;
        private Transform mParent;

        /// <summary>
        /// Setting rotation neither turns nor moves children, unlike Unity.
        /// </summary>
        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Vector3 position
        {
            get { return mPosition; }
            set
            {
                Vector3 move = value - mPosition;
                mPosition = value;
                foreach (Transform child in mChildren)
                {
                    child.position += move;
                }
            }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value.x, value.y, value.z); }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Transform parent
        {
            get { return mParent; }
            set
            {
                if (mParent != null)
                {
                    mParent.mChildren.Remove(this);
                }
                mParent = value;
                if (value != null)
                {
                    value.mChildren.Add(this);
                }
            }
        }

        public Transform Find(string name)
        {
            return mChildren.FirstOrDefault(c => c.gameObject.name == name);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool mStarted;

        public void StartCoroutine(IEnumerator routine)
        {
            Player.StartCoroutine(this, routine);
        }
    }

    public class WaitForSeconds
    {
        internal float mSeconds;

        public WaitForSeconds(float seconds)
        {
            mSeconds = seconds;
        }
    }
}
