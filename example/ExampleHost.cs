/*
 * Drives the plug-in outside the game. The constructor builds the objects a hosting player has,
 * and every line of input becomes one action followed by ten frames of 0.05 seconds. Chests are
 * remembered by name so later actions can find them. Run matches a verb together with its argument
 * count. A verb with the wrong count falls through and is reported as malformed, and Execute
 * reports a number that fails to parse. Once Quit has run, Finished stops any further frames.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SmartContainerRouting.Plugin;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace SmartContainerRouting.Example
{
    /// <summary>
    /// Plays the host's part: makes a world as the game does for a player who hosts it, loads the
    /// plug-in as BepInEx does, and carries out one player action per line.
    /// </summary>
    public sealed class ExampleHost
    {
        /// <summary>
        /// Used as the session ID, the player ID and the creator of every built piece, so all of
        /// them count as the host's own.
        /// </summary>
        public const long LocalPlayerId = 1001L;
        private const float FrameSeconds = 0.05f;
        /// <summary>
        /// Each action advances 10 frames of 0.05 seconds, half a second of game time.
        /// </summary>
        private const int FramesPerAction = 10;

        // A handful of the game's items: prefab name, display name, stack size.
        private static readonly (string Prefab, string Name, int Stack)[] Items =
        {
            ("Wood", "Wood", 50), ("Stone", "Stone", 50), ("Resin", "Resin", 50),
            ("Coal", "Coal", 50), ("CopperOre", "Copper ore", 30), ("TinOre", "Tin ore", 30),
        };

        /// <summary>
        /// Names are matched without case, so "A" and "a" name one chest. Building again under a
        /// used name points the entry at the new chest, and the older one stays in the world.
        /// </summary>
        private readonly Dictionary<string, Container> _chests = new Dictionary<string, Container>(StringComparer.OrdinalIgnoreCase);

        public ExampleHost()
        {
            // BepInEx loads plug-ins when the game starts, before any world.
            Plugin = new GameObject("BepInEx_Manager");
            // The plug-in is added before ObjectDB, ZNet or the player exist, so its start-up sees
            // no world yet.
            Plugin.AddComponent<SmartContainerRoutingPlugin>();

            var objectDb = new GameObject("ObjectDB");
            // ObjectDB stays inactive while the item prefabs are added, so its Awake runs only
            // once the full item list is in place.
            objectDb.SetActive(false);
            var db = objectDb.AddComponent<ObjectDB>();
            foreach (var (prefab, name, stack) in Items)
            {
                var item = new GameObject(prefab);
                // Inactive prefabs are not returned by FindObjectsOfType, so PrintContents does
                // not list them as items on the ground.
                item.SetActive(false);
                var drop = item.AddComponent<ItemDrop>();
                drop.m_itemData.m_shared.m_name = name;
                drop.m_itemData.m_shared.m_maxStackSize = stack;
                // The icon sprite is named after the prefab.
                drop.m_itemData.m_shared.m_icons = new[] { new Sprite { name = prefab } };
                db.m_items.Add(item);
            }
            objectDb.SetActive(true);

            new GameObject("MessageHud").AddComponent<MessageHud>();
            new GameObject("InventoryGui").AddComponent<InventoryGui>();
            new GameObject("TextInput").AddComponent<TextInput>();

            var znet = new GameObject("ZNet");
            // ZNet is configured while inactive, so its Awake runs only after server mode, session
            // ID and name are set. The Harmony postfix that registers the mod's RPCs runs at that
            // point.
            znet.SetActive(false);
            var net = znet.AddComponent<ZNet>();
            net.m_isServer = true;
            net.m_localSessionId = LocalPlayerId;
            net.m_localPlayerName = "Host";
            znet.SetActive(true);

            var player = new GameObject("Player").AddComponent<Player>();
            player.m_playerID = LocalPlayerId;
            Player.m_localPlayer = player;
            // Frames run once here so the new world settles before the first action.
            Step(FramesPerAction);
        }

        public GameObject Plugin { get; }

        public bool Finished { get; private set; }

        /// <summary>
        /// Returns null for an unknown name, and WithChest turns that into a message.
        /// </summary>
        public Container Chest(string name) => _chests.TryGetValue(name, out var chest) ? chest : null;

        /// <summary>Runs frames of game time.</summary>
        public void Step(int frames)
        {
            for (var i = 0; i < frames; i++)
            {
                PlayerLoop.RunFrame(FrameSeconds);
            }
        }

        /// <summary>Carries out one action; wrong or unknown input gets one line saying so.</summary>
        public void Execute(string line)
        {
            // Empty pieces are dropped, so extra spaces do not change the argument count. Blank
            // lines and lines starting with # are skipped without output or frames.
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#", StringComparison.Ordinal))
            {
                return;
            }

            Console.WriteLine("> " + line.Trim());
            try
            {
                // The verb is lower-cased while the arguments keep their case. The trimmed line is
                // also passed for actions that take the rest of it as one label or text.
                if (!Run(words[0].ToLowerInvariant(), words.Skip(1).ToArray(), line.Trim()))
                {
                    Console.WriteLine("Unknown or malformed action: " + line.Trim());
                }
            }
            catch (FormatException)
            {
                // Number and long.Parse throw FormatException on bad numbers. Only that exception
                // is caught, and the frames still advance afterwards.
                Console.WriteLine("A number was expected: " + line.Trim());
            }

            // No frames run after quit.
            if (!Finished)
            {
                Step(FramesPerAction);
            }
        }

        private bool Run(string action, string[] args, string line)
        {
            switch (action)
            {
                // Each case matches only with the exact argument count. Other counts fall to
                // default and are reported as malformed.
                case "chest" when args.Length == 3:
                    BuildChest(args[0], Number(args[1]), Number(args[2]));
                    return true;
                case "ward" when args.Length == 3:
                    PlaceWard(Number(args[0]), Number(args[1]), Number(args[2]));
                    return true;
                case "put" when args.Length == 3:
                    // Counts are parsed as floats and then truncated: 2.9 becomes 2.
                    return WithChest(args[0], chest => Put(chest, args[1], (int)Number(args[2])));
                case "take" when args.Length == 3:
                    return WithChest(args[0], chest => Take(chest, args[1], (int)Number(args[2])));
                case "contents" when args.Length == 0:
                    PrintContents();
                    return true;
                case "look" when args.Length == 1:
                    return WithChest(args[0], chest => Console.WriteLine(chest.GetHoverText()));
                case "open" when args.Length == 1:
                    return WithChest(args[0], chest => InventoryGui.instance.Show(chest, 1));
                case "close" when args.Length == 0:
                    InventoryGui.instance.Hide();
                    return true;
                case "ui" when args.Length == 0:
                    PrintControls();
                    return true;
                case "click" when args.Length > 0:
                    // Takes everything after the first space, so a multi-word label such as "Take
                    // all" keeps its spaces.
                    return Click(line.Substring(line.IndexOf(' ') + 1));
                case "hover" when args.Length > 0:
                    return Hover(line.Substring(line.IndexOf(' ') + 1));
                // Matches only while the text input popup is visible and is otherwise reported as
                // malformed. OnEnter submits the text as pressing Enter would.
                case "type" when args.Length > 0 && TextInput.IsVisible():
                    TextInput.instance.m_inputField.text = line.Substring(line.IndexOf(' ') + 1);
                    TextInput.instance.OnEnter();
                    return true;
                // "player ID name mod VERSION" joins a player who runs the mod, and "player ID
                // name nomod" joins one without it. The name has to be a single word.
                case "player" when args.Length == 4 && args[2] == "mod":
                case "player" when args.Length == 3 && args[2] == "nomod":
                    Join(long.Parse(args[0], CultureInfo.InvariantCulture), args[1], args.Length == 4 ? args[3] : null);
                    return true;
                case "hold" when args.Length == 2:
                    // Hands ownership of the chest's ZDO to the given session ID.
                    return WithChest(args[0], chest =>
                        chest.GetComponent<ZNetView>().GetZDO().SetOwner(long.Parse(args[1], CultureInfo.InvariantCulture)));
                case "wait" when args.Length == 1:
                    // Seconds become frames: wait 2 gives 2 / 0.05 = 40 frames, and wait 0.02
                    // rounds to 0. Execute's usual ten frames follow either way.
                    Step((int)Math.Round(Number(args[0]) / FrameSeconds));
                    return true;
                case "quit" when args.Length == 0:
                    Quit();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>The end of play: the game shuts down, as when a player quits.</summary>
        public void Quit()
        {
            // Quit runs once. Main calls it again after its loop, and that call returns here.
            if (Finished)
            {
                return;
            }

            Finished = true;
            // One frame runs after the shutdown, even though Finished already stops Execute's
            // frames.
            ZNet.instance?.Shutdown();
            PlayerLoop.RunFrame(FrameSeconds);
        }

        /// <summary>
        /// Parsed with the invariant culture, so "1.5" means one and a half on any machine locale.
        /// </summary>
        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        private bool WithChest(string name, Action<Container> action)
        {
            var chest = Chest(name);
            if (chest == null)
            {
                Console.WriteLine("No chest called " + name);
                // A missing chest still counts as handled, so this message replaces the
                // malformed-action line.
                return true;
            }

            action(chest);
            return true;
        }

        private void BuildChest(string name, float x, float z)
        {
            var chest = BuildPiece(name, x, z);
            var container = chest.AddComponent<Container>();
            container.m_name = name;
            // The Container joins a piece that already has Piece and ZNetView, so
            // ContainerKindFilter, which needs a Piece, treats the chest as routable.
            chest.SetActive(true);
            // Replaces any earlier chest of the same name in the table.
            _chests[name] = container;
        }

        private static void PlaceWard(float x, float z, float radius)
        {
            var ward = BuildPiece("guard_stone", x, z);
            // The ward covers this radius around its position on the ground plane.
            ward.AddComponent<PrivateArea>().m_radius = radius;
            ward.SetActive(true);
        }

        // A piece the local player builds: inactive until its parts are set, as a prefab is.
        private static GameObject BuildPiece(string name, float x, float z)
        {
            var piece = new GameObject(name);
            piece.SetActive(false);
            piece.transform.position = new Vector3(x, 0f, z);
            piece.AddComponent<ZNetView>();
            // Records the local player as the builder of the piece.
            piece.AddComponent<Piece>().SetCreator(LocalPlayerId);
            return piece;
        }

        /// <summary>Puts items into the chest as the player does, without letting a frame pass.</summary>
        public static void Put(Container chest, string itemType, int count)
        {
            var prefab = ObjectDB.instance.GetItemPrefab(itemType);
            // An unknown item and a count of zero or less both print the "No item called" message.
            if (prefab == null || count <= 0)
            {
                Console.WriteLine("No item called " + itemType);
                return;
            }

            var item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
            item.m_stack = count;
            // A false result from AddItem is reported as a full chest, with the stack count as
            // AddItem left it.
            if (!chest.GetInventory().AddItem(item))
            {
                Console.WriteLine($"{chest.m_name} is full: {item.m_stack} {itemType} stay with you");
            }
        }

        private static void Take(Container chest, string itemType, int count)
        {
            // A take is refused only when the chest holds none of the item. A count larger than
            // the amount held goes to RemoveItem as is.
            if (chest.GetInventory().CountItems(itemType) == 0)
            {
                Console.WriteLine($"{chest.m_name} holds no {itemType}");
                return;
            }

            chest.GetInventory().RemoveItem(itemType, count);
        }

        private void PrintContents()
        {
            foreach (var chest in _chests.Values.Where(chest => chest != null))
            {
                // Groups by drop prefab name and sums the stacks, so stacks of 50 and 20 Wood
                // print as "Wood x70".
                var items = chest.GetInventory().GetAllItems()
                    .GroupBy(item => item.m_dropPrefab.name)
                    .Select(group => $"{group.Key} x{group.Sum(item => item.m_stack)}");
                // A chest with no items prints "(empty)".
                Console.WriteLine($"{chest.m_name}: {string.Join(", ", items.DefaultIfEmpty("(empty)"))}");
            }

            // Active ItemDrops in the scene are the items lying on the ground.
            foreach (var drop in Object.FindObjectsOfType<ItemDrop>())
            {
                var position = drop.transform.position;
                Console.WriteLine($"On the ground at ({position.x:0}, {position.z:0}): {drop.m_itemData.m_dropPrefab.name} x{drop.m_itemData.m_stack}");
            }
        }

        private static void Join(long id, string name, string version)
        {
            ZNet.instance.AddPeer(id, name, version != null);
            if (version != null)
            {
                // The other player's own copy of the plug-in announces itself.
                ZNet.instance.RunAs(id, () => ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "SCR_Present", version));
            }
        }

        /// <summary>
        /// Collects every active Button and Toggle in the scene, in no set order.
        /// </summary>
        private static IEnumerable<Selectable> VisibleControls() =>
            Object.FindObjectsOfType<Selectable>().Where(control => control is Button || control is Toggle);

        /// <summary>
        /// The first text under a control is its label. A control without one is named by its
        /// GameObject.
        /// </summary>
        private static string Label(Component control) =>
            control.GetComponentInChildren<TMP_Text>()?.text ?? control.name;

        private static void PrintControls()
        {
            // Labels already printed with their controls are collected, so the free-text pass
            // after the loop skips them.
            var labels = new HashSet<TMP_Text>();
            foreach (var control in VisibleControls())
            {
                var label = control.GetComponentInChildren<TMP_Text>();
                if (label != null)
                {
                    labels.Add(label);
                }

                var state = control is Toggle toggle ? (toggle.isOn ? "[x] " : "[ ] ") : "[button] ";
                Console.WriteLine(state + Label(control) + (control.interactable ? string.Empty : " (disabled)"));
            }

            // After the controls, every other non-empty text is printed, such as headers and
            // warnings.
            foreach (var text in Object.FindObjectsOfType<TMP_Text>().Where(text => !labels.Contains(text) && !string.IsNullOrEmpty(text.text)))
            {
                Console.WriteLine("[text] " + text.text);
            }
        }

        /// <summary>
        /// Case-insensitive prefix match where the first hit wins, so "take" picks "Take all" if
        /// that control is found first.
        /// </summary>
        private static Selectable Find(string label) =>
            VisibleControls().FirstOrDefault(control => Label(control).StartsWith(label, StringComparison.OrdinalIgnoreCase));

        private static bool Click(string label)
        {
            var control = Find(label);
            // A disabled control is reported like a missing one. Either way the action counts as
            // handled.
            if (control == null || !control.interactable)
            {
                Console.WriteLine("No button or toggle to click: " + label);
                return true;
            }

            if (control is Toggle toggle)
            {
                // Setting isOn fires onValueChanged, as a click would.
                toggle.isOn = !toggle.isOn;
            }
            else
            {
                ((Button)control).onClick.Invoke();
            }

            return true;
        }

        // Points at a control and prints the texts that its tooltip shows.
        private static bool Hover(string label)
        {
            var control = Find(label);
            if (control == null)
            {
                Console.WriteLine("Nothing to point at: " + label);
                return true;
            }

            // Texts that exist before pointing are recorded, so only texts the hover creates get
            // printed.
            var before = new HashSet<TMP_Text>(Object.FindObjectsOfType<TMP_Text>());
            var pointer = new PointerEventData(null);
            // Pointer-enter goes to every handler on the control and its children, inactive ones
            // included.
            foreach (var handler in control.GetComponentsInChildren<IPointerEnterHandler>(true))
            {
                handler.OnPointerEnter(pointer);
            }

            foreach (var text in Object.FindObjectsOfType<TMP_Text>().Where(text => !before.Contains(text)))
            {
                Console.WriteLine(text.text);
            }

            // Pointer-exit follows, so whatever the hover opened is closed again before the next
            // action.
            foreach (var handler in control.GetComponentsInChildren<IPointerExitHandler>(true))
            {
                handler.OnPointerExit(pointer);
            }

            return true;
        }
    }
}
