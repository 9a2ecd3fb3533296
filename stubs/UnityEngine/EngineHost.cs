// Stand-in for the Unity player's own loop, not the engine: it builds and loads a scene, steps frames and
// feeds input, as the editor or player does for a real game. Tests and the example drive it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class EngineHost
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static float fixedAccumulator;

        internal static bool Loaded;
        internal static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static bool mouseHeld, mouseDown;
        internal static Vector2 mousePosition;

        enum PointerAction { None, Down, Move, Up }
        static PointerAction pendingPointer;
        static PointerEventData pointer;
        static GameObject pressed, dragged;
        static bool dragging;

        /// <summary>Empties the scene, time and input; objects created next wait for LoadScene.</summary>
        public static void NewScene()
        {
            foreach (var go in objects)
            {
                go.destroyed = true;
                foreach (var c in go.components) c.destroyed = true;
            }
            objects.Clear();
            toDestroy.Clear();
            Loaded = false;
            Time.Reset();
            fixedAccumulator = 0f;
            keysHeld.Clear(); keysDown.Clear();
            mouseHeld = mouseDown = false;
            mousePosition = Vector2.zero;
            pendingPointer = PointerAction.None;
            pointer = null; pressed = dragged = null; dragging = false;
            EventSystem.current = null;
        }

        /// <summary>Awake and OnEnable for every active object of the built scene, in creation order.</summary>
        public static void LoadScene()
        {
            Loaded = true;
            foreach (var go in objects.ToArray())
            {
                if (!go.InScene || !go.activeInHierarchy) continue;
                foreach (var c in go.components.ToArray()) Wake(c);
            }
        }

        /// <summary>A GameObject kept out of the scene until it is instantiated.</summary>
        public static GameObject CreatePrefab(string name, params Type[] components)
        {
            var go = new GameObject(name, true) { isPrefab = true };
            objects.Add(go);
            foreach (var t in components) go.AddComponent(t);
            return go;
        }

        /// <summary>An asset whose fields are set before its OnEnable, as when Unity loads it.</summary>
        public static T CreateAsset<T>(Action<T> setFields = null) where T : ScriptableObject
        {
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            Serialization.FillNulls(asset);
            asset.name = typeof(T).Name;
            setFields?.Invoke(asset);
            Send(asset, "Awake");
            Send(asset, "OnEnable");
            return asset;
        }

        /// <summary>One frame: Start, physics steps with FixedUpdate, input events, Update, coroutines, OnAnimatorMove, destruction.</summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.BeginFrame(deltaTime);
            foreach (var mb in Behaviours(true)) if (!mb.started) { mb.started = true; Send(mb, "Start"); }

            fixedAccumulator += deltaTime;
            // Unity caps a long frame through Time.maximumDeltaTime; no cap exists here, so
            // Step(1f) runs about 50 FixedUpdate steps of 0.02 each.
            while (fixedAccumulator >= Time.fixedDeltaTime)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                foreach (var rb in Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None)) rb.Integrate(Time.fixedDeltaTime);
            }
            Time.deltaTime = deltaTime;

            DeliverPointer();
            Broadcast("Update");
            foreach (var mb in Behaviours(false))
            {
                foreach (var co in mb.coroutines.ToArray())
                {
                    if (!co.done && co.lastFrame != Time.frameCount && mb.coroutines.Contains(co)) co.Resume();
                }
            }
            // No LateUpdate is sent in this loop, whereas Unity calls LateUpdate after Update and
            // coroutines.
            Broadcast("OnAnimatorMove");

            foreach (var obj in toDestroy.ToArray()) DestroyNow(obj);
            toDestroy.Clear();
            keysDown.Clear();
            mouseDown = false;
        }

        /// <summary>Frames of deltaTime until the given time has passed.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            for (float t = 0f; t < seconds - 1e-5f; t += deltaTime) Step(deltaTime);
        }

        /// <summary>One frame with the key down; it is released after it.</summary>
        public static void PressKey(KeyCode key)
        {
            keysDown.Add(key);
            keysHeld.Add(key);
            Step();
            keysHeld.Remove(key);
        }

        public static void HoldKey(KeyCode key)
        {
            if (keysHeld.Add(key)) keysDown.Add(key);
        }

        public static void ReleaseKey(KeyCode key)
        {
            keysHeld.Remove(key);
        }

        public static void PointerDown(Vector2 screenPoint) => PointerFrame(PointerAction.Down, screenPoint);
        public static void PointerMove(Vector2 screenPoint) => PointerFrame(PointerAction.Move, screenPoint);
        public static void PointerUp(Vector2 screenPoint) => PointerFrame(PointerAction.Up, screenPoint);

        public static void Click(Vector2 screenPoint)
        {
            PointerDown(screenPoint);
            PointerUp(screenPoint);
        }

        public static void Drag(Vector2 from, Vector2 to)
        {
            PointerDown(from);
            PointerMove(to);
            PointerUp(to);
        }

        static void PointerFrame(PointerAction action, Vector2 screenPoint)
        {
            pendingPointer = action;
            if (action == PointerAction.Down) { mouseDown = true; mouseHeld = true; }
            if (action == PointerAction.Up) { mouseHeld = false; }
            pointer ??= new PointerEventData(EventSystem.current) { position = screenPoint };
            pointer.delta = screenPoint - pointer.position;
            pointer.position = screenPoint;
            mousePosition = screenPoint;
            Step();
        }

        /// <summary>What Unity's input module does with the frame's pointer action.</summary>
        static void DeliverPointer()
        {
            var action = pendingPointer;
            pendingPointer = PointerAction.None;
            if (action == PointerAction.None) return;
            var ev = pointer;
            var hit = Raycast(ev.position, null).FirstOrDefault();
            if (action == PointerAction.Down)
            {
                pressed = Execute<IPointerDownHandler>(hit, h => h.OnPointerDown(ev)) ?? Handler<IPointerClickHandler>(hit);
                dragged = Handler<IDragHandler>(hit);
                dragging = false;
            }
            else if (action == PointerAction.Move && mouseHeld && dragged != null)
            {
                // The first Move while the pointer is held starts the drag here; Unity waits until
                // the pointer passes the EventSystem's drag threshold, 10 pixels by default.
                if (!dragging)
                {
                    dragging = true;
                    Execute<IBeginDragHandler>(dragged, h => h.OnBeginDrag(ev));
                }
                Execute<IDragHandler>(dragged, h => h.OnDrag(ev));
            }
            else if (action == PointerAction.Up)
            {
                if (pressed != null) Execute<IPointerUpHandler>(pressed, h => h.OnPointerUp(ev), false);
                var clickTarget = Handler<IPointerClickHandler>(hit);
                if (!dragging && clickTarget != null && clickTarget == Handler<IPointerClickHandler>(pressed))
                    Execute<IPointerClickHandler>(clickTarget, h => h.OnPointerClick(ev));
                if (dragging)
                {
                    Execute<IDropHandler>(hit, h => h.OnDrop(ev));
                    Execute<IEndDragHandler>(dragged, h => h.OnEndDrag(ev));
                }
                pointer = null; pressed = dragged = null; dragging = false;
            }
        }

        /// <summary>The first object from go up its parents with an active, enabled handler of T.</summary>
        static GameObject Handler<T>(GameObject go)
        {
            for (var t = go != null ? go.transform : null; t != null; t = t.parent)
            {
                if (t.gameObject.components.Any(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled))) return t.gameObject;
            }
            return null;
        }

        static GameObject Execute<T>(GameObject go, Action<T> send, bool upHierarchy = true)
        {
            var target = upHierarchy ? Handler<T>(go) : go;
            if (target == null) return null;
            foreach (var c in target.components.ToArray())
            {
                if (c is T handler && (!(c is Behaviour b) || b.isActiveAndEnabled)) send(handler);
            }
            return target;
        }

        /// <summary>Active RectTransforms under the point within root (or the whole scene), topmost first.</summary>
        internal static List<GameObject> Raycast(Vector2 screenPoint, Transform root)
        {
            var hits = new List<GameObject>();
            void Visit(Transform t)
            {
                if (!t.gameObject.activeSelf) return;
                // Any active RectTransform under the point counts as a hit here; Unity's
                // GraphicRaycaster only hits Graphics with raycastTarget set.
                if (t is RectTransform rt && rt.ContainsScreenPoint(screenPoint)) hits.Add(t.gameObject);
                foreach (var child in t.children.ToArray()) Visit(child);
            }
            if (root != null) Visit(root);
            else foreach (var go in SceneObjects().Where(g => g.transform.parent == null).ToArray()) Visit(go.transform);
            hits.Reverse();
            return hits;
        }

        internal static IEnumerable<GameObject> SceneObjects() => objects.Where(g => g.InScene);

        /// <summary>Awoken behaviours on active objects of the scene; enabledOnly leaves out disabled ones.</summary>
        static List<MonoBehaviour> Behaviours(bool enabledOnly)
        {
            return objects.Where(g => g.InScene && g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<MonoBehaviour>())
                .Where(mb => mb.awoken && (mb.enabled || !enabledOnly))
                .ToList();
        }

        /// <summary>Sends a frame message to every started behaviour still active and enabled when its turn comes.</summary>
        static void Broadcast(string message)
        {
            foreach (var mb in Behaviours(true))
            {
                if (!mb.started || !mb.isActiveAndEnabled || mb.destroyed) continue;
                if (message == "OnAnimatorMove" && mb.GetComponent<Animator>() == null) continue;
                Send(mb, message);
            }
        }

        internal static void Register(GameObject go) => objects.Add(go);

        /// <summary>Awake (once) and OnEnable for a component of an active object.</summary>
        internal static void Wake(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.destroyed || !mb.gameObject.activeInHierarchy) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabled && !mb.onEnableCalled && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.onEnableCalled = true;
                Send(mb, "OnEnable");
            }
        }

        internal static void Enable(GameObject go)
        {
            if (!Loaded || !go.InScene || !go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray()) Wake(c);
            foreach (Transform child in go.transform) Enable(child.gameObject);
        }

        internal static void Disable(GameObject go)
        {
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray())
            {
                mb.StopAllCoroutines();
                if (mb.onEnableCalled) { mb.onEnableCalled = false; Send(mb, "OnDisable"); }
            }
            foreach (Transform child in go.transform) Disable(child.gameObject);
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.enabled) { if (Loaded && mb.gameObject.InScene) Wake(mb); }
            else if (mb.onEnableCalled) { mb.onEnableCalled = false; Send(mb, "OnDisable"); }
        }

        internal static void QueueDestroy(Object obj)
        {
            if ((object)obj != null && !toDestroy.Contains(obj)) toDestroy.Add(obj);
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray()) DestroyComponent(c);
                go.transform.SetParent(null, false);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Component c) DestroyComponent(c);
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                if (mb.onEnableCalled) { mb.onEnableCalled = false; Send(mb, "OnDisable"); }
                if (mb.awoken) Send(mb, "OnDestroy");
            }
            c.destroyed = true;
            if (!(c is Transform)) c.gameObject.components.Remove(c);
        }

        /// <summary>Copies a hierarchy into the scene (or under parent) and wakes it when the scene is loaded.</summary>
        internal static GameObject CloneHierarchy(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            var pairs = new List<(GameObject from, GameObject to)>();
            GameObject Copy(GameObject from)
            {
                var to = new GameObject(from.name, false);
                map[from] = to;
                foreach (var c in from.components)
                {
                    var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                    to.Attach(cc);
                    map[c] = cc;
                }
                to.SetActiveQuiet(from.activeSelf);
                pairs.Add((from, to));
                objects.Add(to);
                foreach (Transform child in from.transform) Copy(child.gameObject).transform.SetParent(to.transform, false);
                return to;
            }
            var root = Copy(source);
            root.name = source.name + "(Clone)";
            foreach (var (from, to) in pairs)
            {
                for (int i = 0; i < from.components.Count; i++) Serialization.CopyFields(from.components[i], to.components[i], map);
            }
            root.transform.SetParent(parent, false);
            Enable(root);
            return root;
        }

        /// <summary>Calls a Unity message method (any visibility, declared here or in a base class) if the type has one.</summary>
        internal static void Send(Object target, string message)
        {
            var type = target.GetType();
            if (!messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                messages[(type, message)] = method;
            }
            if (method == null) return;
            try
            {
                var result = method.Invoke(target, null);
                if (result is System.Collections.IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException);
            }
        }
    }
}
