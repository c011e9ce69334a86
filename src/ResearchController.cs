/*
 * Keeps the fixed catalogue of research items that unlock game features, tracks which items are
 * researched or locked, and applies the effects of completing one. The constructor builds the item
 * list. Awake splits it into two indexes keyed by the Research enum: one for on/off researches and
 * one for graded researches, whose tiers each carry a numeric value. Queries such as
 * HasResearched, ResearchedValue and CanResearch read those indexes. Titles and descriptions are
 * filled through coroutines whenever the string table changes, with an asynchronous fallback to
 * another locale. Save support copies each item's id, researched flag and locked flag and
 * reapplies them by id. Level setup and Reset change locks by reason, so Demo locks stay and
 * level-configuration locks are undone.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.Serialization;
using Game.Controller;
using Game.Hud;
using Game.Hud.Notification;
using Game.Railroad;
using Game.Score;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using Utils;

namespace Game
{
    /// <summary>
    /// Awake's indexes reflect ResearchItems as it stands when Awake runs. Items added to the
    /// public list later are not seen by HasResearched, ResearchedValue or the other enum-keyed
    /// lookups.
    /// </summary>
    public class ResearchController : AbstractController, IResearchController
    {
        /// <summary>
        /// Every member has an explicit integer value, but the shown code uses members only as
        /// dictionary keys, lookup keys and switch cases. Members with no constructor item, such as
        /// ContractedTraffic or Shunting, make HasResearched return false and GetResearchItem
        /// return null.
        /// </summary>
        public enum Research
        {
            // Contracts
            ContractedTraffic = 41144,
            PlatformMgmt = 25497,
            BasicContractMgmt = 77197,
            ContractOptimization = 11862,
            OfferedContracts = 27447,
            AutoContractManagerStructural = 89704,
            AutoContractManagerRegional = 19354,
            AutoContractManagerFinancial = 97377,
            BoostedContracts = 22460,
            CommuterContractsMgmt = 15784,
            OneTimeContractsFr = 55037,
            OneTimeContractsIc = 13202,
            UrbanContracts = 49304,
            PrimaryToSecondaryConvert = 56483,
            SecondaryToPrimaryConvert = 30982,
            FreightAdvancedContracts = 64742,

            // Controls
            TrackSpeed = 76704,
            SwitchSpeed = 69447,
            Tunnels = 72804,
            StationCount = 21888,
            Shunting = 83104,
            AutomaticRouting = 27885,
            AutomaticChaining = 16671,
            Autoblock = 53777,
            ArrivalSensor = 13525,
            RoutingSensor = 48839,
            DepartureSensor = 34047,
            AdvancedArrivalSensor = 89234,
            AdvancedRoutingSensor = 58432,
            AutoRoutingQueue = 83892,
            AutomationAutoAccept = 91106,
            AutomationAutoReverse = 57864,
            ReverseOnceStopped = 71134,
            StopAndReverse = 43935,

            // Interface
            OverviewEnter = 93119,
            OverviewSorting = 20808,
            OverviewNextStation = 43312,
            OverviewAlerts = 33610,
            TrainAlerts = 45389,
            OverviewTrainFocus = 83722,
            CoachYard = 49834,
            CoachYardAutomation = 21092,
            TrainNumberWithDestination = 70879,
            TrainNumberColoring = 43621,
            StationColoring = 42069,
            ManualSignalSecurity = 15975,
            ManualSignalRoutePreview = 54385
        }

        [Serializable]
        public class ResearchItem
        {
            public readonly string Id;
            /// <summary>
            /// Only GetResearchItemsByCategory uses this, for ordering within a category; it is set
            /// independently of Parent.
            /// </summary>
            public readonly int Depth;
            /// <summary>
            /// Id of the prerequisite item, or null for a root. GetResearchByParent resolves it
            /// with a linear search over ResearchItems.
            /// </summary>
            public readonly string Parent;

            public readonly ResearchCategory Category;
            public string Title;
            public string Description;
            public string DescriptionLong;

            /// <summary>
            /// CanResearch compares these costs against the wallet balances; nothing in this class
            /// subtracts them.
            /// </summary>
            public readonly int PrimaryPointsNeeded;
            public readonly int SecondaryPointsNeeded;

            /// <summary>
            /// Code can set this directly, bypassing the Locked check in Finish. The convert
            /// researches and save loading clear it this way.
            /// </summary>
            public bool Researched { get; set; }

            public readonly Research Research;
            /// <summary>
            /// Tier value of a graded research, for example 7, 12 or 999 for the station count
            /// tiers; null for an on/off research. Awake splits the items on this field.
            /// </summary>
            public readonly int? Value;
            /// <summary>
            /// Public and mutable so level configuration and save loading can change it.
            /// LockedReason records the cause of the lock, which decides whether Restart undoes it.
            /// </summary>
            public bool Locked;
            public ResearchLockedReason LockedReason;
            public bool ShowUnlockInfo;
            public bool RelevantOutsideEndless;
            public bool NotResearchableOnStart;
            /// <summary>
            /// The constructor fills this with "kind,argument" strings, such as a video path or a
            /// tutorial name; this class only stores them.
            /// </summary>
            public string[] AdditionalContent;


            public ResearchItem(
                string id,
                string parent,
                int depth,
                ResearchCategory category,
                Research research,
                int primaryPointsNeeded,
                int secondaryPointsNeeded,
                int? value = null,
                bool locked = false,
                ResearchLockedReason lockedReason = ResearchLockedReason.None,
                bool showUnlockInfo = true,
                bool relevantOutsideEndless = false,
                bool notResearchableOnStart = false,
                string[] additionalContent = null
            )
            {
                Id = id;
                Parent = parent;
                Depth = depth;
                Category = category;
                this.Research = research;
                PrimaryPointsNeeded = primaryPointsNeeded;
                SecondaryPointsNeeded = secondaryPointsNeeded;
                Value = value;
                Locked = locked;
                LockedReason = lockedReason;
                ShowUnlockInfo = showUnlockInfo;
                RelevantOutsideEndless = relevantOutsideEndless;
                NotResearchableOnStart = notResearchableOnStart;
                AdditionalContent = additionalContent;
            }

            /// <summary>
            /// A locked item never counts as finished, even when Researched stayed true because the
            /// item was locked afterwards, as OverrideInitialResearchState can leave it.
            /// </summary>
            public bool IsFinished()
            {
                return !Locked && Researched;
            }

            /// <summary>
            /// Does nothing for locked items, so neither CompleteResearch nor save loading can mark
            /// a locked research as done.
            /// </summary>
            public void Finish()
            {
                if (Locked) return;
                Researched = true;
            }

            /// <summary>
            /// Items are equal by Id alone, so two instances with the same Id match in the ISet
            /// passed to ResearchAll. GetHashCode hashes the same Id and returns 0 for a null Id.
            /// </summary>
            private bool Equals(ResearchItem other)
            {
                return string.Equals(Id, other.Id);
            }

            public override bool Equals(object obj)
            {
                if (obj is null) return false;
                if (ReferenceEquals(this, obj)) return true;
                // The GetType comparison stops a subclass instance from comparing equal to a base
                // ResearchItem with the same Id.
                return obj.GetType() == GetType() && Equals((ResearchItem)obj);
            }

            public override int GetHashCode()
            {
                return Id?.GetHashCode() ?? 0;
            }

            /// <summary>
            /// Returns the item to its unresearched starting state. Locks set by level
            /// configuration are lifted; Demo locks stay across restarts.
            /// </summary>
            public void Restart()
            {
                Researched = false;
                if (LockedReason == ResearchLockedReason.LevelConfiguration)
                {
                    Locked = false;
                    LockedReason = ResearchLockedReason.None;
                }
            }
        }

        /// <summary>
        /// Demo locks survive Restart, save loading and OverrideInitialResearchState. Restart
        /// removes LevelConfiguration locks.
        /// </summary>
        public enum ResearchLockedReason
        {
            None,
            Demo,
            LevelConfiguration
        }

        public enum ResearchCategory
        {
            Contracts,
            Automation,
            Controls,
            Interface
        }

        /// <summary>
        /// Save snapshot of each item's id, researched flag and locked flag, taken from
        /// ResearchItems in list order and reapplied item by item on Load.
        /// </summary>
        [Serializable]
        public class SavedResearchController
        {
            private readonly System.Collections.Generic.List<SavedResearchItem> researchItems;

            /// <summary>
            /// A serializer can create the object through this constructor and fill the private
            /// list afterwards; if nothing fills it, researchItems stays null.
            /// </summary>
            public SavedResearchController() // do not remove this
            {
            }

            public SavedResearchController(IResearchController researchController)
            {
                researchItems = researchController.ResearchItems.Select(item => new SavedResearchItem(item)).ToList();
            }

            /// <summary>
            /// SavedResearchItem.Load skips records whose id matches no current item, so a save
            /// taken with a different item set still loads the ids that match.
            /// </summary>
            public void Load(IResearchController researchController)
            {
                researchItems.ForEach(item => item.Load(researchController));
            }
        }

        [Serializable]
        public class SavedResearchItem
        {
            private string id;
            private bool researched;
            private bool locked;

            [NonSerialized] [IgnoreDataMember] private ResearchItem original;

            private SavedResearchItem()
            {
            }

            public SavedResearchItem(ResearchItem researchItem)
            {
                id = researchItem.Id;
                researched = researchItem.Researched;
                locked = researchItem.Locked;
                original = researchItem;
            }

            public void Load(IResearchController researchController)
            {
                // SingleOrDefault throws if two items share the id. When no item matches it
                // returns null, and the record is ignored.
                ResearchItem researchItem =
                    researchController.ResearchItems.SingleOrDefault(item => item.Id == id);
                if (researchItem is null) return;

                // The saved lock only relabels an item that is already locked and not Demo-locked.
                // Locked is already true in that case, and the LevelConfiguration reason lets a
                // later Restart unlock the item. A saved lock never locks an unlocked item, and an
                // unlocked saved state never unlocks a locked one.
                if (locked && researchItem.LockedReason != ResearchLockedReason.Demo && researchItem.Locked)
                {
                    researchItem.Locked = locked;
                    researchItem.LockedReason = ResearchLockedReason.LevelConfiguration;
                }

                // Finish keeps a locked item unresearched even when the save says it was
                // researched. Otherwise the flag is copied exactly, which clears any progress made
                // before loading.
                if (researched)
                {
                    researchItem.Finish();
                }
                else
                {
                    researchItem.Researched = false;
                }
            }

            public void DumpOriginal()
            {
                original = null;
            }
        }

        public Func<ResearchItem, bool> UnlockingConstraint { get; set; }

        public LocalizedStringTable StringTable;
        public Locale FallbackLocale;
        public CryptoCurrencyWallet CryptoCurrencyWallet;
        /// <summary>
        /// Constructor order matters: the tiers of a graded research are listed lowest first.
        /// GetNotResearchedItem takes the first unresearched tier, and ResearchedValue takes the
        /// last researched one.
        /// </summary>
        private readonly System.Collections.Generic.List<ResearchItem> researchItems;
        public System.Collections.Generic.List<ResearchItem> ResearchItems => researchItems;
        /// <summary>
        /// Baseline value of each graded research before any tier is researched, for example 4
        /// stations or 3 offered contracts. ResearchedValue reads it with the indexer, so a
        /// Research missing here throws KeyNotFoundException.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<Research, int> InitialValue;

        // Researches with a value
        private ILookup<Research, ResearchItem> gradualResearchLookup;

        // Researches without a value
        private System.Collections.Generic.Dictionary<Research, ResearchItem> binaryResearchDict;

        /// <summary>
        /// The positional arguments after the enum member are: primary cost, secondary cost, value,
        /// locked, lock reason, showUnlockInfo, relevantOutsideEndless, notResearchableOnStart and
        /// additional content.
        /// </summary>
        public ResearchController()
        {
            System.Collections.Generic.List<ResearchItem> researches = new System.Collections.Generic.List<ResearchItem>();
            researches.Add(new ResearchItem("autoblock", null, 0, ResearchCategory.Controls, Research.Autoblock, 5, 0, null, false,
                ResearchLockedReason.None, true, false, false, new[] { "Video,Sprites/upgrades/auto-block.webm" }));

            // The station count tiers chain through Parent and raise the value 4 → 7 → 12 → 999.
            // With the first two researched, ResearchedValue returns 12, and the next candidate is
            // station_count3 at 50 primary and 30 secondary points.
            researches.Add(new ResearchItem("station_count1", null, 0, ResearchCategory.Controls, Research.StationCount, 5, 0, 7));
            researches.Add(new ResearchItem("station_count2", "station_count1", 1, ResearchCategory.Controls, Research.StationCount, 15, 0, 12));
            researches.Add(new ResearchItem("station_count3", "station_count2", 2, ResearchCategory.Controls, Research.StationCount, 50, 30, 999));

            // The track speed tiers take their values from Connection.Speeds[1] to [3], with
            // Speeds[0] as the initial value. LoadStrings formats these values with
            // StringUtils.Kmph.
            researches.Add(new ResearchItem("track_speed1", null, 0, ResearchCategory.Controls, Research.TrackSpeed, 10, 1,
                Connection.Speeds[1]));
            researches.Add(new ResearchItem("track_speed2", "track_speed1", 1, ResearchCategory.Controls, Research.TrackSpeed, 40, 10, Connection.Speeds[2]));
            researches.Add(new ResearchItem("track_speed3", "track_speed2", 2, ResearchCategory.Controls, Research.TrackSpeed, 100, 20, Connection.Speeds[3]));
            // switch_speed hangs off track_speed2. It is the only item that ResearchAll holds back
            // by version.
            researches.Add(new ResearchItem("switch_speed", "track_speed2", 2, ResearchCategory.Controls, Research.SwitchSpeed, 50, 10,
                null, false, ResearchLockedReason.None, true, true));

            researches.Add(new ResearchItem("reverse_stopped", "station_count1", 1, ResearchCategory.Controls, Research.ReverseOnceStopped, 5, 0, 
                null, false, ResearchLockedReason.None, true, true));
            researches.Add(new ResearchItem("stop_and_reverse", "reverse_stopped", 2, ResearchCategory.Controls, Research.StopAndReverse, 30, 30,
                null, false, ResearchLockedReason.None, true, true));
            researches.Add(new ResearchItem("tunnels", "track_speed1", 1, ResearchCategory.Controls, Research.Tunnels, 60, 20));

            researches.Add(new ResearchItem("manual_signal_security", null, 0, ResearchCategory.Controls, Research.ManualSignalSecurity, 3, 0,
                null, false, ResearchLockedReason.None, true, true));

            researches.Add(new ResearchItem("onetime_contracts", null, 0, ResearchCategory.Contracts, Research.OneTimeContractsFr, 5, 0));
            researches.Add(new ResearchItem("onetime_contracts_ic", null, 0, ResearchCategory.Contracts, Research.OneTimeContractsIc, 10, 0));

            // Both convert items hide unlock info and set notResearchableOnStart.
            // secondary2primary costs 1 secondary point, and in scored levels CompleteResearch
            // grants 5 primary. primary2secondary costs 15 primary and grants 1 secondary. Both
            // then reset to unresearched.
            researches.Add(new ResearchItem("secondary2primary", "onetime_contracts_ic", 1, ResearchCategory.Contracts, Research.SecondaryToPrimaryConvert, 0, 1,
                null, false, ResearchLockedReason.None, false, false, true));
            researches.Add(new ResearchItem("primary2secondary", "onetime_contracts_ic", 1, ResearchCategory.Contracts, Research.PrimaryToSecondaryConvert, 15, 0,
                null, false, ResearchLockedReason.None, false, false, true));

            researches.Add(new ResearchItem("platform_management", null, 0, ResearchCategory.Contracts, Research.PlatformMgmt, 10, 0,
                null, false, ResearchLockedReason.None, true, true, false, new[] { "Video,Sprites/upgrades/platform-management.webm" }));
            researches.Add(new ResearchItem("contract_management", "platform_management", 1, ResearchCategory.Contracts, Research.BasicContractMgmt, 15, 5,
                null, false, ResearchLockedReason.None, true, false, false, new[] { "Video,Sprites/upgrades/timetable-management.webm" }));
            researches.Add(new ResearchItem("commuter_contracts", "contract_management", 2, ResearchCategory.Contracts, Research.CommuterContractsMgmt, 50, 10));

            researches.Add(new ResearchItem("coach_yard", null, 0, ResearchCategory.Contracts, Research.CoachYard, 5, 0,
                null, false, ResearchLockedReason.None, true, false, false, new[] { "Video,Sprites/upgrades/coach-yard.webm" }));
            researches.Add(new ResearchItem("coach_yard_automation", "coach_yard", 1, ResearchCategory.Contracts, Research.CoachYardAutomation, 15, 5,
                null, false, ResearchLockedReason.None, true, true));
            researches.Add(new ResearchItem("urban_contracts", "coach_yard", 1, ResearchCategory.Contracts, Research.UrbanContracts, 10, 3));

            researches.Add(new ResearchItem("more_offered_contracts1", null, 0, ResearchCategory.Contracts, Research.OfferedContracts, 2, 0, 5));
            researches.Add(new ResearchItem("more_offered_contracts2", "more_offered_contracts1", 1, ResearchCategory.Contracts, Research.OfferedContracts, 5, 0, 7));
            researches.Add(new ResearchItem("more_offered_contracts3", "more_offered_contracts2", 2, ResearchCategory.Contracts, Research.OfferedContracts, 10, 2, 10));
            researches.Add(new ResearchItem("auto_contract_manager_structural", "more_offered_contracts1", 0, ResearchCategory.Contracts, Research.AutoContractManagerStructural, 10, 10,
                null, false, ResearchLockedReason.None, true, false, false, new[] { "Video,Sprites/upgrades/auto-contract-manager-structural.webm" }));
            researches.Add(new ResearchItem("auto_contract_manager_financial", "more_offered_contracts1", 0, ResearchCategory.Contracts, Research.AutoContractManagerFinancial, 10, 10,
                null, false, ResearchLockedReason.None, true, false, false, new[] { "Video,Sprites/upgrades/auto-contract-manager-financial.webm" }));
            researches.Add(new ResearchItem("auto_contract_manager_regional", "more_offered_contracts1", 0, ResearchCategory.Contracts, Research.AutoContractManagerRegional, 10, 10,
                null, false, ResearchLockedReason.None, true, false, false, new[] { "Video,Sprites/upgrades/auto-contract-manager-regional.webm" }));
            researches.Add(new ResearchItem("contract_boosting", "more_offered_contracts2", 1, ResearchCategory.Contracts, Research.BoostedContracts, 10, 10));

            researches.Add(new ResearchItem("automatic_routing", null, 0, ResearchCategory.Automation, Research.AutomaticRouting, 5, 0,
                null, false, ResearchLockedReason.None, true, false, false, new[] { "PlayTutorialButton,automaticRoutingTutorial", "Video,Sprites/upgrades/auto-routing.webm" }));
            researches.Add(new ResearchItem("automatic_chaining", "automatic_routing", 1, ResearchCategory.Automation, Research.AutomaticChaining, 5, 0,
                null, false, ResearchLockedReason.None, true, true, false, new[] { "Video,Sprites/upgrades/command-chain.webm" }));
            researches.Add(new ResearchItem("auto_accept", null,  1, ResearchCategory.Automation, Research.AutomationAutoAccept, 5, 0,
                null, false, ResearchLockedReason.None, true, true, false, new[] { "Video,Sprites/upgrades/auto-accept.webm" }));
            researches.Add(new ResearchItem("auto_reverse", "auto_accept",  2, ResearchCategory.Automation, Research.AutomationAutoReverse, 5, 1,
                null, false, ResearchLockedReason.None, true, true, false, new[] { "Video,Sprites/upgrades/auto-reverse.webm" }));
            researches.Add(new ResearchItem("routing_queue",  "automatic_routing", 1, ResearchCategory.Automation, Research.AutoRoutingQueue, 20, 5,
                null, false, ResearchLockedReason.None, true, true, false, new[] { "Video,Sprites/upgrades/routing-queue.webm" }));
            researches.Add(new ResearchItem("platform_sensor",  "routing_queue", 2, ResearchCategory.Automation, Research.ArrivalSensor, 15, 5,
                null, false, ResearchLockedReason.None, true, false, false, new[] { "PlayTutorialButton,platformSelectorTutorial", "Video,Sprites/upgrades/platform-sensor.webm" }));
            researches.Add(new ResearchItem("departure_sensor",  "routing_queue", 2, ResearchCategory.Automation, Research.DepartureSensor, 20, 5,
                null, false, ResearchLockedReason.None, true, false, false, new[] { "PlayTutorialButton,stationSensorTutorial", "Video,Sprites/upgrades/departure-sensor.webm" }));
            researches.Add(new ResearchItem("routing_sensor",  "departure_sensor", 3, ResearchCategory.Automation, Research.RoutingSensor, 25, 10,
                null, false, ResearchLockedReason.None, true, false, false, new[] { "PlayTutorialButton,stationSelectorTutorial", "Video,Sprites/upgrades/routing-sensor.webm" }));
            researches.Add(new ResearchItem("advanced_arrival_sensor",  "platform_sensor", 3, ResearchCategory.Automation, Research.AdvancedArrivalSensor, 100, 30,
                null, false, ResearchLockedReason.None, true, false, false, new[] { "Video,Sprites/upgrades/advanced-arrival-sensor.webm" }));
            researches.Add(new ResearchItem("advanced_routing_sensor",  "routing_sensor", 4, ResearchCategory.Automation, Research.AdvancedRoutingSensor, 100, 30,
                null, false, ResearchLockedReason.None, true, false, false, new[] { "Video,Sprites/upgrades/advanced-routing-sensor.webm" }));

            researches.Add(new ResearchItem("overview_enter", null, 0, ResearchCategory.Interface, Research.OverviewEnter, 5, 0,
                null, false, ResearchLockedReason.None, true, true, false, new[] { "Video,Sprites/upgrades/overview-enter.webm" }));
            researches.Add(new ResearchItem("overview_sorting", null, 0, ResearchCategory.Interface, Research.OverviewSorting, 5, 0,
                null, false, ResearchLockedReason.None, true, true, false, new[] { "Video,Sprites/upgrades/overview-sort.webm" }));
            researches.Add(new ResearchItem("overview_next_station", null, 0, ResearchCategory.Interface, Research.OverviewNextStation, 3, 0,
                null, false, ResearchLockedReason.None, true, true, false, new[] { "Video,Sprites/upgrades/overview-next-stations.webm" }));
            researches.Add(new ResearchItem("overview_alerts", null, 0, ResearchCategory.Interface, Research.OverviewAlerts, 3, 0,
                null, false, ResearchLockedReason.None, true, true));
            researches.Add(new ResearchItem("overview_train_focus", null, 0, ResearchCategory.Interface, Research.OverviewTrainFocus, 3, 0,
                null, false, ResearchLockedReason.None, true, true, false, new[] { "Video,Sprites/upgrades/overview-focus.webm" }));
            researches.Add(new ResearchItem("train_alerts", null, 0, ResearchCategory.Interface, Research.TrainAlerts, 5, 0,
                null, false, ResearchLockedReason.None, true, true, false, new[] { "Video,Sprites/upgrades/train-alerts.webm" }));
            researches.Add(new ResearchItem("train_number", null, 0, ResearchCategory.Interface, Research.TrainNumberWithDestination, 5, 0,
                null, false, ResearchLockedReason.None, true, true, false, new[] { "Video,Sprites/upgrades/train-labels.webm" }));
            researches.Add(new ResearchItem("train_number_coloring", "train_number", 1, ResearchCategory.Interface, Research.TrainNumberColoring, 5, 0,
                null, false, ResearchLockedReason.None, true, true, false, new[] { "Video,Sprites/upgrades/train-labels-color.webm" }));
            researches.Add(new ResearchItem("color_coded_stations", null, 0, ResearchCategory.Interface, Research.StationColoring, 1, 1,
                null, false, ResearchLockedReason.None, true, true, false, new[] { "Video,Sprites/upgrades/color-coded-stations.webm" }));
            researches.Add(new ResearchItem("manual_signal_route_preview", null, 0, ResearchCategory.Interface, Research.ManualSignalRoutePreview, 2, 0,
                null, false, ResearchLockedReason.None, true, true, false, new[] { "Video,Sprites/upgrades/manual-route-preview.webm" }));
            this.researchItems = researches;

            InitialValue = new System.Collections.Generic.Dictionary<Research, int>
            {
                { Research.StationCount, 4 },
                { Research.TrackSpeed, Connection.Speeds[0] },
                { Research.OfferedContracts, 3 }
            };
        }

        /// <summary>
        /// Builds the two enum indexes once from ResearchItems. Before this runs,
        /// GetNotResearchedItem and both GetResearchItem overloads would hit null fields.
        /// HasResearched and ResearchedValue instead fall back to false and InitialValue.
        /// </summary>
        private void Awake()
        {
            base.Awake();

            // ToLookup keeps source order within each key, so a graded research's tiers stay
            // lowest first. A missing key yields an empty sequence rather than an exception.
            gradualResearchLookup = ResearchItems.Where(item => item.Value.HasValue).ToLookup(item => item.Research);
            // ToDictionary requires each valueless Research to appear on only one item; a
            // duplicate throws ArgumentException.
            binaryResearchDict = ResearchItems.Where(item => !item.Value.HasValue).ToDictionary(item => item.Research);
        }

        /// <summary>
        /// LoadStrings runs each time the localized table changes. The matching unsubscribe in
        /// OnDisable keeps repeated enable cycles from stacking handlers.
        /// </summary>
        private void OnEnable()
        {
            StringTable.TableChanged += LoadStrings;
        }

        private void OnDisable()
        {
            StringTable.TableChanged -= LoadStrings;
        }

        /// <summary>
        /// Derives one format argument per item and starts three coroutines that set Title,
        /// Description and DescriptionLong from entries named research_item_{Id}_title,
        /// _description and _description_long. Items without a Value get a null argument.
        /// </summary>
        private void LoadStrings(StringTable stringTable)
        {
            foreach (ResearchItem item in ResearchItems)
            {
                int? value = item.Value;
                object arg = null;
                if (value != null)
                {
                    // Track speed tiers show their value as a formatted speed. Other graded items
                    // pass the raw int, for example 12 for station_count2.
                    if (item.Id.StartsWith("track_speed"))
                    {
                        arg = StringUtils.Kmph(value.Value);
                    }
                    else
                    {
                        arg = value.Value;
                    }
                }

                if (item.Id.StartsWith("contracts_advfreight"))
                {
                    // needed for costs smart string
                    arg = 5;
                }

                // Each coroutine writes its field through the callback only when a string is
                // found, so a field can keep its earlier text when the lookup yields nothing.
                StartCoroutine(SetLocalization(stringTable, $"research_item_{item.Id}_title", s => item.Title = s, arg));
                StartCoroutine(SetLocalization(stringTable, $"research_item_{item.Id}_description", s => item.Description = s, arg));
                StartCoroutine(SetLocalization(stringTable, $"research_item_{item.Id}_description_long",
                    s => item.DescriptionLong = s, arg));
            }
        }

        /// <summary>
        /// Finishes in the same frame when the current table has a non-blank entry. Otherwise it
        /// requests the same entry for FallbackLocale from the string database and polls once per
        /// frame until the request is done.
        /// </summary>
        private IEnumerator SetLocalization(StringTable stringTable, string entry, Action<string> callback,
            params object[] args)
        {
            string str = GetLocalizedString(stringTable, entry, args);
            if (!str.IsNullEmptyOrWhiteSpace())
            {
                callback(str);
            }
            else
            {
                var asyncOperation =
                    LocalizationSettings.StringDatabase.GetLocalizedStringAsync(StringTable.TableReference, entry,
                        args, FallbackLocale);
                while (!asyncOperation.IsDone) yield return new WaitForEndOfFrame();
                // An invalid operation handle skips the callback and leaves the field unchanged.
                if (asyncOperation.IsValid())
                {
                    callback(asyncOperation.Result);
                }
            }
        }

        /// <summary>
        /// Logs a warning and returns null when the entry is absent, which makes SetLocalization
        /// fall back. Only smart-format entries receive args; plain entries ignore them.
        /// </summary>
        private string GetLocalizedString(StringTable stringTable, string entry, params object[] args)
        {
            var tableEntry = stringTable.GetEntry(entry);
            if (tableEntry == null)
            {
                Debug.LogWarning($"Entry {entry} not found in the research strings.");
                return null;
            }

            return tableEntry.IsSmart ? tableEntry.GetLocalizedString(args) : tableEntry.GetLocalizedString();
        }

        /// <summary>
        /// Only valueless researches are in binaryResearchDict. This returns false for graded
        /// researches such as StationCount, for members without an item, and before Awake; graded
        /// researches are read through ResearchedValue.
        /// </summary>
        public bool HasResearched(Research research)
        {
            if (binaryResearchDict is null) return false;
            if (!binaryResearchDict.ContainsKey(research)) return false;

            return binaryResearchDict[research].Researched;
        }

        /// <summary>
        /// Returns the value of the highest researched tier, or the InitialValue entry when no tier
        /// is researched or Awake has not run. With only track_speed1 researched it returns
        /// Connection.Speeds[1]; with none researched it returns Connection.Speeds[0]. A research
        /// with no InitialValue entry throws KeyNotFoundException.
        /// </summary>
        public int ResearchedValue(Research research)
        {
            if (gradualResearchLookup is null) return InitialValue[research];

            // LastOrDefault over the tiers in list order picks the highest researched tier, even
            // when a lower tier is not researched.
            ResearchItem researchItem = gradualResearchLookup[research].LastOrDefault(item => item.Researched);
            return researchItem is null ? InitialValue[research] : researchItem.Value.Value;
            // no found implies not researched -> default -> value must be initialized
        }

        /// <summary>
        ///    Retrieves the parent of a research and returns true if there is none or it is researched or locked.
        /// </summary>
        public bool IsAvailable(ResearchItem item)
        {
            ResearchItem research = GetResearchByParent(item);
            return research == null || research.Researched || research.Locked;
        }

        /// <summary>
        /// Completes the lowest unresearched tier, or the single item of an on/off research. When
        /// everything is done, null reaches the private overload and nothing happens.
        /// </summary>
        public void CompleteResearch(Research research)
        {
            CompleteResearch(GetNotResearchedItem(research), research);
        }

        /// <summary>
        /// The Research is passed separately because callers may pass a null item while still
        /// naming the research. A null or locked item makes the whole call a no-op: no effects and
        /// no event.
        /// </summary>
        private void CompleteResearch(ResearchItem item, Research research)
        {
            if (item is null || item.Locked) return;

            item.Finish();

            // Feature side effects apply only when the controllers exist and the current level
            // uses a scoring model; otherwise the item is only marked researched.
            if (Deps.GameControllers != null && Deps.LevelController.CurrentLevel != null && Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel != Level.ScoringModel.None)
            {
                switch (research)
                {
                    // Auto accept and auto reverse set the flag on every station that exists at
                    // this moment.
                    case Research.AutomationAutoAccept:
                        Deps.StationRepository.GetStations().ForEach(station => station.AutoAccept = true);
                        break;
                    case Research.AutomationAutoReverse:
                        Deps.StationRepository.GetStations().ForEach(station => station.AutoReverse = true);
                        break;
                    // Convert researches work as repeatable purchases: they grant points, then
                    // clear Researched so GetNotResearchedItem offers them again. Outside scored
                    // levels they stay researched.
                    case Research.SecondaryToPrimaryConvert:
                        CryptoCurrencyWallet.AddResearchPointsPrimary(5);
                        item.Researched = false;
                        break;
                    case Research.PrimaryToSecondaryConvert:
                        CryptoCurrencyWallet.AddResearchPointsSecondary(1);
                        item.Researched = false;
                        break;
                    // Interface researches switch the matching preference on as soon as they
                    // complete.
                    case Research.StationColoring:
                        Deps.InterfaceController.SetColoredStationSignsPreference(true, true);
                        break;
                    case Research.TrainAlerts:
                        Deps.InterfaceController.SetBrakingTrainAlertPreference(true, true);
                        Deps.InterfaceController.SetStoppedTrainAlertPreference(true, true);
                        Deps.InterfaceController.SetArrivedTrainAlertPreference(true, true);
                        break;
                    case Research.ManualSignalRoutePreview:
                        Deps.InterfaceController.SetManualSignalRoutePreview(true, true);
                        break;
                    case Research.ManualSignalSecurity:
                        Deps.InterfaceController.SetManualSignalSecurity(true, true);
                        break;
                }
            }

            // The event and the unlock popup fire only in Play mode after the game has loaded,
            // so bulk unlocking through ResearchAll or a level setup stays silent during loading.
            if (Deps.CurrentMode == Context.GameMode.Play && Deps.GameController.Loaded)
            {
                Deps.EventManager.TriggerResearchCompleted(item);

                // Title and Description are filled by the LoadStrings coroutines, so the popup
                // shows whatever text has loaded by now.
                string description = item.Description.ReplaceHighlight();
                UnlockPopup ui = ModalDialogUiController.CreateCustom<UnlockPopup>();
                // CreateCustom may yield null. In that case no popup appears, but the event has
                // already fired.
                ui?.Show(item.Title, description, UnlockPopup.UnlockableType.Research, null);
            }
        }

        /// <summary>
        /// Checks the next purchasable tier. Returns false when every tier, or the on/off item, is
        /// already researched, or when the research has no item.
        /// </summary>
        public bool CanResearch(Research research)
        {
            ResearchItem item = GetNotResearchedItem(research);

            return item != null && CanResearch(item);
        }

        /// <summary>
        /// Checks only the lock and both wallet balances, not Researched or the parent;
        /// prerequisites are checked separately through IsAvailable. For example, station_count3
        /// needs at least 50 primary and 30 secondary points.
        /// </summary>
        public bool CanResearch(ResearchItem item)
        {
            return !item.Locked &&
                   item.PrimaryPointsNeeded <= CryptoCurrencyWallet.ResearchPointsPrimary &&
                   item.SecondaryPointsNeeded <= CryptoCurrencyWallet.ResearchPointsSecondary;
        }

        /// <summary>
        /// Walks the items in list order, so a lower tier is completed before the loop reaches the
        /// next one. SwitchSpeed is skipped when a version is given that
        /// StringUtils.CompareVersions ranks below 1.2.0. In a scored level, each convert item also
        /// grants its points once here.
        /// </summary>
        public void ResearchAll(string compatibleWithVersion, System.Collections.Generic.ISet<ResearchItem> excluding)
        {
            foreach (ResearchItem item in ResearchItems)
            {
                if (!item.Locked &&
                    (excluding is null || !excluding.Contains(item)) &&
                    (compatibleWithVersion is null || item.Research != Research.SwitchSpeed || StringUtils.CompareVersions(compatibleWithVersion, "1.2.0") >= 0))
                {
                    // A tier is completed only while it is the lowest unfinished one, so an
                    // excluded or locked lower tier keeps the tiers above it unresearched.
                    CompleteResearch(GetNotResearchedItem(item.Research) == item ? item : null, item.Research);
                }
            }
        }

        public System.Collections.Generic.IEnumerable<ResearchItem> GetResearchItemsByCategory(ResearchCategory category)
        {
            // OrderBy is stable, so items with equal Depth keep their constructor order.
            return ResearchItems.Where(item => item.Category == category).OrderBy(item => item.Depth);
        }

        public ResearchItem GetResearchByParent(ResearchItem item)
        {
            // Returns null both for a root and for a Parent id that matches no item, and
            // IsAvailable treats both cases as available.
            return item.Parent == null
                ? null
                : ResearchItems.FirstOrDefault(researchItem => researchItem.Id == item.Parent);
        }

        /// <summary>
        /// Null means nothing is left to research: the on/off item is done, all tiers are done, or
        /// the research has no item at all, because the lookup returns an empty sequence for a
        /// missing key.
        /// </summary>
        private ResearchItem GetNotResearchedItem(Research research)
        {
            if (binaryResearchDict.ContainsKey(research))
            {
                var item = binaryResearchDict[research];
                return item.Researched ? null : item;
            }

            return gradualResearchLookup[research].FirstOrDefault(researchItem => !researchItem.Researched);
        }

        /// <summary>
        /// Returns the on/off item, or the first (lowest) tier of a graded research, or null when
        /// neither index holds the research.
        /// </summary>
        public ResearchItem GetResearchItem(Research research)
        {
            if (binaryResearchDict.ContainsKey(research))
            {
                return binaryResearchDict[research];
            }

            return gradualResearchLookup[research].FirstOrDefault();
        }

        /// <summary>
        /// Finds a tier by its value; for example, (StationCount, 12) gives station_count2. An
        /// on/off research or an unmatched value gives null.
        /// </summary>
        public ResearchItem GetResearchItem(Research research, int researchValue)
        {
            return gradualResearchLookup[research].FirstOrDefault(researchItem =>
                researchItem.Value == researchValue);
        }

        /// <summary>
        /// Applies a level's starting setup to one item. Demo-locked items are left exactly as they
        /// are. Any other change of lock state is recorded as LevelConfiguration so that Reset
        /// undoes it later.
        /// </summary>
        public void OverrideInitialResearchState(ResearchItem item, bool locked, bool unlockedOnStart)
        {
            if (item.Locked && item.LockedReason == ResearchLockedReason.Demo) return;

            if (item.Locked != locked)
            {
                item.Locked = locked;
                item.LockedReason = ResearchLockedReason.LevelConfiguration;
            }

            // A locked item passed here stays unresearched because CompleteResearch ignores locked
            // items. An item that is already researched is skipped, so its effects and event do
            // not repeat. Completion goes through CompleteResearch so that feature side effects
            // apply.
            if (unlockedOnStart) CompleteResearch(item.Researched ? null : item, item.Research);
            else item.Researched = false;
        }

        /// <summary>
        /// Restart clears every item's progress and its level-configuration lock but keeps Demo
        /// locks; UnlockingConstraint is cleared as well.
        /// </summary>
        public void Reset()
        {
            ResearchItems.ForEach(item => item.Restart());
            UnlockingConstraint = null;
        }
    }
}
