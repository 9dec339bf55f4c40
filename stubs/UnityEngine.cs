/*
 * Stand-in for the Unity engine (UnityEngine), which cannot run here: a plain object tree of game
 * objects, their components and child transforms, with only the members the mod and the host's
 * part call. An asset bundle is read from a text file, one "prefab=mesh name" line per mesh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        // Copies the object with its components and its whole child tree, as the game spawns
        // items from templates.
        public static GameObject Instantiate(GameObject original)
        {
            return original.Copy();
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponentAttribute : Attribute
    {
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            activeSelf = true;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; private set; }

        public bool activeSelf { get; private set; }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        // This object's components, then those of every descendant, depth first.
        public T[] GetComponentsInChildren<T>()
        {
            return components.OfType<T>()
                .Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>()))
                .ToArray();
        }

        internal GameObject Copy()
        {
            GameObject copy = new GameObject(name) { activeSelf = activeSelf };
            foreach (Component component in components.Where(component => !(component is Transform)))
            {
                copy.components.Add(component.CopyTo(copy));
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.Copy().transform.SetParent(copy.transform);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.GetComponentsInChildren<T>();
        }

        internal Component CopyTo(GameObject owner)
        {
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parent;

        // Throws past the last child, as the engine does.
        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform parent)
        {
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Mesh : Object
    {
    }

    // Both properties reach the one mesh the filter holds.
    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }

        public Mesh sharedMesh
        {
            get { return mesh; }
            set { mesh = value; }
        }
    }

    public class AssetBundle : Object
    {
        private readonly Dictionary<string, List<string>> meshes = new Dictionary<string, List<string>>();

        public static AssetBundle LoadFromFile(string path)
        {
            AssetBundle bundle = new AssetBundle { name = Path.GetFileName(path) };
            foreach (string line in File.ReadAllLines(path))
            {
                int cut = line.IndexOf('=');
                if (line.StartsWith("#") || cut < 0)
                {
                    continue;
                }
                string prefab = line.Substring(0, cut).Trim();
                if (!bundle.meshes.ContainsKey(prefab))
                {
                    bundle.meshes[prefab] = new List<string>();
                }
                bundle.meshes[prefab].Add(line.Substring(cut + 1).Trim());
            }
            return bundle;
        }

        // A prefab is a GameObject with a child for each mesh listed under its name, holding a
        // MeshFilter with that mesh; a name the bundle lacks gives null.
        public T LoadAsset<T>(string name) where T : Object
        {
            List<string> meshNames;
            if (!meshes.TryGetValue(name, out meshNames))
            {
                return null;
            }
            GameObject prefab = new GameObject(Path.GetFileNameWithoutExtension(name));
            foreach (string meshName in meshNames)
            {
                GameObject part = new GameObject(meshName);
                part.AddComponent<MeshFilter>().mesh = new Mesh { name = meshName };
                part.transform.SetParent(prefab.transform);
            }
            return prefab as T;
        }

        // Closes the bundle; prefabs already loaded from it stay usable.
        public void Unload(bool unloadAllLoadedObjects)
        {
            meshes.Clear();
        }
    }
}
