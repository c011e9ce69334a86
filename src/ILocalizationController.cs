/*
 * Turns game enums, durations and dates into localized text. It also exposes localization table
 * references and cached strings for building-rule messages. Duration and expiry text comes back
 * through a callback rather than a return value, so callers must handle the result inside the
 * passed action.
 */
using System;
using Game.Board.Build;
using Game.Contract;
using Game.Railroad;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Tables;
using Utils;
using Node = Game.Railroad.Node;

namespace Game
{
    public interface ILocalizationController
    {
        TableReference TutorialTableReference { get; }
        TableReference UiTableReference { get; }

        string NewLevelName { get; }
        string Locked { get; }

        string LocalizeContractStatus(ContractStatus itemStatus);
        CachedLocalizedString GetMapDifficultyLocalizedString(int i);
        string LocalizeTrainType(TrainType type);
        string LocalizeTrainTypePrefix(TrainType type);
        string LocalizeNodeState(Node.State state);
        /// <summary>
        /// Two overloads, one for the railroad direction enum and one for the build-grid direction
        /// enum.
        /// </summary>
        string LocalizeDirection(RailroadDirection direction);
        string LocalizeDirection(GridDirection direction);
        void LocalizeDuration24Limit(Action<string> resultProcessor, TimeSpan duration);
        void LocalizeEndsIn(DateTime expire, DateTime today, Action<string> callback);

        /// <summary>
        /// These share the CachedLocalizedString type that IBuilder.BuildingMessage and
        /// IBulldozer.CantBulldozeMessage return.
        /// </summary>
        CachedLocalizedString LsAllocationStateNotFree { get; }
        CachedLocalizedString LsConnectedTracksNotFree { get; }
        CachedLocalizedString LsNotBuiltFromInventory { get; }
        CachedLocalizedString LsWouldFormLoop { get; }
        CachedLocalizedString LsInventoryMismatch { get; }
        CachedLocalizedString LsSpeedMismatch { get; }
        CachedLocalizedString LsInactive { get; }
        CachedLocalizedString LsOnPlainTrackOnly { get; }
        CachedLocalizedString LsOnPlainTrackOrAutoblockOnly { get; }
    }
}
