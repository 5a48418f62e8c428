// Stand-in for Unity (UnityEngine): objects, components and the scene hierarchy, with Instantiate and
// Destroy working as Unity does them for the members that the scripts use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objectName;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        // Copies the object with its children; each component of the copy is a new instance whose
        // serialised fields (public or [SerializeField]) are copied, references into the copy pointing at their copies.
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, copies);
            foreach (KeyValuePair<Object, Object> pair in copies)
                if (pair.Key is Component && !(pair.Key is Transform))
                    CopySerializedFields(pair.Key, pair.Value, copies);
            copy.name = source.name + "(Clone)";
            return (T)copies[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(source.name);
            copy.SetActive(source.activeSelf);
            copy.transform.position = source.transform.position;
            copy.transform.rotation = source.transform.rotation;
            copy.transform.localScale = source.transform.localScale;
            copies[source] = copy;
            copies[source.transform] = copy.transform;
            foreach (Component component in source.components)
                if (!(component is Transform))
                    copies[component] = copy.Attach((Component)Activator.CreateInstance(component.GetType()));
            foreach (Transform child in source.transform.children.ToArray())
                CloneTree(child.gameObject, copies).transform.parent = copy.transform;
            return copy;
        }

        static void CopySerializedFields(Object source, Object copy, Dictionary<Object, Object> copies)
        {
            for (Type type = source.GetType(); type.Assembly != typeof(Object).Assembly; type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute)) && IsSerialized(field.FieldType))
                        field.SetValue(copy, CopyValue(field.GetValue(source), copies));
        }

        static bool IsSerialized(Type type)
        {
            if (type.IsArray)
                return IsSerialized(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerialized(type.GetGenericArguments()[0]);
            return type.IsValueType || type == typeof(string) || typeof(Object).IsAssignableFrom(type);
        }

        static object CopyValue(object value, Dictionary<Object, Object> copies)
        {
            Object reference = value as Object;
            if (reference != null)
                return copies.TryGetValue(reference, out Object copy) ? copy : reference;
            IList list = value as IList;
            if (list == null)
                return value;
            IList result = value is Array ? Array.CreateInstance(value.GetType().GetElementType(), list.Count) : (IList)Activator.CreateInstance(value.GetType());
            for (int i = 0; i < list.Count; i++)
            {
                if (result.IsFixedSize) result[i] = CopyValue(list[i], copies);
                else result.Add(CopyValue(list[i], copies));
            }
            return result;
        }

        // Detaches a game object from its parent and deactivates it; a texture holds no engine memory here.
        public static void Destroy(Object obj)
        {
            GameObject gameObject = obj as GameObject;
            if (gameObject == null)
                return;
            gameObject.transform.parent = null;
            gameObject.SetActive(false);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value) { active = value; }

        public T AddComponent<T>() where T : Component, new() { return (T)Attach(new T()); }

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component component in components)
                if (component is T found)
                    return found;
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
    }

    public class MonoBehaviour : Component
    {
        // No time passes here: the routine runs through to its end, its waits passed over.
        public void StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext()) { }
        }
    }

    public enum Space { World, Self }

    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>
        /// Position and rotation are kept per transform with no local space, so moving or rotating
        /// a parent leaves its children where they are, unlike Unity.
        /// </summary>
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                if (parentTransform != null) parentTransform.children.Remove(this);
                parentTransform = value;
                if (value != null) value.children.Add(this);
            }
        }

        /// <summary>
        /// Looks only at direct children by whole name, where Unity's Find also takes a path such
        /// as a/b.
        /// </summary>
        public Transform Find(string name) { return children.Find(child => child.name == name); }

        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        // About the object's own axes.
        public void Rotate(Vector3 axis, float angle) { rotation = rotation * Quaternion.AngleAxis(angle, axis); }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.World ? translation : rotation * translation;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class WaitForEndOfFrame { }

    public class WaitForSeconds
    {
        public WaitForSeconds(float seconds) { }
    }
}
