/*
 * Holds localized strings assigned in the inspector and turns game values such as contract status,
 * train type, node state, direction and time spans into display text. OnEnable requests each
 * public CachedLocalizedString field and each difficulty entry once, which loads them before use.
 * Each switch falls back to the value's ToString for cases it does not map. The time methods pass
 * their result to a callback through FillLocalizedStringOnce instead of returning it.
 */
using UnityEngine;
using Game;
using Utils;
using UnityEngine.Localization.Tables;
using Game.Board;
using Game.Railroad;
using System;
using System.Collections.Generic;
using Game.Board.Build;
using Game.Contract;

namespace Game
{
    public class LocalizationController : MonoBehaviour, ILocalizationController
    {
        public TableReference TutorialTable;
        public TableReference UiTable;

        public TableReference TutorialTableReference => TutorialTable;
        public TableReference UiTableReference => UiTable;

        public CachedLocalizedString LsAnyPlatform;

        public CachedLocalizedString LsContractStateNew;
        public CachedLocalizedString LsContractStateTrial;
        public CachedLocalizedString LsContractStateActive;
        public CachedLocalizedString LsContractStateAccepted;
        public CachedLocalizedString LsContractStateFulfilled;
        public CachedLocalizedString LsContractStatePurged;
        public CachedLocalizedString LsContractStateRejected;
        public CachedLocalizedString LsTrainTypeFr;
        public CachedLocalizedString LsTrainTypeCom;
        public CachedLocalizedString LsTrainTypeUrban;
        public CachedLocalizedString LsTrainTypeReg;
        public CachedLocalizedString LsTrainTypeIc;
        public CachedLocalizedString LsTrainTypeFrPrefix;
        public CachedLocalizedString LsTrainTypeComPrefix;
        public CachedLocalizedString LsTrainTypeUrbanPrefix;
        public CachedLocalizedString LsTrainTypeRegPrefix;
        public CachedLocalizedString LsTrainTypeIcPrefix;
        public CachedLocalizedString LsStateFree;
        public CachedLocalizedString LsStateAllocated;
        public CachedLocalizedString LsStateOccupied;
        public CachedLocalizedString LsStateShunting;

        public CachedLocalizedString LsNorth;
        public CachedLocalizedString LsNorthEast;
        public CachedLocalizedString LsEast;
        public CachedLocalizedString LsSouthEast;
        public CachedLocalizedString LsSouth;
        public CachedLocalizedString LsSouthWest;
        public CachedLocalizedString LsWest;
        public CachedLocalizedString LsNorthWest;

        public CachedLocalizedString LsDuration24Plus;
        public CachedLocalizedString LsDurationHHMM;
        public CachedLocalizedString LsDurationMM;
        
        public CachedLocalizedString LsDays;
        public CachedLocalizedString LsHours;
        public CachedLocalizedString LsMinutes;
        public CachedLocalizedString lsLocked;
        public CachedLocalizedString LsNewLevelName;

        [Header("Common Building Messages")]
        public CachedLocalizedString LsRightClickToDowngrade;
        [SerializeField]
        private CachedLocalizedString lsAllocationStateNotFree;
        [SerializeField]
        private CachedLocalizedString lsConnectedTracksNotFree;
        [SerializeField]
        private CachedLocalizedString lsNotBuiltFromInventory;
        [SerializeField]
        private CachedLocalizedString lsWouldFormLoop;
        [SerializeField]
        private CachedLocalizedString lsInventoryMismatch;
        [SerializeField]
        private CachedLocalizedString lsSpeedMismatch;
        [SerializeField]
        private CachedLocalizedString lsInactive;
        [SerializeField]
        private CachedLocalizedString lsOnPlainTrackOnly;
        [SerializeField]
        private CachedLocalizedString lsOnPlainTrackOrAutoblockOnly;


        public List<CachedLocalizedString> Difficulties = new List<CachedLocalizedString>();

        /// <summary>
        /// Reads the public field lsLocked, whose name starts in lower case unlike the other public
        /// fields.
        /// </summary>
        public string Locked { get { return this.lsLocked.GetLocalizedString(); } }
        public string NewLevelName { get {  return this.LsNewLevelName.GetLocalizedString(); } }

        /// <summary>
        /// These read-only properties expose the private serialized building messages.
        /// </summary>
        public CachedLocalizedString LsAllocationStateNotFree => lsAllocationStateNotFree;
        public CachedLocalizedString LsConnectedTracksNotFree => lsConnectedTracksNotFree;
        public CachedLocalizedString LsNotBuiltFromInventory => lsNotBuiltFromInventory;
        public CachedLocalizedString LsWouldFormLoop => lsWouldFormLoop;
        public CachedLocalizedString LsInventoryMismatch => lsInventoryMismatch;
        public CachedLocalizedString LsSpeedMismatch => lsSpeedMismatch;
        public CachedLocalizedString LsInactive => lsInactive;
        public CachedLocalizedString LsOnPlainTrackOnly => lsOnPlainTrackOnly;
        public CachedLocalizedString LsOnPlainTrackOrAutoblockOnly => lsOnPlainTrackOrAutoblockOnly;

        private void OnEnable()
        {
            // initialize the messages on load
            foreach (var fieldInfo in GetType().GetMembers())
            {
                if (fieldInfo is System.Reflection.FieldInfo cs && cs.FieldType == typeof(CachedLocalizedString))
                    ((CachedLocalizedString)cs.GetValue(this)).GetLocalizedString();
            }

            // Difficulty strings live in a list, so the field scan misses them and they are
            // requested separately.
            foreach (var cls in Difficulties)
            {
                cls.GetLocalizedString();
            }
        }

