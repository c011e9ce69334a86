/*
 * Coordinates purchasing on the board. It owns a Buying instance, created in Awake, which holds
 * the sets of bought stations and auto blocks and performs purchases and sign display, while this
 * class switches buy mode on and off and offers helpers for buying station tracks. Entering buy
 * mode hides every switch's board element and shows purchasable platforms; leaving deselects every
 * board node and disables the signs. SavedBuyController stores bought stations by reference and,
 * on load, treats every currently active auto block as bought.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board.Build;
using Game.Context;
using Game.Controller;
using Game.Railroad;
using UnityEngine;
using Utils;
using static Game.Context.Ctx;
using Object = UnityEngine.Object;
using UnityEngine.Analytics;

namespace Game
{
    public class BuyController : AbstractController
    {
        public enum TypeToBuy
        {
            Platform,
        }

        private TypeToBuy typeToBuy;
        public Buying Buying;
        public CachedLocalizedString LsInsufficientFunds;
        public CachedLocalizedString LsAutoRoutingResearchNotUnlocked;
        public CachedLocalizedString LsStationCountResearchNotUnlocked;
        public CachedLocalizedString LsBuyFor;
        public CachedLocalizedString LsAutoblockLockedByResearch;
        public CachedLocalizedString LsAutoblockLockedByStation;
        public CachedLocalizedString LsBuyDisabledByStory;
        public CachedLocalizedString LsBuyDisabled;
        /// <summary>
        /// Forwards to Buying; reads give null and writes are dropped until Buying exists.
        /// </summary>
        private HashSet<Station> boughtStations
        {
            get => Buying?.boughtStations;
            set
            {
                if (Buying != null)
                {
                    Buying.boughtStations = value;
                }
            }
        }
        private HashSet<AutoBlock> boughtAutoBlocks
        {
            get => Buying?.boughtAutoBlocks;
            set
            {
                if (Buying != null)
                {
                    Buying.boughtAutoBlocks = value;
                }
            }
        }

        /// <summary>
        /// Exposes the live set held by Buying, not a copy.
        /// </summary>
        public ISet<Station> BoughStations => boughtStations;

        public bool InBuildMode = false;

        protected override void Awake()
        {
            base.Awake();

            InitBuying();
        }

        public void InitBuying()
        {
            Buying = new Buying(this);
        }

        private void OnEnable()
        {
            // Requests each localized message as the controller is enabled; the auto-routing
            // message takes the Autoblock research title as its argument.
            LsInsufficientFunds.GetLocalizedString();
            LsAutoRoutingResearchNotUnlocked.GetLocalizedString(Deps.ResearchController
                .GetResearchItem(ResearchController.Research.Autoblock).Title);
            LsStationCountResearchNotUnlocked.GetLocalizedString();
            LsBuyFor.GetLocalizedString();
        }

        /// <summary>
        /// Needs Buying and both sets to exist.
        /// </summary>
        public void Clear()
        {
            boughtStations.Clear();
            boughtAutoBlocks.Clear();
        }

        public void SwitchToBuyMode()
        {
            InBuildMode = true;
            Deps.NodeRepository.GetNodes().OfType<Switch>().ForEach(swich => swich.BoardSwitch.Hide());
            if (typeToBuy == TypeToBuy.Platform)
            {
                Buying.DisplayPlatformsForBuying();
            }
        }

        public void SwitchFromBuyMode()
        {
            InBuildMode = false;
            Deps.NodeRepository.GetNodes().ForEach(node =>
            {
                if (node.GetBoardNode() != null)
                {
                    node.GetBoardNode().Deselect();
                }
            });

            Buying.DisableSigns();
        }

        public void BuyNode(Node node, bool performCheck = true)
        {
            Buying.BuyNode(node, performCheck);
        }

        /// <summary>
        /// Leaves buy mode, changes the type and re-enters, so the controller always ends up in buy
        /// mode, even if it was not in it before.
        /// </summary>
        public void SetTypeToBuy(TypeToBuy typeToBuy)
        {
            SwitchFromBuyMode();
            this.typeToBuy = typeToBuy;
            SwitchToBuyMode();
        }

        public Track BuyStationTrack(string stationName, int trackNr)
        {
            // The station is found by name and the track by its number; BuyNode runs with the
            // purchase check turned off.
            var track = Ctx.Deps.StationRepository.GetStationByName(stationName).Tracks[trackNr];
            BuyNode(track, false);
            return track;
        }

        public Track BuyStationTrackForFree(Track track)
        {
            Buying.BuyStationTrack(track, false);
            return track;
        }

        /// <summary>
        /// Each track is bought for free through the controller registered in GameControllers.
        /// </summary>
        public void BuyStationTracksForFree(Station station)
        {
            foreach (var track in station.Tracks.Values)
            {
                Ctx.Deps.GameControllers.BuyController.BuyStationTrackForFree(track);
            }
        }

        /// <summary>
        /// Stores bought stations as references and rebuilds them when loaded; auto blocks are not
        /// stored.
        /// </summary>
        [Serializable]
        public class SavedBuyController
        {
            public SavedBuyController(BuyController buyController)
            {
                boughtStations = buyController.boughtStations
                    .Select(station => new SavedStationReference(station)).ToList();
            }

            private SavedBuyController()
            {
            }

            private readonly List<SavedStationReference> boughtStations;

            /// <summary>
            /// Replaces both sets; bought auto blocks are derived from which auto blocks are active
            /// in the loaded board.
            /// </summary>
            public void Load(BuyController buyController)
            {
                buyController.boughtStations = new HashSet<Station>(boughtStations
                    .Select(saved => saved.Load()));
                buyController.boughtAutoBlocks = new HashSet<AutoBlock>(Ctx.Deps.NodeRepository.GetAutoBlocks()
                    .Where(autoBlock => autoBlock.Active));
            }
        }
    }
}
