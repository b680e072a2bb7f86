/*
 * Stand-in for the Unity engine (UnityEngine and UnityEngine.Networking), not the engine itself: only
 * the members that src/Jeep.cs and the game stand-in call, each doing plainly what the engine does
 * with it. There is no renderer, physics or audio; objects, components and transforms are kept in
 * memory, and Update is called by whoever plays the host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        static readonly MethodInfo memberwiseClone =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// A GameObject is copied with its whole tree and all components; references into the tree
        /// point at their counterparts in the copy, and the plain data the components hold (lists,
        /// containers, curves) is copied too. References to objects outside the tree are kept.
        /// Anything else, a Material say, is copied alone.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var map = new Dictionary<object, object>();
            T copy;
            // Only a GameObject gets its tree copied. A component passed in is cloned alone,
            // whereas Unity copies that component's whole GameObject and returns the matching
            // component of the copy.
            if (original is GameObject root)
            {
                var originals = new List<object>();
                MapTree(root, map, originals);
                foreach (var o in originals) CopyFields(o, map[o], map);
                copy = (T)map[root];
                (copy as GameObject).transform.parentTransform = null;
            }
            else copy = (T)memberwiseClone.Invoke(original, null);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static void MapTree(GameObject g, Dictionary<object, object> map, List<object> originals)
        {
            foreach (var o in new object[] {g}.Concat(g.components))
            {
                map[o] = memberwiseClone.Invoke(o, null);
                originals.Add(o);
            }
            foreach (var child in g.transform.children) MapTree(child.gameObject, map, originals);
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType) return value;
            if (map.TryGetValue(value, out var mapped)) return mapped;
            if (value is Object || value is Delegate) return value;
            if (value is Array array)
            {
                var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                map[value] = newArray;
                for (var i = 0; i < array.Length; ++i) newArray.SetValue(CopyValue(array.GetValue(i), map), i);
                return newArray;
            }
            var copy = memberwiseClone.Invoke(value, null);
            map[value] = copy;
            CopyFields(value, copy, map);
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (var type = from.GetType(); type != null; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    field.SetValue(to, CopyValue(field.GetValue(from), map));
                }
            }
        }

        /// <summary>Takes a component off its object, or an object out of its parent.</summary>
        public static void Destroy(Object obj)
        {
            // This takes effect at once and only detaches: the object stays usable and never
            // compares equal to null afterwards. Unity destroys the object, a GameObject with its
            // children, at the end of the frame, and from then on it compares equal to null.
            if (obj is Component component) component.gameObject.components.Remove(component);
            else if (obj is GameObject gameObject) gameObject.transform.parent = null;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;

        public GameObject()
        {
            name = "New Game Object";
            transform = AddComponent<Transform>();
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var primitive = new GameObject {name = type.ToString()};
            primitive.AddComponent<MeshFilter>();
            primitive.AddComponent<MeshRenderer>();
            primitive.AddComponent<BoxCollider>();
            return primitive;
        }

        public void SetActive(bool value) => activeSelf = value;

        /// <summary>Returns null for a second component of a [DisallowMultipleComponent] type.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            if (typeof(T).IsDefined(typeof(DisallowMultipleComponentAttribute), true) && GetComponent<T>() != null) return null;
            var component = new T {gameObject = this};
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>This object first, then its children depth-first; inactive objects are skipped.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            CollectInChildren(found);
            return found.ToArray();
        }

        void CollectInChildren<T>(List<T> found)
        {
            if (!activeSelf) return;
            found.AddRange(components.OfType<T>());
            foreach (var child in transform.children) child.gameObject.CollectInChildren(found);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localEulerAngles;
        public Vector3 localScale = Vector3.one;

        /// <summary>
        /// This setter passes false, whereas Unity's parent property acts like SetParent with
        /// worldPositionStays true.
        /// </summary>
        public Transform parent { get => parentTransform; set => SetParent(value, false); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        /// <summary>Local position, rotation and scale are kept as they are.</summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            // worldPositionStays is ignored, so local values never change. Unity with true adjusts
            // them to keep the world position.
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }

        /// <summary>Follows the path's names child by child; inactive children count too.</summary>
        public Transform Find(string path)
        {
            var found = this;
            foreach (var childName in path.Split('/'))
            {
                found = found.children.FirstOrDefault(child => child.name == childName);
                if (found == null) return null;
            }
            return found;
        }

        public void Translate(float x, float y, float z, Space relativeTo) => Translate(new Vector3(x, y, z), relativeTo);

        /// <summary>Self: along this transform's own axes. World: along the world's axes.</summary>
        public void Translate(Vector3 translation, Space relativeTo)
        {
            if (relativeTo == Space.Self)
            {
                localPosition += Rotate(localEulerAngles, translation);
                return;
            }
            // Only the ancestors' rotations are undone. Their localScale is not divided out,
            // unlike Unity, whose world translation also takes the parents' scale into account.
            var ancestors = new List<Transform>();
            for (var p = parentTransform; p != null; p = p.parentTransform) ancestors.Insert(0, p);
            foreach (var ancestor in ancestors)
            {
                var e = ancestor.localEulerAngles;
                translation = Turn(Turn(Turn(translation, 1, -e.y), 0, -e.x), 2, -e.z);
            }
            localPosition += translation;
        }

        // The engine's Euler order: about Z first, then X, then Y.
        static Vector3 Rotate(Vector3 e, Vector3 v) => Turn(Turn(Turn(v, 2, e.z), 0, e.x), 1, e.y);

        static Vector3 Turn(Vector3 v, int axis, float degrees)
        {
            var radians = degrees * Math.PI / 180;
            float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
            switch (axis)
            {
                case 0: return new Vector3(v.x, c * v.y - s * v.z, s * v.y + c * v.z);
                case 1: return new Vector3(c * v.x + s * v.z, v.y, c * v.z - s * v.x);
                default: return new Vector3(c * v.x - s * v.y, s * v.x + c * v.y, v.z);
            }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour {}

    public class Renderer : Component
    {
        public bool enabled = true;
        /// <summary>
        /// This is a plain field. Unity's material getter gives the renderer its own copy of a
        /// shared material, while reading here returns the assigned object itself.
        /// </summary>
        public Material material;
    }

    public class MeshRenderer : Renderer {}

    public class SkinnedMeshRenderer : Renderer {}

    public class MeshFilter : Component {}

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider {}

    public class Rigidbody : Component
    {
        public float mass = 1;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
    }

    public class AudioClip : Object {}

    public class Material : Object
    {
        public Color color;
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1; }
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    /// <summary>Keeps its keys sorted by time.</summary>
    public class AnimationCurve
    {
        readonly List<Keyframe> keyList = new List<Keyframe>();

        public int AddKey(Keyframe key)
        {
            // A key whose time is already present is inserted after the existing one. Unity
            // refuses such a key and returns -1.
            var index = keyList.FindIndex(k => k.time > key.time);
            if (index < 0) index = keyList.Count;
            keyList.Insert(index, key);
            return index;
        }

        public int length => keyList.Count;
        public Keyframe this[int index] => keyList[index];
        public Keyframe[] keys => keyList.ToArray();
    }

    public enum Space { World, Self }

    public enum PrimitiveType { Cube }

    public enum AudioType { WAV }

    [AttributeUsage(AttributeTargets.Class)]
    public class DisallowMultipleComponentAttribute : Attribute {}

    public class AsyncOperation
    {
        bool isDone;
        Action<AsyncOperation> handlers;

        /// <summary>A handler added after the operation finished is called at once.</summary>
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else handlers += value; }
            remove => handlers -= value;
        }

        internal void Finish()
        {
            isDone = true;
            handlers?.Invoke(this);
            handlers = null;
        }
    }
}

namespace UnityEngine.Networking
{
    /// <summary>Reads local files only; the request finishes within SendWebRequest.</summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError }

        internal readonly string url;
        internal byte[] data;
        public Result result { get; private set; } = Result.InProgress;

        internal UnityWebRequest(string url) => this.url = url;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation {webRequest = this};
            try
            {
                data = File.ReadAllBytes(url);
                result = Result.Success;
            }
            catch (IOException) { result = Result.ConnectionError; }
            operation.Finish();
            return operation;
        }

        public void Dispose() => data = null;
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri);
    }

    public static class DownloadHandlerAudioClip
    {
        /// <summary>The clip is named after the file it was read from.</summary>
        public static AudioClip GetContent(UnityWebRequest www) =>
            www.data == null ? null : new AudioClip {name = Path.GetFileNameWithoutExtension(www.url)};
    }
}
