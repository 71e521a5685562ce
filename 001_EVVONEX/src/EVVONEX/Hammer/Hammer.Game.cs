using System;
using Action = System.Action;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Ads;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.Guilds;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.Sim;
using EVVONEX.Purchase;
using EVVONEX.Session;
using EVVONEX.Unity;

namespace EVVONEX.Hammer
{
    /// <summary>The facade members that reach the game itself: the simulation, its UX and the shop.</summary>
    public partial class Hammer
    {
        public static RPGSim Sim { get; set; }
        public static RPGUX UX { get; set; }
        public static RPGData ProtoData { get { return RPGData.LoadedData; } }

        /// <summary>Starts play on a loaded simulation: its UX over the session, and the player's guild and friends from the server.</summary>
        public static void StartGame(RPGSim sim_)
        {
            Sim = sim_;
            sim_.PlayerFriendList = sim_.PlayerFriendList ?? new PlayerFriendList();
            sim_.IgnoreList = sim_.IgnoreList ?? new PlayerIgnoreList();
            UX = new RPGUX(sim_, Session);
            if (Session != null)
            {
                // The local player is the signed-in account (named as the server knows it until named in play); its extended
                // profile is cached for its own profile screen, and fetched anew as it changes. Chat goes over the session.
                sim_.Player.BFID = Session.BFID;
                FriendDataManager.Instance.GetFriendData(Session.BFID, data_ => sim_.Player.Name = sim_.Player.Name ?? data_.Name, null);
                FriendDataManager.Instance.GetExtendedProfileData(Session.BFID, null, null);
                sim_.Player.ScriptGetAs<EVVONEX.Core.Values.IBindable>("profile").OnChange += () => FriendDataManager.Instance.RefetchExtendedProfileData(sim_.Player.BFID, null);
                EVVONEX.Chat.ChatManager.Instance.Client = new EVVONEX.Chat.SessionChatClient(Session);
                EVVONEX.Chat.ChatManager.Instance.Primary.Reset(EVVONEX.Chat.ChannelDescriptor.MakeInvalid());
                GuildManager.Instance.SyncGuild(null, e => UnityEngine.Debug.LogWarning("Hammer: guild sync failed: " + (string)e));
                Session.RequestFriendList(sim_.PlayerFriendList.SetFriends, e => UnityEngine.Debug.LogWarning("Hammer: friend list not loaded: " + (string)e));
            }
        }

        /// <summary>Loads the data shipped in Resources, BF binary as the game ships it: the proto data in use and the built-in strings.</summary>
        private static void LoadProtoData()
        {
            RPGData.LoadedData = BFDeserializer.Deserialize<RPGData>(SerializableTypes.Instance, UnityEngine.Resources.Load<UnityEngine.TextAsset>("ProtoData").bytes);
            BuiltInStrings.Instance = BFDeserializer.Deserialize<BuiltInStrings>(SerializableTypes.Instance, UnityEngine.Resources.Load<UnityEngine.TextAsset>("BuiltInStrings").bytes);
        }

        /// <summary>The prefs' key of the signed-in player's saved game on this device.</summary>
        private static string SavedGameKey { get { return "savegame_" + Session.BFID; } }

        /// <summary>Set when the sim has processed a command since the game was last saved.</summary>
        private static bool _unsaved;

        /// <summary>The signed-in player's saved game on this device, or a new game on the loaded data, whose global functions the sim's
        /// scripts call; its player's UX shows the data's title, whose tap opens the town. The game is saved as its commands are processed.</summary>
        private static void StartPlay()
        {
            var data = RPGData.LoadedData;
            var sim = BFPlayerPrefs.Get<RPGSim>(SavedGameKey) ?? RPGSim.Create(data, Session != null ? Session.Now() : DateTime.UtcNow);
            var functions = new ValueCollection();
            functions.Initialize(data.GlobalFunctions, sim.Context, sim);
            sim.Context.Import(functions);
            new EventAction(sim, (scopes_, event_) => _unsaved = true).Subscribe("command_processed");
            StartGame(sim);
        }

        partial void UpdateGame()
        {
            if (UX != null)
            {
                UX.Update();
                if (_unsaved && Session != null && Sim.Player.BFID == Session.BFID)
                {
                    _unsaved = false;
                    BFPlayerPrefs.Set(SavedGameKey, Sim);
                }
            }
        }

        /// <summary>
        /// Buys a shop item: real money through the store (a server purchase ticket, the store
        /// payment, the server's grant, then the store purchase is consumed), an advert by watching
        /// it to the end, anything else by the item's own purchase command. Its end, however it ends,
        /// publishes "end_shop_purchase" (item, status) to the UX.
        /// </summary>
        public static void ExecuteShopItemPurchase(ProtoShopItem item_, Action<ProtoShopItem.PurchaseStatus> callback_)
        {
            if (PurchaseInProgress)
            {
                callback_.SafeInvoke(ProtoShopItem.PurchaseStatus.Failed);
                return;
            }
            var caller = callback_;
            callback_ = status_ =>
            {
                caller.SafeInvoke(status_);
                UX?.Manager.Publish(new Core.Events.NamedEvent("end_shop_purchase", new Dictionary<string, object> { { "item", item_ }, { "status", status_ } }));
            };
            if (!string.IsNullOrEmpty(item_.AdIdentifier))
            {
                // The data maps the item's ad to the running provider's own ad unit.
                string adId = item_.AdIdentifier, mapped;
                ProtoAdMapping mapping;
                if (ProtoData.AdMappings != null && ProtoData.AdMappings.TryGetValue(adId, out mapping) && mapping.TryGetMappedAdId(BFAds.ProviderKey, out mapped))
                    adId = mapped;
                BFAds.LoadAd(adId, loaded =>
                {
                    if (!loaded.TryShowAd(status =>
                        {
                            if (status == AdViewStatus.WatchedComplete)
                                item_.OnPurchase(callback_);
                            else
                                callback_.SafeInvoke(ProtoShopItem.PurchaseStatus.Canceled);
                        }))
                    {
                        callback_.SafeInvoke(ProtoShopItem.PurchaseStatus.Failed);
                    }
                });
            }
            else if (item_.IsInAppPurchase)
            {
                PurchaseInAppItem(item_, callback_);
            }
            else
            {
                item_.OnPurchase(callback_);
            }
        }

