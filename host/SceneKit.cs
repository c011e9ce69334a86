using System;
using System.Linq;
using System.Reflection;
using FMODUnity;
using Game;
using Game.Controller;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;
using Utils;

namespace Host
{
    /// <summary>
    /// Composes scenes in code, as the engine would load them from scene files: objects, their
    /// components and the inspector fields that the game's code reads.
    /// </summary>
    public static partial class SceneKit
    {
        public const string UiTable = "UI";

        /// <summary>
        /// Art kept per level of detail (the board camera reports levels 0 to 2) is indexed by level.
        /// </summary>
        private const int LodLevels = 3;

        /// <summary>
        /// Half a grid cell (the board scales a cell to 96 units).
        /// </summary>
        private const float ClickSize = 48f;

        /// <summary>
        /// A rectangle decoration's resize handle: three quarters of a grid cell, 24 pixels at the
        /// start zoom, so that a drag outward from its middle passes the event system's drag
        /// threshold (10 pixels) while the pointer is still on it.
        /// </summary>
        private const float HandleSize = 72f;

        private static readonly System.Collections.Generic.Dictionary<Type, Type> Concrete = new System.Collections.Generic.Dictionary<Type, Type>
        {
            { typeof(TMPro.TMP_Text), typeof(TMPro.TextMeshProUGUI) },
            { typeof(Graphic), typeof(Image) },
            { typeof(MaskableGraphic), typeof(Image) },
            { typeof(Selectable), typeof(Button) },
            { typeof(Collider2D), typeof(BoxCollider2D) },
            { typeof(Renderer), typeof(SpriteRenderer) }
        };

        public static GameObject Object(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name);
            go.SetActive(active);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            else
            {
                Roots.Add(go);
            }
            return go;
        }

        public static GameObject UiObject(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.SetActive(active);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            else
            {
                Roots.Add(go);
            }
            return go;
        }

        public static T Add<T>(GameObject go) where T : Component => (T)Add(typeof(T), go);

        public static T Add<T>(string name, Transform parent = null, bool active = true) where T : Component =>
            Add<T>(Object(name, parent, active));

        public static T AddUi<T>(string name, Transform parent = null, bool active = true) where T : Component =>
            Add<T>(UiObject(name, parent, active));

        public static Component Add(Type type, Transform parent) => Add(type, Object(type.Name, parent));

        public static Component AddUi(Type type, Transform parent) => Add(type, UiObject(type.Name, parent));

        private static Component Add(Type type, GameObject go)
        {
            Component component = go.AddComponent(type);
            FillTexts(component);
            return component;
        }

        /// <summary>
        /// A screen-space overlay canvas whose root rectangle covers the screen, as the engine
        /// keeps it.
        /// </summary>
        public static Canvas UiCanvas(string name, Transform parent)
        {
            var canvas = AddUi<Canvas>(name, parent);
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            var rect = (RectTransform)canvas.transform;
            rect.sizeDelta = new Vector2(Screen.width, Screen.height);
            rect.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            Add<CanvasScaler>(canvas.gameObject);
            Add<GraphicRaycaster>(canvas.gameObject);
            return canvas;
        }

        /// <summary>
        /// The dialog controller on a canvas of its own above the others, where the dialogs that
        /// it opens beside it take pointer clicks.
        /// </summary>
        public static void ModalCanvas(Game.Hud.ModalDialogUiController modals, Transform parent)
        {
            Canvas canvas = UiCanvas("ModalCanvas", parent);
            canvas.sortingOrder = 10;
            modals.transform.SetParent(canvas.transform, false);
            modals.ModalPrefabs = Modals();
        }

        public static GameObject Prefab(string name, params Type[] components)
        {
            GameObject prefab = EngineLoop.CreatePrefab(name, components);
            Roots.Add(prefab);
            return prefab;
        }

