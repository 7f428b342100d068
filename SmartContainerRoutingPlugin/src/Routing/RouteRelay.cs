using System;
using System.Collections.Generic;
using System.Linq;
using SmartContainerRouting.Core.Routing;
using SmartContainerRouting.Plugin.Ui;

namespace SmartContainerRouting.Plugin.Routing
{
    /// <summary>
    /// Puts an item into a chest held by another player who runs this mod.
    /// The item leaves the source chest when it is sent. Whatever the holder
    /// doesn't take comes back. If no answer arrives the item is returned as
    /// well, and that chest is not asked again until its holder, the groups or
    /// the players change.
    /// </summary>
    internal static class RouteRelay
    {
        private sealed class Escrow
        {
            public Escrow(ItemDrop.ItemData item, ZDOID source, UnityEngine.Vector3 sourcePosition, ZDOID destination, bool isReturn)
            {
                Item = item; Source = source; SourcePosition = sourcePosition;
                Destination = destination; IsReturn = isReturn;
            }
            public ItemDrop.ItemData Item { get; }
            public ZDOID Source { get; }
            public UnityEngine.Vector3 SourcePosition { get; }
            public ZDOID Destination { get; }
            public bool IsReturn { get; }

            /// <summary>Who the item was handed to, so an unanswered request can say where it went.</summary>
            public long SentTo { get; set; }

            public IReadOnlyList<string> SourceWardIds { get; set; } = Array.Empty<string>();
        }

        private const string AddRpc = "SCR_RelayAdd";
        private const string ResultRpc = "SCR_RelayResult";
        private const string SettingsRpc = "SCR_SetSettings";
        private const string RecheckRpc = "SCR_Recheck";

        private static readonly RelayLedger<Escrow> Ledger =
            new RelayLedger<Escrow>(2d, 3, 5d);
        private static readonly RelayReachability Reachability = new RelayReachability();

        private static double Now => UnityEngine.Time.unscaledTime;

        public static void RegisterGlobal()
        {
            Reachability.Clear();
            // Removed first so registering again doesn't add the handler twice.
            ModPresence.PlayersChanged -= OnPlayersChanged;
            ModPresence.PlayersChanged += OnPlayersChanged;
            if (ZRoutedRpc.instance != null)
            {
                ZRoutedRpc.instance.Register<long, int>(ResultRpc, OnResult);
            }
        }

        /// <summary>Groups or their items changed on this machine, which can make a chest that refused before worth asking again.</summary>
        public static void GroupsChanged()
        {
            var before = Reachability.MarkedCount;
            Reachability.GroupsChanged();
            LogRetry(before - Reachability.MarkedCount, "a group changed");
        }

        private static void OnPlayersChanged()
        {
            var before = Reachability.MarkedCount;
            Reachability.PlayersChanged();
            RoutingDiagnostics.PlayersChanged();
            LogRetry(before - Reachability.MarkedCount, "a player joined or left");
        }

        private static void LogRetry(int chests, string reason)
        {
            if (chests > 0)
            {
                SmartContainerRoutingPlugin.Log.LogInfo(
                    $"[Routing] Will try {chests} chest(s) again that refused or didn't answer before: {reason}.");
            }
        }

        public static void RegisterChest(ZNetView nview, ContainerRoutingBehaviour chest)
        {
            nview.Unregister(AddRpc);
            nview.Unregister(SettingsRpc);
            nview.Unregister(RecheckRpc);
            nview.Register<long, ZPackage>(AddRpc, (sender, requestId, package) => OnAddRequest(chest, sender, requestId, package));
            nview.Register<ZPackage>(SettingsRpc, (_, package) => OnSettingsRequest(chest, package));
            nview.Register(RecheckRpc, _ =>
            {
                if (chest.IsValid && chest.IsOwner)
                {
                    ContainerRoutingService.QueueReroute(chest);
                }
            });
        }

