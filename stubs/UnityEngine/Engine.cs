// Stand-in for the Unity engine: the player loop. It keeps the live objects, runs each frame
// (Start, input module, Update, coroutines, LateUpdate, then Destroy and scene loads), and clones objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<GameObject> destroyQueue = new List<GameObject>();
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static bool building;
        internal static string activeScene = "";
        internal static string pendingScene;
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static IEnumerable<T> Find<T>(bool includeInactive) =>
            objects.Where(go => includeInactive || go.activeInHierarchy).SelectMany(go => go.components.OfType<T>()).ToArray();

        // 层级顺序：根物体按创建顺序，子物体按兄弟顺序，深度优先
        internal static IEnumerable<GameObject> Hierarchy()
        {
            List<GameObject> order = new List<GameObject>();
            foreach (GameObject root in objects.Where(go => go.transform.parent == null).ToArray()) AddTree(root, order);
            return order;
        }

        private static void AddTree(GameObject go, List<GameObject> order)
        {
            order.Add(go);
            foreach (Transform child in go.transform.children) AddTree(child.gameObject, order);
        }

        internal static void Call(Behaviour target, string method)
        {
            Type type = target.GetType();
            if (!methods.TryGetValue((type, method), out MethodInfo info))
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (Type t = type; t != null && info == null; t = t.BaseType)
                {
                    info = t.GetMethod(method, flags, null, Type.EmptyTypes, null);
                }
                methods[(type, method)] = info;
            }
            try
            {
                info?.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        // 物体激活状态变化后同步它和子物体：Awake、OnEnable/OnDisable，停用的物体停止协程
        internal static void Sync(GameObject go)
        {
            if (building || go.destroyed) return;
            bool active = go.activeInHierarchy;
            foreach (Component component in go.components.ToArray())
            {
                if (component is Behaviour behaviour) behaviour.Sync();
                if (!active && component is MonoBehaviour mono) mono.StopAllCoroutines();
            }
            foreach (Transform child in go.transform.children.ToArray()) Sync(child.gameObject);
        }

        internal static void Step(Coroutine coroutine)
        {
            try
            {
                if (!coroutine.routine.MoveNext())
                {
                    coroutine.done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                coroutine.done = true;
                Debug.LogError(e);
                return;
            }
            coroutine.yieldedFrame = Time.frameCount;
            // Only WaitForSeconds delays resumption. Any other yielded value, including a nested
            // IEnumerator or Coroutine, resumes next frame without waiting for it, unlike Unity,
            // which waits for a yielded coroutine to finish.
            coroutine.resumeTime = coroutine.routine.Current is WaitForSeconds wait ? Time.now + wait.seconds : 0.0;
        }

        internal static void Frame()
        {
            Time.frameCount++;
            Time.now += Time.deltaTime;
            Behaviour[] behaviours = objects.SelectMany(go => go.components.OfType<Behaviour>()).ToArray();

            foreach (Behaviour behaviour in behaviours)
            {
                if (!behaviour.live || behaviour.started) continue;
                behaviour.started = true;
                behaviour.Call("Start");
            }

            StandaloneInputModule module = EventSystem.current?.GetComponent<StandaloneInputModule>();
            if (module != null && module.live) module.Process();

            foreach (Behaviour behaviour in behaviours)
            {
                if (behaviour.live && behaviour.started) behaviour.Call("Update");
            }

            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!coroutine.done && Time.frameCount > coroutine.yieldedFrame && Time.now >= coroutine.resumeTime - 1e-6) Step(coroutine);
            }
            coroutines.RemoveAll(c => c.done);

            foreach (Behaviour behaviour in behaviours)
            {
                if (behaviour.live && behaviour.started) behaviour.Call("LateUpdate");
            }

            EndOfFrame();
            Input.wasHeld = Input.held;
            Input.keys.Clear();
        }

        private static void EndOfFrame()
        {
            foreach (GameObject go in destroyQueue.ToArray()) DestroyNow(go);
            destroyQueue.Clear();
            if (pendingScene == null) return;

            string scene = pendingScene;
            pendingScene = null;
            foreach (GameObject go in objects.ToArray())
            {
                if (go.transform.parent == null && !go.keep) DestroyNow(go);
            }
            Build(scene);
        }

        internal static void Build(string scene)
        {
            activeScene = scene;
            building = true;
            try
            {
                builders[scene]();
            }
            finally
            {
                building = false;
            }
            foreach (GameObject root in objects.Where(go => go.transform.parent == null).ToArray()) Sync(root);
        }

        internal static void DestroyNow(GameObject go)
        {
            if (go.destroyed) return;
            foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
            foreach (Component component in go.components)
            {
                if (component is MonoBehaviour mono) mono.StopAllCoroutines();
                if (component is Behaviour behaviour && behaviour.live)
                {
                    behaviour.live = false;
                    // Destroying runs only OnDisable here; Unity also calls OnDestroy on destroyed
                    // components that had been awakened.
                    behaviour.Call("OnDisable");
                }
                component.destroyed = true;
            }
            go.destroyed = true;
            go.transform.parentTransform?.children.Remove(go.transform);
            objects.Remove(go);
        }

        internal static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) DestroyNow(go);
            coroutines.Clear();
            destroyQueue.Clear();
            pendingScene = null;
            Time.frameCount = 0;
            Time.now = 0.0;
            Time.timeScale = 1f;
            Input.mouse = Vector3.zero;
            Input.held = false;
            Input.wasHeld = false;
            Input.keys.Clear();
        }

        // 克隆整棵子树：物体内部的引用指向克隆体，UnityEvent 换成新的（运行时添加的监听不复制）
        internal static GameObject Instantiate(GameObject original, Transform parent)
        {
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            bool wasBuilding = building;
            building = true;
            GameObject clone = CloneTree(original, map);
            clone.name = original.name + "(Clone)";
            clone.transform.SetParent(parent, false);
            foreach (KeyValuePair<object, object> pair in map.ToArray())
            {
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            }
            building = wasBuilding;
            Sync(clone);
            return clone;
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            GameObject copy = new GameObject(source.name) { tag = source.tag, active = source.activeSelf };
            map[source] = copy;
            foreach (Component component in source.components)
            {
                map[component] = component == source.transform && !(component is RectTransform) ? copy.transform : copy.Add(component.GetType());
            }
            foreach (Transform child in source.transform.children)
            {
                CloneTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        private static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            for (Type t = source.GetType(); t != null; t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Every instance field is copied, private ones included, unless marked
                    // NonSerialized. Unity's Instantiate copies only serialized state, so
                    // non-serialized private fields start at their defaults in a Unity clone.
                    if (!Attribute.IsDefined(field, typeof(NonSerializedAttribute))) field.SetValue(target, CloneValue(field.GetValue(source), map));
                }
            }
        }

        private static object CloneValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object unityObject:
                    return map.TryGetValue(unityObject, out object mapped) ? mapped : unityObject;
                case UnityEventBase unityEvent:
                    // Each UnityEvent comes out as a new empty event, dropping every listener of
                    // the original, whereas Unity keeps persistent listeners in the clone.
                    return Activator.CreateInstance(unityEvent.GetType());
                case IList list when value.GetType().IsGenericType:
                    IList copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) copy.Add(CloneValue(item, map));
                    return copy;
            }
            Type type = value.GetType();
            if (type.IsClass && type.Assembly != typeof(object).Assembly && Attribute.IsDefined(type, typeof(SerializableAttribute)))
            {
                object copy = Activator.CreateInstance(type);
                CopyFields(value, copy, map);
                return copy;
            }
            return value;
        }
    }
}
