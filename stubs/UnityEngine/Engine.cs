// Stand-in for Unity's player loop: the scene's root objects, MonoBehaviour messages found by
// reflection (Awake, OnEnable, OnDisable, Start, Update), coroutines, SendMessage, deferred Destroy
// and Instantiate's copy of a hierarchy. StandIn.Player drives the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int frame;
        // 0 between frames, 1 while Start, Update and the coroutines after Update run, 2 at the end of the frame.
        static int phase;

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, FieldInfo[]> serialized = new Dictionary<Type, FieldInfo[]>();

        internal static void Attach(GameObject go, Component component)
        {
            component.owner = go;
            if (component is Transform t)
            {
                go.components.Insert(0, t);
                go.transformComponent = t;
            }
            else go.components.Add(component);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (!(go.transform is RectTransform) && type == typeof(RectTransform)) ReplaceTransform(go);
                return go.transform;
            }
            Component component = (Component)Activator.CreateInstance(type, true);
            Attach(go, component);
            if (component is MonoBehaviour mb && go.inScene) Refresh(mb);
            return component;
        }

        static void ReplaceTransform(GameObject go)
        {
            Transform old = go.transform;
            RectTransform rect = new RectTransform { localPosition = old.localPosition, localScale = old.localScale };
            go.components.Remove(old);
            Attach(go, rect);
            rect.parentTransform = old.parentTransform;
            if (old.parentTransform != null) old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = rect;
            rect.children.AddRange(old.children);
            foreach (Transform child in old.children) child.parentTransform = rect;
        }

        internal static void Walk(GameObject go, Action<GameObject> action)
        {
            if (!go.activeInHierarchy) return;
            action(go);
            foreach (Transform child in go.transform.children.ToArray()) Walk(child.gameObject, action);
        }

        /// <summary>Every component of type T on the scene's active objects, in hierarchy order.</summary>
        internal static List<T> All<T>()
        {
            List<T> found = new List<T>();
            foreach (GameObject root in roots.ToArray())
                Walk(root, go => { foreach (Component c in go.components) if (c is T t && !c.destroyed) found.Add(t); });
            return found;
        }

        static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                found = t.GetMethods(Members).FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
            return methods[(type, name)] = found;
        }

        static void Call(MonoBehaviour mb, string name, object value = null)
        {
            MethodInfo method = Method(mb.GetType(), name);
            if (method == null) return;
            try
            {
                method.Invoke(mb, method.GetParameters().Length == 0 ? null : new[] { value });
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        internal static void Send(GameObject go, string name, object value)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) Call(mb, name, value);
        }

        /// <summary>Brings a behaviour's messages in line with its state: Awake once when first active, then OnEnable or OnDisable.</summary>
        internal static void Refresh(MonoBehaviour mb)
        {
            bool on = !mb.destroyed && mb.gameObject.inScene && mb.gameObject.activeInHierarchy;
            if (on && !mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            on = on && mb.enabled && mb.gameObject.activeInHierarchy;
            if (on == mb.enabledNow) return;
            mb.enabledNow = on;
            Call(mb, on ? "OnEnable" : "OnDisable");
        }

        static void Activate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && go.activeInHierarchy) Refresh(mb);
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeInHierarchy) Activate(child.gameObject);
        }

        static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb)) continue;
                mb.StopAllCoroutines();
                Refresh(mb);
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        }

        static void Changed(GameObject go, bool wasActive)
        {
            if (!go.inScene || wasActive == go.activeInHierarchy) return;
            if (wasActive) Deactivate(go);
            else Activate(go);
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.active == value) return;
            bool was = go.activeInHierarchy;
            go.active = value;
            Changed(go, was);
        }

        static void SetInScene(GameObject go, bool inScene)
        {
            go.inScene = inScene;
            foreach (Transform child in go.transform.children) SetInScene(child.gameObject, inScene);
        }

        internal static void SetParent(Transform t, Transform parent, bool worldPositionStays)
        {
            GameObject go = t.gameObject;
            bool was = go.inScene && go.activeInHierarchy;
            Vector3 position = t.position;
            if (t.parentTransform != null) t.parentTransform.children.Remove(t);
            else roots.Remove(go);
            t.parentTransform = parent;
            if (parent != null)
            {
                parent.children.Add(t);
                SetInScene(go, parent.gameObject.inScene);
            }
            else if (go.inScene) roots.Add(go);
            if (worldPositionStays) t.position = position;
            if (go.inScene) Changed(go, was);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            // Destroying a GameObject here runs OnDisable on its active behaviours but never calls
            // OnDestroy, and neither does destroying a single component below; Unity also calls
            // OnDestroy on each behaviour that has been awoken.
            if (obj is GameObject go)
            {
                bool was = go.inScene && go.activeInHierarchy;
                go.destroyed = true;
                if (was) Deactivate(go);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                else roots.Remove(go);
                MarkDestroyed(go);
            }
            else if (obj is Component c && !(c is Transform))
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                if (c is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                    Refresh(mb);
                }
            }
            else if (!(obj is Component)) obj.destroyed = true;
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components)
            {
                c.destroyed = true;
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            }
            foreach (Transform child in go.transform.children) MarkDestroyed(child.gameObject);
        }

        internal static void Frame(float deltaTime)
        {
            frame++;
            Time.deltaTime = deltaTime;
            phase = 1;
            Networking.UnityWebRequest.Dispatch();
            List<MonoBehaviour> behaviours = All<MonoBehaviour>();
            foreach (MonoBehaviour mb in behaviours)
            {
                if (!mb.enabledNow || mb.destroyed || mb.started) continue;
                mb.started = true;
                Call(mb, "Start");
            }
            foreach (MonoBehaviour mb in behaviours)
                if (mb.enabledNow && !mb.destroyed && mb.started) Call(mb, "Update");
            Resume(false);
            phase = 2;
            Resume(true);
            phase = 0;
            while (destroyQueue.Count > 0)
            {
                Object obj = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                if (!top.MoveNext())
                {
                    co.stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                // Any yielded value other than an IEnumerator, a WaitForEndOfFrame or an
                // AsyncOperation is treated like null and resumes after one frame, a yielded
                // Coroutine included; Unity instead waits for a yielded Coroutine to finish.
                co.wait = top.Current;
                // A yield of null resumes after the next frame's Update; WaitForEndOfFrame at the end
                // of this frame, or of the next one when this frame's end has begun or there is none.
                co.readyFrame = co.wait is WaitForEndOfFrame && phase == 1 ? frame : frame + 1;
                return;
            }
            coroutines.Remove(co);
        }

        static void Resume(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (!coroutines.Contains(co)) continue;
                if (!co.owner || !co.owner.gameObject.activeInHierarchy)
                {
                    coroutines.Remove(co);
                    continue;
                }
                bool ready = co.wait is AsyncOperation op ? op.isDone && !endOfFrame
                    : (co.wait is WaitForEndOfFrame) == endOfFrame && co.readyFrame <= frame;
                if (ready) Step(co);
            }
        }

        /// <summary>The fields Unity's serializer would write: public or [SerializeField], not delegates or UnityEvents.</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            // UnityEvent fields are left out here, so a clone's event keeps only what its field
            // initializer gives; Unity's Instantiate copies an event's persistent listeners to the
            // clone.
            if (serialized.TryGetValue(type, out FieldInfo[] fields)) return fields;
            List<FieldInfo> found = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Members))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !f.IsInitOnly
                        && !typeof(Delegate).IsAssignableFrom(f.FieldType) && !typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType))
                        found.Add(f);
            return serialized[type] = found.ToArray();
        }

        internal static T Clone<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (!(pair.Key is Component from)) continue;
                foreach (FieldInfo f in SerializedFields(from.GetType()))
                    f.SetValue(pair.Value, Remap(f.GetValue(from), map));
            }
            copy.name = source.name + "(Clone)";
            if (parent != null) SetParent(copy.transform, parent, false);
            else
            {
                SetInScene(copy, true);
                roots.Add(copy);
                Changed(copy, false);
            }
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name, source.transform is RectTransform) { active = source.active };
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                Attach(go, copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                Transform t = CopyTree(child.gameObject, map).transform;
                t.parentTransform = go.transform;
                go.transform.children.Add(t);
            }
            return go;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object copy) ? copy : o;
            if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            // Only single Object references and arrays of Objects are remapped or copied. A List,
            // an array of plain values or an instance of a serializable class is handed to the
            // clone as the same reference, so the original and the clone share it; Unity's
            // Instantiate gives the clone its own copy.
            return value;
        }
    }
}