        public static bool CanRelayTo(ContainerRoutingBehaviour destination)
        {
            if (!destination.IsValid || destination.ZdoId is not { } zdoId)
            {
                return false;
            }
            var zdo = ZDOMan.instance?.GetZDO(zdoId);
            if (zdo == null || !zdo.HasOwner() || zdo.GetOwner() == ZDOMan.GetSessionID())
            {
                return false;
            }
            if (!IsConfirmedHolder(zdo.GetOwner()))
            {
                return false;
            }
            // Blocked until something changes: this exact chest, who holds it, the groups
            // or who's online.
            if (Reachability.HasMark(destination.RoutingId) &&
                Reachability.IsBlocked(destination.RoutingId, zdo.GetOwner(), ChestState(zdo)))
            {
                return false;
            }
            return !Ledger.IsCoolingDown(destination.RoutingId, Now)
                && !IsInFlight(destination.RoutingId);
        }

        private static bool IsConfirmedHolder(long holder)
        {
            if (ModPresence.IsConfirmed(holder))
            {
                return true;
            }
            RoutingDiagnostics.SkippedUnconfirmedHolder(holder);
            return false;
        }

        private static bool IsInFlight(string destinationId) =>
            Ledger.Pending.Any(request => request.DestinationId == destinationId);

        /// <summary>
        /// Changes when the chest does: its contents, groups, the evict and priority
        /// flags, or whether it's in use; not when something arrives at OTHER chests.
        /// </summary>
        private static uint ChestState(ZDO zdo)
        {
            uint hash = 2166136261u;
            void Mix(byte value) { unchecked { hash = (hash ^ value) * 16777619u; } }
            void MixString(string value) { foreach (char c in value) { Mix((byte)c); Mix((byte)(c >> 8)); } Mix(0); }
            foreach (var b in zdo.GetByteArray(ZDOVars.s_items) ?? Array.Empty<byte>()) { Mix(b); }
            MixString(zdo.GetString("SCR_Group", string.Empty));
            MixString(zdo.GetString("SCR_GroupId", string.Empty));
            Mix((byte)(zdo.GetBool("SCR_EvictNonGroup", false) ? 1 : 0));
            Mix((byte)(zdo.GetBool("SCR_Priority", false) ? 1 : 0));
            Mix((byte)zdo.GetInt(ZDOVars.s_inUse, 0));
            return hash;
        }

        /// <summary>
        /// True when the item has been handed over and is waiting for its answer.
        /// The caller removes it from the source chest then; the holder's answer decides
        /// how much came back, not the removal.
        /// </summary>
        public static bool Send(ContainerRoutingBehaviour source, ContainerRoutingBehaviour destination, ItemDrop.ItemData item)
        {
            if (source.ZdoId is not { } sourceId)
            {
                return false;
            }
            if (destination.ZdoId is not { } destinationId)
            {
                return false;
            }
            if (!CanRelayTo(destination))
            {
                return false;
            }
            var escrow = new Escrow(item, sourceId, source.transform.position, destinationId, isReturn: false)
            {
                // The whole zone holds: it's where this item belongs, and where it goes
                // if the destination can't take it either.
                SourceWardIds = source.CoveringWardIds()
            };
            SendAdd(Ledger.Start(destination.RoutingId, escrow, Now), escrow);
            return true;
        }

        public static void Tick()
        {
            if (Ledger.PendingCount == 0)
            {
                return;
            }
            var due = Ledger.Tick(Now);
            foreach (var request in due.Resend)
            {
                SendAdd(request.RequestId, request.Payload);
            }
            foreach (var request in due.GiveUp)
            {
                SmartContainerRoutingPlugin.Log.LogWarning(
                    $"No answer from the holder of chest {request.Payload.Destination}; returning {request.Payload.Item.m_stack} {ItemTypeResolver.GetItemType(request.Payload.Item)}. Not sending there again until it changes hands or a player joins or leaves.");
                // Whoever held it but never answered is the interesting case: otherwise
                // the next send goes straight back to them.
                if (request.Payload.SentTo != 0)
                {
                    Reachability.MarkUnanswered(request.DestinationId, request.Payload.SentTo);
                }
                ReturnToSource(request.Payload);
            }
        }