        /// <summary>
        /// A child of a prefab, with the given components.
        /// </summary>
        public static GameObject PrefabChild(GameObject prefab, string name, params Type[] components)
        {
            GameObject child = EngineLoop.CreatePrefab(name, components);
            child.transform.SetParent(prefab.transform, false);
            return child;
        }

        /// <summary>
        /// The builders' prefabs that the building items load by their addressable keys: each is
        /// the board element it builds, with its builder. And the build menu's rectangle
        /// decoration: one cell of sprite, with the mover that drags it and a resize handle on
        /// each side and corner, a little nearer the camera than the mover (all on the layer that
        /// the camera's raycast selects while placing); it is resized down to half a cell.
        /// </summary>
        public static void RegisterBuilders()
        {
            GameObject rectangle = Prefab("Rectangle", typeof(SpriteRenderer), typeof(Game.Placeables.Items.BoardRectanglePlaceable));
            rectangle.GetComponent<SpriteRenderer>().size = Game.Board.GameBoard.ScalePoint2D(Vector2.one);
            GameObject mover = PrefabChild(rectangle, "Mover", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Game.Placeables.Construction.PlaceableMover));
            mover.layer = LayerMask.NameToLayer("Placeable");
            mover.GetComponent<Game.Placeables.Construction.PlaceableMover>().Target = rectangle.GetComponent<SpriteRenderer>();
            foreach (Vector2 side in new[] { new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1), new Vector2(-1, 1), new Vector2(-1, 0), new Vector2(-1, -1), new Vector2(0, -1), new Vector2(1, -1) })
            {
                GameObject handle = PrefabChild(rectangle, "Resizer", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Game.Placeables.Construction.PlaceableResizer));
                handle.layer = mover.layer;
                handle.transform.localPosition = new Vector3(side.x * ClickSize, side.y * ClickSize, -1f);
                handle.GetComponent<BoxCollider2D>().size = new Vector2(HandleSize, HandleSize);
                var resizer = handle.GetComponent<Game.Placeables.Construction.PlaceableResizer>();
                resizer.Target = rectangle.GetComponent<SpriteRenderer>();
                resizer.PivotPoint = side;
                resizer.MinSize = new Vector2(ClickSize, ClickSize);
            }
            UnityEngine.AddressableAssets.Addressables.StandInRegister("Placeables/Rectangle.prefab", WirePrefab(rectangle));
            Builder("Assets/Prefabs/Semaphore Prefab.prefab", typeof(Game.Board.BoardSemaphore), typeof(Game.Building.Signal.ManualSignalBuilder), typeof(Game.Building.Signal.AutoSignalBuilder));
            Builder("Assets/Prefabs/Tunnel Portal Prefab.prefab", typeof(Game.Board.BoardTunnelPortal), typeof(Game.Building.Tunnel.TunnelBuilder));
            Builder("Assets/Prefabs/Automation/Station Sensor Prefab Variant.prefab", typeof(Game.Board.Sensor.BoardDepartureSensor), typeof(Game.Building.Sensor.DepartureSensorBuilder));
            Builder("Assets/Prefabs/Automation/Platform Selector Prefab Variant.prefab", typeof(Game.Board.Sensor.BoardArrivalSensor), typeof(Game.Building.Sensor.ArrivalSensorBuilder));
            Builder("Assets/Prefabs/Automation/Station Selector Prefab.prefab", typeof(Game.Board.Sensor.BoardRoutingSensor), typeof(Game.Building.Sensor.RoutingSensorBuilder));
        }

        private static void Builder(string address, Type boardType, params Type[] builders)
        {
            GameObject prefab = BoardPrefab(boardType.Name, boardType, new[] { boardType }.Concat(builders).ToArray());
            UnityEngine.AddressableAssets.Addressables.StandInRegister(address, WirePrefab(prefab));
        }

        /// <summary>
        /// A prefab on the layer the game's raycasts select its type by, with its bulldozer; a board
        /// element other than a track (which makes its own colliders) gets its pointer target, and
        /// a wall the one-cell collider of a lone wall.
        /// </summary>
        private static GameObject BoardPrefab(string name, Type type, Type[] components)
        {
            GameObject prefab = Prefab(name, components.Concat(Bulldozers.Where(b => b.board == type).Select(b => b.bulldozer)).ToArray());
            if (type == typeof(Game.Board.BoardWall))
            {
                prefab.AddComponent<BoxCollider2D>().size = Game.Board.GameBoard.ScalePoint2D(Vector2.one);
            }
            prefab.layer = LayerMask.NameToLayer(BoardLayers.FirstOrDefault(l => l.type.IsAssignableFrom(type)).layer ?? "Default");
            if (typeof(BoardNode).IsAssignableFrom(type) && !typeof(Game.Board.BoardTrack).IsAssignableFrom(type))
            {
                ClickCollider(prefab, typeof(Game.Board.BoardTunnelPortal).IsAssignableFrom(type));
            }
            return prefab;
        }

        /// <summary>
        /// The bulldozer that each board element's prefab carries.
        /// </summary>
        private static readonly (Type board, Type bulldozer)[] Bulldozers =
        {
            (typeof(Game.Board.BoardSemaphore), typeof(Game.Building.Signal.SignalBulldozer)),
            (typeof(Game.Board.BoardTunnelPortal), typeof(Game.Building.Tunnel.TunnelBulldozer)),
            (typeof(Game.Board.Sensor.BoardDepartureSensor), typeof(Game.Building.Sensor.DepartureSensorBulldozer)),
            (typeof(Game.Board.Sensor.BoardArrivalSensor), typeof(Game.Building.Sensor.ArrivalSensorBulldozer)),
            (typeof(Game.Board.Sensor.BoardRoutingSensor), typeof(Game.Building.Sensor.RoutingSensorBulldozer))
        };

        /// <summary>
        /// A prefab of every modal dialog the game opens, for the dialog controller's list.
        /// </summary>
        public static Game.Hud.Modals.AbstractModal[] Modals() =>
            typeof(BoardNode).Assembly.GetTypes()
                .Where(t => typeof(Game.Hud.Modals.AbstractModal).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters)
                .Select(GameScenes.ModalPrefab)
                .ToArray();

        /// <summary>
        /// Sets the empty inspector fields of a prefab's components, as <see cref="Wire"/> does for a
        /// scene; a prefab holds no references to scene objects.
        /// </summary>
        public static GameObject WirePrefab(GameObject prefab)
        {
            foreach (Component component in prefab.GetComponentsInChildren<Component>(true))
            {
                WireFields(component, new System.Collections.Generic.List<Component>(), true, 0);
            }
            return prefab;
        }

        /// <summary>
        /// Sets what a scene file would have set for the inspector fields left empty under root:
        /// a field of one of the game's types, or a camera, canvas or scaler, gets the one object
        /// of that type in the scene; any other component, object or prefab field gets a blank one
        /// of its own (art is blank), so that the code that reads it runs. A picker is a widget of
        /// its panel: it gets its own. A scroll text field gets a scroll text prefab of its own.
        /// </summary>
        public static void Wire(GameObject root)
        {
            var scene = root.GetComponentsInChildren<Component>(true).ToList();
            for (int i = 0; i < scene.Count; i++)
            {
                WireFields(scene[i], scene, false, 0);
            }
        }

        /// <summary>
        /// Views, details, modals and popups are shown by the code when needed, so they start
        /// hidden.
        /// </summary>
        private static bool StartsHidden(Type type) =>
            typeof(Game.Controller.AbstractUiView).IsAssignableFrom(type) || typeof(Game.Hud.NodePanel.INodeDetail).IsAssignableFrom(type) ||
            typeof(Game.Hud.Tag).IsAssignableFrom(type) || new[] { "Modal", "Detail", "Popup", "Screen" }.Any(type.Name.EndsWith);

        /// <summary>
        /// The layers of the board's prefabs, which the game's pointer raycasts select by.
        /// </summary>
        private static readonly (Type type, string layer)[] BoardLayers =
        {
            (typeof(Game.Board.BoardSemaphore), "Signals"),
            (typeof(Game.Board.BoardTunnelPortal), "TunnelPortals"),
            (typeof(Game.Board.BoardSink), "Sinks"),
            (typeof(Game.Board.BoardSinkEntry), "Sinks"),
            (typeof(Game.Board.BoardTrackAccessory), "Sensors"),
            (typeof(Game.Board.BoardTrack), "Tracks"),
            (typeof(BoardNode), "ActiveBoardElement"),
            (typeof(Game.Board.BoardVehicle), "ActiveBoardElement")
        };

        /// <summary>
        /// A board element's pointer target: a collider a little nearer the camera than the tracks
        /// it sits on, so that a click on it wins over the track under it.
        /// </summary>
        private static void ClickCollider(GameObject prefab, bool onRoot)
        {
            if (onRoot && prefab.GetComponent<Collider2D>() == null)
            {
                prefab.AddComponent<BoxCollider2D>().size = new Vector2(ClickSize, ClickSize);
            }
            GameObject click = PrefabChild(prefab, "Click", typeof(BoxCollider2D));
            click.layer = prefab.layer;
            click.transform.localPosition = new Vector3(0f, 0f, -1f);
            click.GetComponent<BoxCollider2D>().size = new Vector2(ClickSize, ClickSize);
        }

        /// <summary>
        /// Fields that the game's code instantiates though their names don't say they are prefabs.
        /// </summary>
        private static readonly string[] InstantiatedFields = { "PathDecoration", "HintMenuItem", "AutoBlockTrack", "ItemHolder", "ChildrenHolder", "ContractsPanelItem", "ActiveContractItem" };

        private static Component Art(Component component)
        {
            if (component is Renderer renderer && renderer.sharedMaterial == null)
            {
                renderer.sharedMaterial = new Material((Shader)null);
            }
            return component;
        }

        private static bool IsSceneSingletonType(Type type) =>
            (type.Assembly.GetName().Name == "Game" && !typeof(UnityEngine.EventSystems.UIBehaviour).IsAssignableFrom(type) && type != typeof(Game.Automation.SelectObject)) ||
            type == typeof(Camera) || type == typeof(Canvas) || type == typeof(CanvasScaler);

        private static void WireFields(Component component, System.Collections.Generic.List<Component> scene, bool inPrefab, int depth)
        {
            FillTexts(component);
            if (depth > 4 || component.GetType().Assembly.GetName().Name != "Game")
            {
                return;
            }
            for (Type t = component.GetType(); t != null && t.Assembly.GetName().Name == "Game"; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = (f.IsPublic || f.GetCustomAttributes(true).Any(a => a is SerializeField)) && !f.IsNotSerialized && !f.IsInitOnly &&
                        !f.GetCustomAttributes(true).Any(a => a is HideInInspector);
                    object current = f.GetValue(component);
                    if (!serialized || (current is UnityEngine.Object o && o != null))
                    {
                        continue;
                    }
                    if (current is EventReference reference && reference.IsNull)
                    {
                        f.SetValue(component, EventReference.Find($"event:/{t.Name}/{f.Name}"));
                        continue;
                    }
                    if (current != null && !(current is UnityEngine.Object))
                    {
                        continue;
                    }
                    object value = Blank(f.Name, f.FieldType, component.transform, scene, inPrefab, depth);
                    if (value != null)
                    {
                        f.SetValue(component, value);
                        if (f.Name == "ItemList" && value is Transform items)
                        {
                            ListLayout(component, items);
                        }
                    }
                }
            }
            JoinCalls(component);
        }

        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Component, object> Joined = new System.Runtime.CompilerServices.ConditionalWeakTable<Component, object>();

        /// <summary>
        /// Joins the calls of <see cref="Calls"/> that a component's prefab or scene gives it, and
        /// puts its parts in their <see cref="Holders"/>, once.
        /// </summary>
        private static void JoinCalls(Component component)
        {
            if (Joined.TryGetValue(component, out _))
            {
                return;
            }
            Joined.Add(component, null);
            foreach ((Type type, string handler, string field) in Calls.Where(c => c.type.IsInstanceOfType(component)))
            {
                Join(component, handler, field);
            }
            foreach ((Type type, string holder, string[] parts) in Holders.Where(h => h.type.IsInstanceOfType(component)))
            {
                Hold(component, holder, parts);
            }
        }

        /// <summary>
        /// Puts the parts of owner's own that its fields name (or its joined elements, by their
        /// handlers' names) in the object of its holder field, where the game's prefab holds them,
        /// each keeping its place.
        /// </summary>
        private static void Hold(Component owner, string holder, string[] parts)
        {
            Transform into = ((GameObject)FieldValue(owner, holder)).transform;
            foreach (object part in parts.Select(p => FieldValue(owner, p) ?? owner.transform.Find(p)))
            {
                foreach (Transform t in (part as Array ?? new[] { part }).Cast<object>().Select(o => o is GameObject go ? go.transform : ((Component)o).transform))
                {
                    if (t != owner.transform && owner.GetComponentsInChildren<Transform>(true).Contains(t))
                    {
                        t.SetParent(into, true);
                    }
                }
            }
        }

        /// <summary>
        /// The value of owner's field of that name, declared by its class or a base class.
        /// </summary>
        private static object FieldValue(Component owner, string field)
        {
            object value = null;
            for (Type t = owner.GetType(); field != null && value == null && t != null; t = t.BaseType)
            {
                value = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)?.GetValue(owner);
            }
            return value;
        }

        private static object Blank(string name, Type type, Transform owner, System.Collections.Generic.List<Component> scene, bool inPrefab, int depth)
        {
            if (type == typeof(Game.Board.ScrollText))
            {
                return GameScenes.ScrollTextPrefab();
            }
            if (type == typeof(GameObject))
            {
                GameObject child = Child(name, owner, false, true, inPrefab);
                if (name.EndsWith("Sizer"))
                {
                    child.AddComponent<LayoutElement>();
                }
                return child;
            }
            if (type == typeof(Sprite))
            {
                return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
            }
            if (type == typeof(Material))
            {
                return new Material((Shader)null);
            }
            if (type == typeof(string))
            {
                return "";
            }
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                bool art = element == typeof(Material) || element == typeof(Sprite);
                Array array = Array.CreateInstance(element, art ? LodLevels : 0);
                for (int i = 0; art && i < LodLevels; i++)
                {
                    array.SetValue(Blank(name, element, owner, scene, inPrefab, depth), i);
                }
                return array;
            }
            if (type == typeof(LocalizedStringTable))
            {
                return new LocalizedStringTable(UiTable);
            }
            if (!typeof(UnityEngine.Object).IsAssignableFrom(type) && !type.IsAbstract && type.IsSerializable && type.GetConstructor(Type.EmptyTypes) != null)
            {
                return Activator.CreateInstance(type);
            }
            if (type == typeof(Transform) || type == typeof(RectTransform))
            {
                return Child(name, owner, owner is RectTransform || type == typeof(RectTransform), true, inPrefab).transform;
            }
            if (type == typeof(Renderer) && owner.GetComponent<Renderer>() != null)
            {
                return owner.GetComponent<Renderer>();
            }
            if (!typeof(Component).IsAssignableFrom(type))
            {
                return null;
            }
            if (IsSceneSingletonType(type) && !(inPrefab && (type == typeof(Canvas) || type == typeof(CanvasScaler))))
            {
                Component existing = scene.FirstOrDefault(c => c != null && (type.IsAbstract ? type.IsInstanceOfType(c) : c.GetType() == type));
                if (inPrefab && ((typeof(AbstractController).IsAssignableFrom(type) && !typeof(AbstractUiView).IsAssignableFrom(type)) || type == typeof(Game.Hud.HoverPanel) || type.Assembly != typeof(BoardNode).Assembly))
                {
                    return null;
                }
                if (existing != null || typeof(MainController).IsAssignableFrom(type))
                {
                    return existing;
                }
            }
            type = Concrete.TryGetValue(type, out Type concrete) ? concrete : type;
            if (type.IsAbstract)
            {
                return null;
            }
            bool prefab = name.Contains("Prefab") || name.Contains("prefab") || InstantiatedFields.Contains(name);
            if (inPrefab && type.Assembly == typeof(BoardNode).Assembly && !prefab)
            {
                Component ancestor = owner.GetComponentInParent(type, true);
                if (ancestor != null || typeof(BoardNode).IsAssignableFrom(type) || type == typeof(Game.Board.BoardTrain))
                {
                    return ancestor;
                }
            }
            Component sibling = owner.GetComponent(type);
            if (sibling != null && !typeof(Renderer).IsAssignableFrom(type) && !typeof(Graphic).IsAssignableFrom(type))
            {
                return sibling;
            }
            if (typeof(Collider2D).IsAssignableFrom(type))
            {
                return owner.GetComponentInChildren(type, true) ?? owner.gameObject.AddComponent(type);
            }
            bool ui = typeof(UnityEngine.EventSystems.UIBehaviour).IsAssignableFrom(type) || typeof(TMPro.TMP_Text).IsAssignableFrom(type) ||
                type == typeof(Canvas) || owner is RectTransform;
            GameObject go;
            if (prefab)
            {
                go = BoardPrefab(name, type, ui ? new[] { typeof(RectTransform), type } : new[] { type });
            }
            else
            {
                go = Child(name, owner, ui, !StartsHidden(type), inPrefab);
                go.AddComponent(type);
            }
            Component created = Art(go.GetComponent(type));
            if (!inPrefab && !prefab)
            {
                scene.Add(created);
            }
            WireFields(created, scene, inPrefab || prefab, depth + 1);
            return created;
        }

        /// <summary>
        /// The item list of a list panel that does not place its rows itself stacks them with its
        /// vertical layout group, as the game's prefabs hold it.
        /// </summary>
        public static void ListLayout(Component panel, Transform items)
        {
            if (panel.GetType().GetProperty("ManualLayout", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(panel) is false)
            {
                Add<VerticalLayoutGroup>(items.gameObject);
            }
        }

        /// <summary>
        /// A new object under owner: part of the scene, or of the prefab that owner belongs to.
        /// </summary>
        internal static GameObject Child(string name, Transform owner, bool ui, bool active, bool inPrefab)
        {
            if (!inPrefab)
            {
                return ui ? UiObject(name, owner, active) : Object(name, owner, active);
            }
            GameObject child = PrefabChild(owner.gameObject, name, ui ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            child.SetActive(active);
            return child;
        }

        /// <summary>
        /// The slots taken in the scene being composed (each scene counts from the start).
        /// </summary>
        internal static int joined;

        /// <summary>
        /// Starts a scene's elements at the first slot, so that they take the same places each
        /// time the scene is composed.
        /// </summary>
        internal static void FirstSlot()
        {
            joined = 0;
            Roots.Clear();
        }

        /// <summary>
        /// The roots made while a scene is composed: its own and its prefabs'.
        /// </summary>
        private static readonly System.Collections.Generic.List<GameObject> Roots = new System.Collections.Generic.List<GameObject>();

        /// <summary>
        /// The components of a type that the scene being composed and its prefabs hold.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<T> Composed<T>() =>
            Roots.Where(r => r != null).SelectMany(r => r.GetComponentsInChildren<T>(true));

        /// <summary>
        /// Puts every UI object of the scene and of its prefabs (each object with a rectangle) on
        /// the "UI" layer, as the engine's UI objects are made, where the game's pointer checks
        /// count a hit on the UI.
        /// </summary>
        internal static void UiLayer()
        {
            int ui = LayerMask.NameToLayer("UI");
            foreach (RectTransform t in Composed<RectTransform>())
            {
                t.gameObject.layer = ui;
            }
        }

        /// <summary>
        /// Joins owner's handler to its element as the game's prefab holds the call: the element
        /// that field names (a bare object gets its button), else a button of its own named after
        /// the handler (a toggle, where the handler takes a flag; an input field, where it takes one).
        /// A button's click passes argument (a number, a text or an object), or itself where the
        /// handler takes its element; a toggle, slider, dropdown or input field passes its value when
        /// it changes (an input field's handler that ends an edit or validates it, when the edit
        /// ends), an input field itself where the handler takes it. An element without a graphic
        /// gets a place of its own.
        /// </summary>
        public static Selectable Join(Component owner, string handler, string field = null, object argument = null)
        {
            MethodInfo method = owner.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(m => !m.IsPublic).First(m => m.Name == handler);
            object value = FieldValue(owner, field);
            bool inPrefab = !owner.gameObject.scene.IsValid();
            GameObject go = value is Component component ? component.gameObject : value as GameObject ??
                Child(handler, owner.transform, true, true, inPrefab);
            Type parameter = method.GetParameters().FirstOrDefault()?.ParameterType;
            Selectable element = value as Selectable ?? go.GetComponent<Selectable>() ??
                (parameter == typeof(bool) ? go.AddComponent<Toggle>() : parameter == typeof(TMPro.TMP_InputField) ? go.AddComponent<TMPro.TMP_InputField>() : go.AddComponent<Button>());
            if (go.GetComponent<Graphic>() == null)
            {
                Slot(element);
            }
            if (element is Button button)
            {
                argument ??= parameter != null && parameter.IsInstanceOfType(element) ? element : null;
                if (parameter == null)
                {
                    UnityEventTools.AddPersistentListener(button.onClick, (UnityAction)method.CreateDelegate(typeof(UnityAction), owner));
                }
                else if (argument is int number)
                {
                    UnityEventTools.AddIntPersistentListener(button.onClick, (UnityAction<int>)method.CreateDelegate(typeof(UnityAction<int>), owner), number);
                }
                else if (argument is string text)
                {
                    UnityEventTools.AddStringPersistentListener(button.onClick, (UnityAction<string>)method.CreateDelegate(typeof(UnityAction<string>), owner), text);
                }
                else
                {
                    typeof(UnityEventTools).GetMethod(nameof(UnityEventTools.AddObjectPersistentListener)).MakeGenericMethod(parameter)
                        .Invoke(null, new[] { button.onClick, method.CreateDelegate(typeof(UnityAction<>).MakeGenericType(parameter), owner), argument });
                }
            }
            else if (element is Toggle toggle)
            {
                Listen(toggle.onValueChanged, owner, method);
            }
            else if (element is Slider slider)
            {
                Listen(slider.onValueChanged, owner, method);
            }
            else if (element is TMPro.TMP_Dropdown dropdown)
            {
                Listen(dropdown.onValueChanged, owner, method);
            }
            else if (element is TMPro.TMP_InputField input)
            {
                UnityEvent<string> edited = handler.Contains("End") || handler.Contains("Finished") || handler.StartsWith("Validate") ? input.onEndEdit : input.onValueChanged;
                if (parameter == typeof(TMPro.TMP_InputField))
                {
                    UnityEventTools.AddObjectPersistentListener(edited, (UnityAction<TMPro.TMP_InputField>)method.CreateDelegate(typeof(UnityAction<TMPro.TMP_InputField>), owner), input);
                }
                else
                {
                    Listen(edited, owner, method);
                }
            }
            return element;
        }

        /// <summary>
        /// How far beyond the screen's edge the start settings rest: a chosen distance.
        /// </summary>
        internal const float StartSettingsOutOfView = 400f;

        /// <summary>
        /// Start settings, which slide by their movement from where they rest: they rest at rest
        /// from their parent's centre, out of view, and come out to x.
        /// </summary>
        internal static void PullOut(Game.Hud.Elements.MapStartSettingsPanel panel, float rest, float x)
        {
            ((RectTransform)panel.transform).anchoredPosition = new Vector2(rest, 0f);
            panel.PullOutMovement = (int)(x - rest);
        }

        /// <summary>
        /// The next of the scene's places for an element without a graphic of its own: 24 a line,
        /// 30 units apart, around its parent's centre.
        /// </summary>
        private static void Slot(Selectable element)
        {
            int slot = joined++ % 384;
            Place(element, -345f + slot % 24 * 30f, 225f - slot / 24 * 30f);
        }

        /// <summary>
        /// Every input field of the scene and of its prefabs has a text of its own, as the engine's
        /// input fields are made, which takes focus and typed keys; one without a graphic gets a
        /// place of its own.
        /// </summary>
        internal static void InputFields()
        {
            foreach (TMPro.TMP_InputField input in Composed<TMPro.TMP_InputField>().Where(f => f.textComponent == null))
            {
                if (input.GetComponent<Graphic>() == null)
                {
                    Slot(input);
                }
                input.textComponent = Child("Text", input.transform, true, true, !input.gameObject.scene.IsValid()).AddComponent<TMPro.TextMeshProUGUI>();
                input.textComponent.raycastTarget = false;
            }
        }

        /// <summary>
        /// An element with a blank image (art is blank), which a pointer click hits, a little
        /// smaller than the 30 units between places, at x, y from its parent's centre.
        /// </summary>
        internal static T Place<T>(T element, float x, float y) where T : Selectable
        {
            var rect = element.GetComponent<RectTransform>() ?? element.gameObject.AddComponent<RectTransform>();
            element.targetGraphic = element.GetComponent<Graphic>() ?? element.gameObject.AddComponent<Image>();
            rect.sizeDelta = new Vector2(26f, 26f);
            rect.anchoredPosition = new Vector2(x, y);
            return element;
        }

        /// <summary>
        /// The event that an element's trigger raises for a pointer event, where a call on the
        /// pointer's entry or exit goes.
        /// </summary>
        internal static UnityEngine.EventSystems.EventTrigger.TriggerEvent PointerEvent(GameObject element, UnityEngine.EventSystems.EventTriggerType type)
        {
            var trigger = element.GetComponent<UnityEngine.EventSystems.EventTrigger>() ?? element.AddComponent<UnityEngine.EventSystems.EventTrigger>();
            var entry = new UnityEngine.EventSystems.EventTrigger.Entry { eventID = type };
            trigger.triggers.Add(entry);
            return entry.callback;
        }

        private static void Listen<T>(UnityEvent<T> changed, Component owner, MethodInfo method)
        {
            if (method.GetParameters().Length == 0)
            {
                UnityEventTools.AddVoidPersistentListener(changed, (UnityAction)method.CreateDelegate(typeof(UnityAction), owner));
            }
            else
            {
                UnityEventTools.AddPersistentListener(changed, (UnityAction<T>)method.CreateDelegate(typeof(UnityAction<T>), owner));
            }
        }

        /// <summary>
        /// Inspector texts are localized entries: each one left empty is pointed at the UI table,
        /// keyed by its field's name (the table itself is not shipped, so the key is shown).
        /// </summary>
        public static void FillTexts(object target)
        {
            for (Type t = target.GetType(); t != null && t.Assembly.GetName().Name == "Game"; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.GetValue(target) != null)
                    {
                        continue;
                    }
                    if (f.FieldType == typeof(CachedLocalizedString))
                    {
                        f.SetValue(target, new CachedLocalizedString(UiTable, f.Name));
                    }
                    else if (f.FieldType == typeof(LocalizedString))
                    {
                        f.SetValue(target, new LocalizedString(UiTable, f.Name));
                    }
                }
            }
        }
    }
}
