// The one scene of the game, built from the game's own classes as the editor's scene file would hold it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mirror;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    public static class Scene
    {
        // The controllers that stand once in the scene, each on a GameObject named after it. The rest of the
        // scene's objects are the inspector references of these, made on demand by Wire.
        static readonly Type[] Controllers =
        {
            typeof(CanvasController), typeof(CanvasControllerNetwork), typeof(ClientManager), typeof(ServerManager),
            typeof(DatabaseController), typeof(ClientSocketController), typeof(WebSocketController), typeof(ServerInfo),
            typeof(ChatController), typeof(FleetController), typeof(QuestController), typeof(LogbookController),
            typeof(LeaderboardController), typeof(IslandController), typeof(ShipVisibilityController), typeof(MapPositions),
            typeof(DesignController), typeof(BallController), typeof(Inputfields), typeof(Version), typeof(PearlSpawnSystem),
            typeof(NpcSpawnSystem), typeof(EventSpawnSystem), typeof(ResetController), typeof(TenderController),
            typeof(LoginUIController), typeof(AnnouncementsGame), typeof(LanguageController), typeof(AntiCheat),
            typeof(ServerRequestSender), typeof(MinimapController), typeof(TutorialController), typeof(MarketDiscountController),
        };

        // Components that belong to the player's ship or to other spawned things, never one of the scene's.
        static readonly HashSet<Type> NotInScene = new HashSet<Type>
        {
            typeof(Player), typeof(AttackSystem), typeof(PlayerMovementController), typeof(PlayerMovementController2),
            typeof(MapController), typeof(CameraController), typeof(CoordinateSystem),
        };

        public const string Version = "1.0";

        static readonly Dictionary<string, GameObject> shared = new Dictionary<string, GameObject>();
        static readonly Dictionary<Type, Component> singles = new Dictionary<Type, Component>();

        static int depth;

        public static CustomNetworkManager NetworkManager { get; private set; }

        // Builds the scene and starts it: Awake and OnEnable run; Start follows on the first frame.
        public static void Build(bool batchMode)
        {
            EngineLoop.Reset();
            shared.Clear();
            singles.Clear();
            Application.isBatchMode = batchMode;

            var roots = new List<GameObject>();
            var manager = Root("NetworkManager", roots);
            NetworkManager = manager.AddComponent<CustomNetworkManager>();
            NetworkManager.KcpTransport = manager.AddComponent<KcpTransport>();
            manager.AddComponent<NetworkManagerHUD>().enabled = false;
            singles[typeof(CustomNetworkManager)] = NetworkManager;
            singles[typeof(NetworkManagerHUD)] = manager.GetComponent<NetworkManagerHUD>();

            // The HUD's overlay canvas, where panels made at run time open, and the event system of the clicks.
            Root("Canvas", roots).AddComponent<Canvas>();
            Root("EventSystem", roots).AddComponent<UnityEngine.EventSystems.EventSystem>();

            var camera = Root("MainCamera", roots);
            camera.tag = "MainCamera";
            singles[typeof(Camera)] = camera.AddComponent<Camera>();
            singles[typeof(Cinemachine.CinemachineVirtualCamera)] = camera.AddComponent<Cinemachine.CinemachineVirtualCamera>();

            foreach (var type in Controllers)
            {
                var go = Root(type.Name, roots);
                if (typeof(NetworkBehaviour).IsAssignableFrom(type)) go.AddComponent<NetworkIdentity>();
                singles[type] = go.AddComponent(type);
            }
            foreach (var c in singles.Values.ToList()) Wire(c);

            Prefabs.Build(NetworkManager);
            Settings();
            World.Setup();
            Combat.Setup();
            Economy.Setup();
            Social.Setup();
            Trade.Setup();
            Progress.Setup();
            foreach (var go in roots) go.SetActive(true);
        }

        // The player's build joins a game server that is already running; the Mirror stand-in works in one process, so
        // that server starts here, before the first frame, and does what its Start does in -batchmode: its backend
        // socket and its admin socket open, and the chat is open.
        public static void StartLocalServer()
        {
            NetworkManager.StartServer();
            Get<ClientSocketController>().InitializeWebSocket();
            var admin = Get<WebSocketController>();
            typeof(WebSocketController).GetMethod("InitializeWebSocket", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(admin, null);
            admin.InvokeRepeating("PumpWS", 2f, 0.1f);
            Get<ChatController>().ChatActivity = true;
        }

        static GameObject Root(string name, List<GameObject> roots)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            roots.Add(go);
            return go;
        }

        // The inspector values the scene gives its controllers.
        static void Settings()
        {
            Get<Version>().VersionData = Version;
            var pages = new[] { "LoginPage", "LoginMainPage" };
            foreach (var name in pages) Shared(name).SetActive(true);
            Shared("LoginPage").transform.SetParent(Shared("LoginMainPage").transform);
            Shared("RegisterPage").transform.SetParent(Shared("LoginMainPage").transform);
            var canvas = Get<CanvasController>();
            Entries(canvas, canvas.CannonballList, "Hollowball", "Eliteball", "Fireworkball", "Healball");
            Entries(canvas, canvas.HarpoonList, "Woodharpoon", "Eliteharpoon");
            // The login page's elements that two controllers share.
            var client = Get<ClientManager>();
            var login = Get<LoginUIController>();
            login.usernameInput = client.LoginUsernameINP;
            login.passwordInput = client.LoginPasswordINP;
            login.loginButton = client.LoginButton;
            login.errorTMP = client.LoginErrorTMP;
            login.loginPanel = client.LoginPage;
            login.registerPanel = client.RegisterPage;
            login.savedAccountRowTemplate = null;
            Buttons(client.LoginPage, client.PageRegister, client.QuitGame);
            var saved = new GameObject("SavedAccountsContent", typeof(RectTransform));
            saved.transform.SetParent(client.LoginPage.transform, false);
            login.savedAccountsContent = saved.transform;
        }

        // A menu's entries: UI elements named after what they stand for, each with its picture.
        static void Entries(Component owner, List<GameObject> list, params string[] names)
        {
            foreach (var name in names)
            {
                var go = Under(new GameObject(name, typeof(RectTransform)), owner);
                go.AddComponent<UnityEngine.UI.Image>().sprite = Resources.Load<Sprite>(name);
                list.Add(go);
            }
        }

        public static T Get<T>() where T : Component => (T)singles[typeof(T)];

        // The scene's buttons, each named after the handler that its persistent listener calls, with the argument the
        // inspector gives, as the editor sets them.
        public static void Buttons(GameObject parent, params UnityAction[] calls)
        {
            foreach (var call in calls) UnityEventTools.AddPersistentListener(Button(parent, call.Method.Name).onClick, call);
        }

        public static Button Button(GameObject parent, UnityAction<string> call, string argument, string name = null)
        {
            var button = Button(parent, name ?? call.Method.Name);
            UnityEventTools.AddStringPersistentListener(button.onClick, call, argument);
            return button;
        }

        public static Button Button(GameObject parent, UnityAction<int> call, int argument, string name)
        {
            var button = Button(parent, name);
            UnityEventTools.AddIntPersistentListener(button.onClick, call, argument);
            return button;
        }

        public static Button Button<T>(GameObject parent, UnityAction<T> call, T argument) where T : UnityEngine.Object
        {
            var button = Button(parent, call.Method.Name);
            UnityEventTools.AddObjectPersistentListener(button.onClick, call, argument);
            return button;
        }

        static Button Button(GameObject parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<Button>();
        }

        // A page's lists and parts sit under it and are shown with it.
        public static void Page(GameObject page, params GameObject[] parts)
        {
            foreach (var part in Nest(page, parts)) part.SetActive(true);
        }

        // The pages that the scripts open and close sit under the page that holds them.
        public static GameObject[] Nest(GameObject page, params GameObject[] pages)
        {
            foreach (var part in pages) part.transform.SetParent(page.transform, false);
            return pages;
        }

        public static GameObject Shared(string name)
        {
            if (!shared.TryGetValue(name, out var go))
            {
                go = new GameObject(name);
                go.SetActive(false);
                shared[name] = go;
            }
            return go;
        }

        // Fills what the inspector would hold: a controller of the scene for a controller's type, one shared
        // object for a GameObject field of each name, a child with the component for a UI or engine
        // component, a blank picture, and empty lists, strings and serializable values where Unity never has null.
        public static void Wire(Component c)
        {
            for (Type t = c.GetType(); t != null && t.Assembly != typeof(MonoBehaviour).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
                    object v = f.GetValue(c);
                    if (v is IList pictures && pictures.Count == 0 && Picture(f.FieldType))
                        for (int i = 0; i < Pictures; i++) pictures.Add(Resources.Load<Sprite>(f.Name + i));
                    if (v != null && !(v is UnityEngine.Object o && o == null)) continue;
                    object value = Make(f.FieldType, f.Name, c);
                    if (value != null) f.SetValue(c, value);
                }
        }

        static object Make(Type type, string name, Component owner)
        {
            if (type == typeof(string)) return "";
            if (type == typeof(GameObject)) return Under(Shared(name), owner);
            if (type == typeof(Sprite)) return Resources.Load<Sprite>(name);
            if (typeof(Component).IsAssignableFrom(type))
            {
                var own = owner.GetComponent(type);
                if (own != null) return own;
                if (singles.TryGetValue(type, out var single)) return single;
                if (NotInScene.Contains(type) || type.IsAbstract || typeof(NetworkBehaviour).IsAssignableFrom(type)) return null;
                if (type.Assembly != typeof(MonoBehaviour).Assembly && !IsUi(type)) return null;
                if (depth > 2) return null;
                var go = Under(new GameObject(name), owner);
                go.SetActive(true);
                var made = type == typeof(Transform) || type == typeof(RectTransform) ? (type == typeof(RectTransform) ? go.AddComponent<RectTransform>() : go.transform) : go.AddComponent(type);
                if (made is MonoBehaviour mb && type.Assembly != typeof(MonoBehaviour).Assembly) { depth++; Wire(mb); depth--; }
                return made;
            }
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), Picture(type) ? Pictures : 0).Fill(name);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                if (Picture(type)) foreach (var p in Array.CreateInstance(typeof(Sprite), Pictures).Fill(name)) list.Add(p);
                return list;
            }
            if (type.IsClass && type.IsSerializable && type.GetConstructor(Type.EmptyTypes) != null && !typeof(Delegate).IsAssignableFrom(type)) return Activator.CreateInstance(type);
            return null;
        }

        // Lists of pictures (ranks, designs, frames) hold blank placeholders, as many as any script indexes.
        const int Pictures = 80;
        static bool Picture(Type t) => t == typeof(Sprite[]) || t == typeof(List<Sprite>);
        static Array Fill(this Array a, string name)
        {
            for (int i = 0; i < a.Length; i++) a.SetValue(Resources.Load<Sprite>(name + i), i);
            return a;
        }

        // The project's small UI scripts that sit on a UI element of the scene.
        static bool IsUi(Type type) => typeof(MonoBehaviour).IsAssignableFrom(type) && !typeof(NetworkBehaviour).IsAssignableFrom(type);

        static GameObject Under(GameObject go, Component owner)
        {
            if (go.transform.parent == null) go.transform.SetParent(owner.transform, false);
            return go;
        }
    }
}