        /// <summary>Everything that can't be accounted for any more, handed back to its source chest.</summary>
        public static void ReturnAllPending()
        {
            foreach (var request in Ledger.Pending.ToArray())
            {
                if (Ledger.TryComplete(request.RequestId, out var pending))
                {
                    ReturnLocallyOrDrop(pending.Payload);
                }
            }
        }

        /// <summary>Asks the holder of this chest to apply the settings. Returns false if that can't be asked.</summary>
        public static bool RequestSettings(ContainerRoutingBehaviour chest, Core.Model.ContainerSettings settings, string groupId)
        {
            if (chest.ZdoId is not { } zdoId)
            {
                return false;
            }
            var zdo = ZDOMan.instance?.GetZDO(zdoId);
            if (zdo == null || !zdo.HasOwner() || ModPresence.IsReportedWithoutMod(zdo.GetOwner()))
            {
                return false;
            }
            var package = new ZPackage();
            package.Write(settings.Name ?? string.Empty);
            package.Write(settings.GroupName ?? string.Empty);
            package.Write(groupId);
            package.Write(settings.EvictNonGroupItems);
            package.Write(settings.Priority);
            ZRoutedRpc.instance?.InvokeRoutedRPC(zdo.GetOwner(), zdoId, SettingsRpc, package);
            return true;
        }

        public static void RequestRecheck(ContainerRoutingBehaviour chest)
        {
            if (chest.ZdoId is not { } zdoId)
            {
                return;
            }
            var zdo = ZDOMan.instance?.GetZDO(zdoId);
            if (zdo != null && zdo.HasOwner() && zdo.GetOwner() != ZDOMan.GetSessionID() && !ModPresence.IsReportedWithoutMod(zdo.GetOwner()))
            {
                ZRoutedRpc.instance?.InvokeRoutedRPC(zdo.GetOwner(), zdoId, RecheckRpc);
            }
        }

        private static void SendAdd(long requestId, Escrow escrow)
        {
            var zdo = ZDOMan.instance?.GetZDO(escrow.Destination);
            if (zdo == null || !zdo.HasOwner() || ZRoutedRpc.instance == null || !ModPresence.IsConfirmed(zdo.GetOwner()))
            {
                return;
            }
            escrow.SentTo = zdo.GetOwner();
            ZRoutedRpc.instance.InvokeRoutedRPC(zdo.GetOwner(), escrow.Destination, AddRpc, requestId, Pack(escrow.Item, escrow.IsReturn));
        }

        private static void OnAddRequest(ContainerRoutingBehaviour chest, long sender, long requestId, ZPackage package)
        {
            var accepted = 0;
            if (chest.IsValid)
            {
                chest.RefreshIfOwnershipJustClaimed();
            }
            if (chest.IsValid && chest.IsOwner)
            {
                var zdo = chest.ZdoId is { } id ? ZDOMan.instance?.GetZDO(id) : null;
                var receipts = zdo?.GetString("SCR_RelayReceipts", string.Empty);
                // A repeated request gets the answer it got the first time, so a resend
                // never adds the item twice.
                if (zdo != null && !RelayReceipts.TryFind(receipts, sender, requestId, out accepted))
                {
                    accepted = chest.IsRoutingReady && chest.IsEligibleRoutingDestination && !chest.IsHeld && !chest.IsLockedOrUnknown
                        && Unpack(package, out var isReturn) is {} item && Accepts(chest, item, isReturn)
                        ? ContainerRoutingService.AddRouted(chest, item)
                        : 0;
                    zdo.Set("SCR_RelayReceipts", RelayReceipts.Add(receipts, sender, requestId, accepted, RelayReceipts.DefaultCapacity));
                    if (accepted > 0)
                    {
                        SmartContainerRoutingPlugin.Log.LogInfo(
                            $"[Routing] Received {accepted} item(s) from player {sender} into chest {chest.RoutingId} (group {chest.GetSettings().GroupName ?? "none"}).");
                    }
                }
            }
            if (ZRoutedRpc.instance != null)
            {
                ZRoutedRpc.instance.InvokeRoutedRPC(sender, ResultRpc, requestId, accepted);
            }
        }