        private static void PurchaseInAppItem(ProtoShopItem item_, Action<ProtoShopItem.PurchaseStatus> callback_)
        {
            string productId = item_.InAppPurchaseProductID;
            if (Session == null || !BFPurchase.CanStartPaymentTransaction(productId))
            {
                callback_.SafeInvoke(ProtoShopItem.PurchaseStatus.Failed);
                return;
            }
            PurchaseInProgress = true;
            BFPaymentTransactionEventHandler succeeded = null, failed = null;
            Action<ProtoShopItem.PurchaseStatus> finish = status =>
            {
                BFPurchase.PaymentTransactionSucceeded -= succeeded;
                BFPurchase.PaymentTransactionFailed -= failed;
                PurchaseInProgress = false;
                callback_.SafeInvoke(status);
            };
            succeeded = (sender_, e_) =>
            {
                var tx = e_.transaction;
                if (tx.productId != productId) return;
                Session.UserRequest(RPGSession.UserRequestType.Send, "/game/purchase/verify", res =>
                {
                    if (res.IsError)
                    {
                        finish(ProtoShopItem.PurchaseStatus.Failed);
                        return;
                    }
                    BFPurchase.CompletePaymentTransaction(tx);
                    finish(ProtoShopItem.PurchaseStatus.Succeeded);
                }, "item_id", item_.ProtoID.ToString(), "pid", tx.transactionId, "receipt", tx.receipt);
            };
            failed = (sender_, e_) =>
            {
                if (e_.transaction.productId != productId) return;
                finish(e_.transaction.canceled ? ProtoShopItem.PurchaseStatus.Canceled : ProtoShopItem.PurchaseStatus.Failed);
            };
            Session.UserRequest(RPGSession.UserRequestType.Send, "/game/purchase/ticket", res =>
            {
                string pid = res.IsError ? null : res.JSONObject.GetOrDefaultAs<string>("pid");
                if (string.IsNullOrEmpty(pid))
                {
                    finish(ProtoShopItem.PurchaseStatus.Failed);
                    return;
                }
                BFPurchase.PaymentTransactionSucceeded += succeeded;
                BFPurchase.PaymentTransactionFailed += failed;
                BFPurchase.StartPaymentTransaction(productId, MiniJSON.Json.Serialize(new Dictionary<string, object> { { "pid", pid } }));
            }, "item_id", item_.ProtoID.ToString());
        }

        /// <summary>Offers the shop items that cover an unpaid cost; the callback gets the purchase's outcome.</summary>
        public static void AttemptCostPurchase(Cost cost_, IScriptInspectable context_, Action<ProtoShopItem.PurchaseStatus> callback_, bool isInstantPurchase_)
        {
            var items = cost_.GetShopItems(context_, isInstantPurchase_);
            var data = cost_.EvaluateCost(context_).FirstOrDefault();
            var resource = data.GetResourceProto();
            if (items == null || items.Count == 0 || resource == null)
            {
                callback_.SafeInvoke(ProtoShopItem.PurchaseStatus.Failed);
                return;
            }
            UIManager.Instance.PushDialog<MiniShopDialog>(new MiniShopDialog.SetupState
            {
                Message = RPGData.LocStringFormat("shop_insufficient_resource", resource.FriendlyName),
                ShopItems = items,
                Context = context_,
                CostResource = data.Resource as EVVONEX.Core.Values.BaseValue,
                PurchaseCallback = callback_,
            });
        }

        /// <summary>Asks for a player name; an entered name is set by the "change_name" command.</summary>
        public static void ChangePlayerName(string message_, Action<string> onAccept_, Action onCancel_ = null)
        {
            GenericInputDialogWide.Push(message_, Sim.Player.HasName ? Sim.Player.Name : string.Empty, "ok", 20, true,
                name_ => UX.QueueUserCommand(new NamedCommand("change_name", "name", name_), () => onAccept_.SafeInvoke(name_)),
                onCancel: onCancel_);
        }

        /// <summary>Downloads every bundle of the manifest not yet cached, behind the connecting popup.</summary>
        public static void BlockAndDownloadContent()
        {
            var manifest = AssetManager.Manifest;
            if (manifest == null) return;
            var requests = manifest.bundles
                .Where(b => b.packed ? !AssetManager.IsUnpacked(b) : !AssetManager.IsCached(AssetManager.GetCacheKey(b, true), true))
                .Select(b => (IAssetRequest)AssetManager.LoadAssetBundle(b.name))
                .ToArray();
            if (requests.Length == 0) return;
            UIManager.Instance.ShowConnectingPopUp(string.Empty, RPGData.LocString("downloading_content"));
            AssetManager.WaitForAssets(requests, false, r => UIManager.Instance.HideConnectingPopUp());
        }
    }
}
