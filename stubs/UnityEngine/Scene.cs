// Stand-in for the Unity engine (not Unity): the scene's objects, their lifecycle messages, the frame loop,
// coroutines, Destroy and Instantiate. Host (Host.cs) drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Holds every registered object and runs the Unity lifecycle through reflection. Activation
    /// sends Awake and then OnEnable. RunFrame runs the fixed steps with FixedUpdate and physics,
    /// then Update, coroutine steps, LateUpdate and the queued destroys. Clone copies a hierarchy
    /// with its serialised fields and remaps references that point inside it. Messages are found by
    /// name alone: the first method with that name up the type chain is used whatever its
    /// parameters, and a name that is not found is cached as null.
    /// </summary>
    internal static class Scene
    {
        internal static List<GameObject> ms_Objects = new List<GameObject>();
        private static List<Object> ms_PendingDestroy = new List<Object>();
        private static List<Coroutine> ms_Coroutines = new List<Coroutine>();
        private static Dictionary<string, MethodInfo> ms_Methods = new Dictionary<string, MethodInfo>();
        internal static int ms_FrameCount;
        internal static double ms_Time;
        private static double ms_FixedTime;

        internal static void Register(GameObject go)
        {
            ms_Objects.Add(go);
        }

        internal static void Clear()
        {
            ms_Objects.Clear();
            ms_PendingDestroy.Clear();
            ms_Coroutines.Clear();
            ms_FrameCount = 0;
            ms_Time = 0.0;
            ms_FixedTime = 0.0;
        }

        // Messages

        internal static void Send(Behaviour behaviour, string message, params object[] args)
        {
            MethodInfo method = FindMethod(behaviour.GetType(), message);
            if (null != method)
            {
                // An exception thrown by a message comes out wrapped in TargetInvocationException
                // and escapes RunFrame, so the rest of that frame is skipped; Unity instead logs
                // the exception and goes on with the other behaviours.
                method.Invoke(behaviour, args);
            }
        }

        private static MethodInfo FindMethod(Type type, string message)
        {
            string key = type.FullName + "." + message;
            MethodInfo method;
            if (!ms_Methods.TryGetValue(key, out method))
            {
                for (Type t = type; null != t && null == method; t = t.BaseType)
                {
                    foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (candidate.Name == message)
                        {
                            method = candidate;
                            break;
                        }
                    }
                }
                ms_Methods[key] = method;
            }
            return method;
        }

        // Activation

        internal static void OnActiveChanged(GameObject go, bool wasActive)
        {
            bool isActive = go.activeInHierarchy;
            if (isActive && !wasActive)
            {
                Activate(go);
            }
            else if (!isActive && wasActive)
            {
                Deactivate(go);
            }
        }

        internal static void Activate(GameObject go)
        {
            foreach (Component component in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    return;
                }
                Activate(component);
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                if (child.gameObject.activeInHierarchy)
                {
                    Activate(child.gameObject);
                }
            }
        }

        internal static void Activate(Component component)
        {
            Behaviour behaviour = component as Behaviour;
            if (null == (object)behaviour || behaviour.m_Destroyed)
            {
                return;
            }
            if (!behaviour.m_Awoken)
            {
                behaviour.m_Awoken = true;
                Send(behaviour, "Awake");
            }
            if (behaviour.enabled && !behaviour.m_EnableSent && behaviour.gameObject.activeInHierarchy)
            {
                behaviour.m_EnableSent = true;
                Send(behaviour, "OnEnable");
            }
        }

        private static void Deactivate(GameObject go)
        {
            foreach (Component component in go.m_Components.ToArray())
            {
                Disable(component as Behaviour);
                StopCoroutines(component as MonoBehaviour);
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                if (child.gameObject.m_ActiveSelf)
                {
                    Deactivate(child.gameObject);
                }
            }
        }

        private static void Disable(Behaviour behaviour)
        {
            if (null != (object)behaviour && behaviour.m_EnableSent)
            {
                behaviour.m_EnableSent = false;
                Send(behaviour, "OnDisable");
            }
        }

        internal static void OnEnabledChanged(Behaviour behaviour)
        {
            if (!behaviour.gameObject.activeInHierarchy)
            {
                return;
            }
            if (behaviour.enabled)
            {
                Activate(behaviour);
            }
            else
            {
                Disable(behaviour);
            }
        }

        // Frame loop

        internal static List<Behaviour> ActiveBehaviours()
        {
            List<Behaviour> behaviours = new List<Behaviour>();
            foreach (GameObject go in ms_Objects.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component component in go.m_Components)
                {
                    Behaviour behaviour = component as Behaviour;
                    if (null != (object)behaviour && behaviour.isActiveAndEnabled)
                    {
                        behaviours.Add(behaviour);
                    }
                }
            }
            return behaviours;
        }

        private static void Call(List<Behaviour> behaviours, string message, bool start)
        {
            foreach (Behaviour behaviour in behaviours)
            {
                if (!behaviour.isActiveAndEnabled || ms_PendingDestroy.Contains(behaviour) || ms_PendingDestroy.Contains(behaviour.gameObject))
                {
                    continue;
                }
                if (!behaviour.m_Started)
                {
                    if (!start)
                    {
                        continue;
                    }
                    behaviour.m_Started = true;
                    Send(behaviour, "Start");
                    if (!behaviour.isActiveAndEnabled)
                    {
                        continue;
                    }
                }
                Send(behaviour, message);
            }
        }

        internal static void RunFrame(float deltaTime)
        {
            ms_FrameCount++;
            ms_Time += deltaTime;
            Time.time = (float)ms_Time;

            // Every fixed step that the elapsed time covers is run, with no cap, whereas Unity
            // limits a long frame with Time.maximumDeltaTime. For example, with fixedDeltaTime
            // 0.02, a 0.1 frame runs FixedUpdate five times.
            while (ms_FixedTime + Time.fixedDeltaTime <= ms_Time + 1e-6)
            {
                ms_FixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Call(ActiveBehaviours(), "FixedUpdate", true);
                Physics.Step(Time.fixedDeltaTime);
            }

            Time.deltaTime = deltaTime;
            Call(ActiveBehaviours(), "Update", true);
            RunCoroutines();
            Call(ActiveBehaviours(), "LateUpdate", false);
            DestroyPending();
            Input.EndFrame();
        }

        // Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine();
            coroutine.m_Owner = owner;
            coroutine.m_Routine = routine;
            Step(coroutine);
            if (!coroutine.m_Done)
            {
                ms_Coroutines.Add(coroutine);
            }
            return coroutine;
        }

        private static void Step(Coroutine coroutine)
        {
            coroutine.m_StepFrame = ms_FrameCount;
            if (!coroutine.m_Routine.MoveNext())
            {
                coroutine.m_Done = true;
                return;
            }
            // Only WaitForSeconds delays by time. Any other yielded value, a Coroutine or an
            // IEnumerator included, resumes on the next frame, whereas Unity waits for a yielded
            // coroutine to finish and runs a yielded IEnumerator as a nested coroutine.
            WaitForSeconds wait = coroutine.m_Routine.Current as WaitForSeconds;
            coroutine.m_ResumeTime = ms_Time + (null != wait ? wait.m_Seconds : 0.0f);
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine coroutine in ms_Coroutines.ToArray())
            {
                if (!coroutine.m_Done && coroutine.m_StepFrame < ms_FrameCount && coroutine.m_ResumeTime <= ms_Time + 1e-5)
                {
                    Step(coroutine);
                }
            }
            ms_Coroutines.RemoveAll(c => c.m_Done);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            if (null == (object)owner)
            {
                return;
            }
            foreach (Coroutine coroutine in ms_Coroutines)
            {
                if (ReferenceEquals(coroutine.m_Owner, owner))
                {
                    coroutine.m_Done = true;
                }
            }
        }

        // Destroy: at the end of the frame, OnDisable first.

        internal static void ScheduleDestroy(Object obj)
        {
            if (null != (object)obj && !ms_PendingDestroy.Contains(obj))
            {
                ms_PendingDestroy.Add(obj);
            }
        }

        /// <summary>
        /// No OnDestroy message is sent for anything destroyed here, unlike Unity, which calls
        /// OnDestroy on destroyed behaviours whose object had been active.
        /// </summary>
        private static void DestroyPending()
        {
            foreach (Object obj in ms_PendingDestroy.ToArray())
            {
                if (obj.m_Destroyed)
                {
                    continue;
                }
                GameObject go = obj as GameObject;
                if (null != (object)go)
                {
                    if (go.activeInHierarchy)
                    {
                        Deactivate(go);
                    }
                    Transform parent = go.transform.m_Parent;
                    if (null != (object)parent)
                    {
                        parent.m_Children.Remove(go.transform);
                    }
                    MarkDestroyed(go);
                }
                else
                {
                    Component component = (Component)obj;
                    Disable(component as Behaviour);
                    StopCoroutines(component as MonoBehaviour);
                    component.gameObject.m_Components.Remove(component);
                    component.m_Destroyed = true;
                }
            }
            ms_PendingDestroy.Clear();
        }

        private static void MarkDestroyed(GameObject go)
        {
            go.m_Destroyed = true;
            ms_Objects.Remove(go);
            foreach (Component component in go.m_Components)
            {
                component.m_Destroyed = true;
                StopCoroutines(component as MonoBehaviour);
            }
            foreach (Transform child in go.transform.m_Children)
            {
                MarkDestroyed(child.gameObject);
            }
        }

        // Instantiate: clones the hierarchy, copies the serialised fields and remaps references into the clone.

        internal static Object Clone(Object original)
        {
            GameObject source = original as GameObject;
            if (null == (object)source)
            {
                source = ((Component)original).gameObject;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone = CloneStructure(source, null, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                Component sourceComponent = pair.Key as Component;
                if (null != (object)sourceComponent && !(sourceComponent is Transform))
                {
                    CopyFields(sourceComponent, pair.Value, sourceComponent.GetType(), map);
                }
            }

            clone.transform.position = source.transform.position;
            clone.transform.rotation = source.transform.rotation;
            clone.m_ActiveSelf = source.m_ActiveSelf;
            if (clone.m_ActiveSelf)
            {
                Activate(clone);
            }
            return map[original];
        }

        private static GameObject CloneStructure(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            // The root keeps the source's name unchanged, whereas Unity adds (Clone) to the name
            // of an instantiated root.
            GameObject clone = new GameObject(source.name);
            clone.m_ActiveSelf = null != (object)parent && source.m_ActiveSelf;
            clone.tag = source.tag;
            clone.layer = source.layer;
            map[source] = clone;

            Transform sourceTransform = source.transform;
            if (sourceTransform is RectTransform)
            {
                clone.AddComponent<RectTransform>().sizeDelta = ((RectTransform)sourceTransform).sizeDelta;
            }
            Transform cloneTransform = clone.transform;
            cloneTransform.localPosition = sourceTransform.localPosition;
            cloneTransform.localRotation = sourceTransform.localRotation;
            cloneTransform.localScale = sourceTransform.localScale;
            cloneTransform.m_Parent = parent;
            if (null != (object)parent)
            {
                parent.m_Children.Add(cloneTransform);
            }
            map[sourceTransform] = cloneTransform;

            foreach (Component component in source.m_Components)
            {
                if (component is Transform)
                {
                    continue;
                }
                Component copy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.m_GameObject = clone;
                clone.m_Components.Add(copy);
                map[component] = copy;
                Behaviour behaviour = component as Behaviour;
                if (null != (object)behaviour && !behaviour.enabled)
                {
                    ((Behaviour)copy).enabled = false;
                }
            }

            foreach (Transform child in sourceTransform.m_Children)
            {
                CloneStructure(child.gameObject, cloneTransform, map);
            }
            return clone;
        }

        // Project types copy the fields Unity serialises; the stand-in's own components copy all their fields.
        private static void CopyFields(object source, object target, Type type, Dictionary<Object, Object> map)
        {
            for (Type t = type; null != t && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                bool standIn = t.Assembly == typeof(Scene).Assembly;
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!standIn && !IsSerialized(field))
                    {
                        continue;
                    }
                    object value;
                    if (CopyValue(field.GetValue(source), field.FieldType, !standIn, map, out value))
                    {
                        field.SetValue(target, value);
                    }
                }
            }
        }

        private static bool IsSerialized(FieldInfo field)
        {
            if (field.IsNotSerialized || field.IsInitOnly || field.IsLiteral)
            {
                return false;
            }
            return field.IsPublic || field.IsDefined(typeof(SerializeField), false);
        }

        private static bool CopyValue(object value, Type type, bool emptyArrays, Dictionary<Object, Object> map, out object copy)
        {
            copy = value;
            if (null == value)
            {
                if (type.IsArray && emptyArrays)
                {
                    copy = Array.CreateInstance(type.GetElementType(), 0);
                }
                return true;
            }
            Object obj = value as Object;
            if (null != (object)obj)
            {
                Object mapped;
                if (map.TryGetValue(obj, out mapped))
                {
                    copy = mapped;
                }
                return true;
            }
            if (value is string || value.GetType().IsValueType)
            {
                return true;
            }
            Array array = value as Array;
            if (null != array)
            {
                Array arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; ++i)
                {
                    object element;
                    CopyValue(array.GetValue(i), arrayCopy.GetType().GetElementType(), emptyArrays, map, out element);
                    arrayCopy.SetValue(element, i);
                }
                copy = arrayCopy;
                return true;
            }
            // Types from System namespaces give false, so a List<T> field is not copied and the
            // clone keeps the value its constructor gave it; Unity serialises List<T> fields and
            // would copy them.
            if (value.GetType().IsSerializable && !value.GetType().Namespace.StartsWith("System"))
            {
                copy = Activator.CreateInstance(value.GetType(), true);
                CopyFields(value, copy, value.GetType(), map);
                return true;
            }
            return false;
        }
    }
}