        private static bool Accepts(ContainerRoutingBehaviour chest, ItemDrop.ItemData item, bool isReturn)
        {
            if (!GroupRegistryAccess.TryLoad(out var registry))
            {
                return false;
            }
            var itemType = ItemTypeResolver.GetItemType(item);
            if (ContainerRouter.CanAccept(chest.GetSettings(), registry, itemType, isReturn))
            {
                return true;
            }
            SmartContainerRoutingPlugin.Log.LogInfo(
                $"[Routing] Refused {item.m_stack} {itemType} for chest {chest.RoutingId} (group {chest.GetSettings().GroupName ?? "none"}): it doesn't belong there.");
            return false;
        }

        private static void OnResult(long sender, long requestId, int added)
        {
            if (!Ledger.TryComplete(requestId, out var pending))
            {
                return; // An answer to a send already given up on or already answered.
            }
            var escrow = pending.Payload;
            // A move counts once, when the destination took it; any amount that came
            // back again means nothing was moved.
            if (!escrow.IsReturn && added > 0)
            {
                var source = FindLoaded(escrow.Source);
                if (source != null)
                {
                    var destination = FindLoaded(escrow.Destination);
                    RoutingNotifier.Moved(source, destination, destination != null ? destination.transform.position : source.transform.position,
                        ItemTypeResolver.GetItemType(escrow.Item), added, relayed: true);
                }
            }
            // Only when something actually went away: a refused send changes nothing
            // about the source chest, and rerouting it then would put things straight
            // back into the destination that refused them.
            if (!escrow.IsReturn && added > 0)
            {
                var source = FindLoaded(escrow.Source);
                if (source != null && source.IsOwner)
                {
                    ContainerRoutingService.QueueReroute(source);
                }
            }
            var remaining = escrow.Item.m_stack - Math.Max(0, added);
            if (remaining <= 0)
            {
                return;
            }
            var sent = escrow.Item.m_stack;
            var blocked = false;
            Ledger.MarkRejected(pending.DestinationId, Now);
            // Blocked only when the answer came from whoever holds the chest now.
            var destinationZdo = ZDOMan.instance?.GetZDO(escrow.Destination);
            if (destinationZdo != null && destinationZdo.GetOwner() == sender)
            {
                Reachability.MarkRefused(pending.DestinationId, sender, ChestState(destinationZdo));
                blocked = true;
            }
            escrow.Item.m_stack = remaining;
            RoutingDiagnostics.NotFullyTaken(
                escrow.Destination,
                sender,
                Math.Max(0, added),
                sent,
                escrow.Item,
                escrow.IsReturn,
                blocked);
            ReturnToSource(escrow);
        }

        /// <summary>
        /// Puts the item back where it came from: straight into the source chest if
        /// this machine holds it, through its holder if not, and into a chest here or
        /// on the ground if that fails. Never sent to another chest, since that is what
        /// just failed.
        /// </summary>
        private static void ReturnToSource(Escrow escrow)
        {
            if (!escrow.IsReturn)
            {
                RoutingDiagnostics.CameBack(escrow.Source, escrow.Item);
            }
            var source = FindLoaded(escrow.Source);
            if (source != null && source.IsOwner)
            {
                ReturnLocallyOrDrop(escrow);
                return;
            }
            if (!escrow.IsReturn && source != null)
            {
                var back = new Escrow(escrow.Item, escrow.Source, escrow.SourcePosition, escrow.Source, isReturn: true)
                {
                    // A return goes home through the whole zone, like any other.
                    SourceWardIds = escrow.SourceWardIds
                };
                if (CanRelayTo(source))
                {
                    RoutingDiagnostics.SendingBack(escrow.Source, back.Item);
                    SendAdd(Ledger.Start(source.RoutingId, back, Now), back);
                    return;
                }
            }
            ReturnLocallyOrDrop(escrow);
        }