        public string LocalizeContractStatus(ContractStatus itemStatus)
        {
            return itemStatus switch
            {
                ContractStatus.OFFERED => LsContractStateNew.GetLocalizedString(),
                ContractStatus.TRIAL => LsContractStateTrial.GetLocalizedString(),
                ContractStatus.MANDATORY => LsContractStateActive.GetLocalizedString(),
                ContractStatus.ACCEPTED => LsContractStateAccepted.GetLocalizedString(),
                ContractStatus.FULFILLED => LsContractStateFulfilled.GetLocalizedString(),
                ContractStatus.REJECTED => LsContractStateRejected.GetLocalizedString(),
                ContractStatus.PURGED => LsContractStatePurged.GetLocalizedString(),
                _ => itemStatus.ToString(),
            };
        }

        /// <summary>
        /// An index past the end of the list returns a plain text such as "5 difficulty" for i = 5
        /// with three entries, converted to CachedLocalizedString implicitly.
        /// </summary>
        public CachedLocalizedString GetMapDifficultyLocalizedString(int i)
        {
            if (Difficulties.Count <= i)
            {
                return i + " difficulty";
            }

            return Difficulties[i];
        }

        public string LocalizeTrainType(TrainType type) => type switch
        {
            TrainType.FREIGHT => LsTrainTypeFr.GetLocalizedString(),
            TrainType.IC => LsTrainTypeIc.GetLocalizedString(),
            TrainType.REG => LsTrainTypeReg.GetLocalizedString(),
            TrainType.COMMUTER => LsTrainTypeCom.GetLocalizedString(),
            TrainType.URBAN => LsTrainTypeUrban.GetLocalizedString(),
            _ => type.ToString(),
        };

        /// <summary>
        /// Same mapping as LocalizeTrainType, but it returns the short prefix texts.
        /// </summary>
        public string LocalizeTrainTypePrefix(TrainType type) => type switch
        {
            TrainType.FREIGHT => LsTrainTypeFrPrefix.GetLocalizedString(),
            TrainType.IC => LsTrainTypeIcPrefix.GetLocalizedString(),
            TrainType.REG => LsTrainTypeRegPrefix.GetLocalizedString(),
            TrainType.COMMUTER => LsTrainTypeComPrefix.GetLocalizedString(),
            TrainType.URBAN => LsTrainTypeUrbanPrefix.GetLocalizedString(),
            _ => type.ToString(),
        };

        public string LocalizeNodeState(Node.State state) => state switch
        {
            Node.State.Allocated => LsStateAllocated.GetLocalizedString(),
            Node.State.Free => LsStateFree.GetLocalizedString(),
            Node.State.Occupied => LsStateOccupied.GetLocalizedString(),
            Node.State.Shunting => LsStateShunting.GetLocalizedString(),
            _ => state.ToString()
        };

        /// <summary>
        /// Only East and West are mapped, and they reuse the compass entries LsEast and LsWest.
        /// </summary>
        public string LocalizeDirection(RailroadDirection direction) => direction switch
        {
            RailroadDirection.East => LsEast.GetLocalizedString(),
            RailroadDirection.West => LsWest.GetLocalizedString(),
            _ => direction.ToString()
        };

        /// <summary>
        /// Checked clockwise from north; the first matching property decides, and a direction
        /// matching none returns its ToString.
        /// </summary>
        public string LocalizeDirection(GridDirection direction)
        {
            if (direction.IsNorth)
            {
                return LsNorth.GetLocalizedString();
            }
            if (direction.IsNorthEast)
            {
                return LsNorthEast.GetLocalizedString();
            }
            if (direction.IsEast)
            {
                return LsEast.GetLocalizedString();
            }
            if (direction.IsSouthEast)
            {
                return LsSouthEast.GetLocalizedString();
            }
            if (direction.IsSouth)
            {
                return LsSouth.GetLocalizedString();
            }
            if (direction.IsSouthWest)
            {
                return LsSouthWest.GetLocalizedString();
            }
            if (direction.IsWest)
            {
                return LsWest.GetLocalizedString();
            }
            if (direction.IsNorthWest)
            {
                return LsNorthWest.GetLocalizedString();
            }
            return direction.ToString();
        }

        /// <summary>
        /// Shows the largest unit of expire minus today with a non-zero value: 1 day 3 hours shows
        /// 1 in the days text, 2 hours 45 minutes shows 2 in the hours text, and 40 minutes shows
        /// 40. A past expiry of 30 minutes gives -30 in the minutes text.
        /// </summary>
        public void LocalizeEndsIn(DateTime expire, DateTime today, Action<string> callback)
        {
            if ((expire - today).Days == 0)
            {
                if ((expire - today).Hours == 0)
                {
                    LsMinutes.FillLocalizedStringOnce(callback, (expire - today).Minutes);
                }
                else
                {
                    LsHours.FillLocalizedStringOnce(callback, (expire - today).Hours);
                }
            }
            else
            {
                LsDays.FillLocalizedStringOnce(callback, (expire - today).Days);
            }
        }

        /// <summary>
        /// At 24 hours or more a fixed text is shown; 1 h 05 min fills hours 1 and minutes 5; 45
        /// minutes fills only 45. A negative duration falls through to the minutes text.
        /// </summary>
        public void LocalizeDuration24Limit(Action<string> resultProcessor, TimeSpan duration)
        {
            if (duration.TotalHours >= 24)
            {
                LsDuration24Plus.FillLocalizedStringOnce(resultProcessor);
            }
            else if (duration.TotalMinutes >= 60)
            {
                LsDurationHHMM.FillLocalizedStringOnce(resultProcessor, duration.Hours, duration.Minutes);
            }
            else
            {
                LsDurationMM.FillLocalizedStringOnce(resultProcessor, duration.Minutes);
            }
        }
    }
}