        private static void ReturnLocallyOrDrop(Escrow escrow)
        {
            var sourceChest = FindLoaded(escrow.Source);
            if (sourceChest != null && sourceChest.IsOwner)
            {
                ContainerRoutingService.PutBackOrPlaceNearby(sourceChest, escrow.Item);
            }
            else
            {
                ContainerRoutingService.PlaceNearby(escrow.SourcePosition, null, escrow.Item, escrow.SourceWardIds);
            }
            if (escrow.Item.m_stack > 0)
            {
                Drop(escrow);
            }
        }

        private static ContainerRoutingBehaviour FindLoaded(ZDOID zdoId) =>
            ContainerRegistry.All.FirstOrDefault(chest => chest != null && chest.ZdoId is { } id && id == zdoId);

        private static void Drop(Escrow escrow)
        {
            RoutingDiagnostics.Dropped(escrow.Source.ToString(), escrow.Item);
            SmartContainerRoutingPlugin.Log.LogWarning(
                $"Could not put {escrow.Item.m_stack} {ItemTypeResolver.GetItemType(escrow.Item)} back into chest {escrow.Source}; dropping it there.");
            ItemDrop.DropItem(escrow.Item, escrow.Item.m_stack, escrow.SourcePosition + UnityEngine.Vector3.up, UnityEngine.Quaternion.identity);
        }

        private static void OnSettingsRequest(ContainerRoutingBehaviour chest, ZPackage package)
        {
            if (!chest.IsValid || !chest.IsOwner)
            {
                return;
            }
            var name = package.ReadString();
            var groupName = package.ReadString();
            var groupId = package.ReadString();
            var evict = package.ReadBool();
            // A sender on an older version doesn't write the priority flag; the chest
            // then keeps its current value.
            var priority = package.GetPos() < package.Size() ? package.ReadBool() : chest.GetSettings().Priority;
            chest.SaveSettings(new Core.Model.ContainerSettings(name, groupName.Length > 0 ? groupName : null)
                .WithEvictNonGroupItems(evict).WithPriority(priority), groupId);
        }

        // ZPackage has no generic packet support, so the item is carried in a
        // serialized inventory containing just that one stack. The return flag
        // rides in the same package rather than as a second RPC argument.
        private static ZPackage Pack(ItemDrop.ItemData item, bool isReturn)
        {
            var inventory = new Inventory("scr_relay", null, 1, 1);
            inventory.AddItem(item.Clone());
            var package = new ZPackage();
            inventory.Save(package);
            package.Write(isReturn);
            return package;
        }

        private static ItemDrop.ItemData Unpack(ZPackage package, out bool isReturn)
        {
            isReturn = false;
            try
            {
                var inventory = new Inventory("scr_relay", null, 1, 1);
                inventory.Load(package);
                isReturn = package.GetPos() < package.Size() && package.ReadBool();
                return inventory.GetAllItems().FirstOrDefault();
            }
            catch (Exception ex)
            {
                SmartContainerRoutingPlugin.Log.LogError($"Could not read a relayed item: {ex}");
                return null;
            }
        }

    }

    /// <summary>Returns everything a client still has waiting to the chests it came from.</summary>
    [HarmonyLib.HarmonyPatch(typeof(ZNet), "Shutdown")]
    internal static class RouteRelayShutdownPatch
    {
        private static void Prefix() => RouteRelay.ReturnAllPending();
    }
}
