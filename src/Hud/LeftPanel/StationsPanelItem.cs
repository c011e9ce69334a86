/*
 * One editable row of the stations panel, bound to a station. It edits the name, the
 * may-be-initial flag and the freight, IC and commuter weights, shows the border flag, and manages
 * a set of platform sub-rows. A private list of platform states, built from the station's track
 * numbers, decides which platform rows exist. Platform rows call back into that list when they are
 * removed or placed again. Text fields are filled at the end of the frame through coroutines.
 * Weight edits go to the owning panel, which balances them across stations, and hovering
 * highlights the station sign on the board.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Board.Build;
using Game.Context;
using Game.Contract;
using Game.LevelEditor;
using Game.Railroad;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.LeftPanel
{
    public class StationsPanelItem : AbstractListPanelItem<Station>, IPointerEnterHandler, IPointerExitHandler
    {
        public StationsPanel StationsPanel;
        public TMP_InputField NameField;
        public TMP_InputField FreightValue;
        public TMP_InputField ICValue;
        public TMP_InputField CommValue;
        public StationsPanelItemPlatform PlatformPrefab;
        public Toggle BorderToggle;
        public Toggle MayBeInitialToggle;
        public Transform Platforms;
        public GameObject Weights;
        public GameObject NoPlatforms;
        public GameObject PlatformsHolder;
        private List<PlatformPanelState> platformPanelsStates;

        public override void SetItem(Station item, bool even)
        {
            base.SetItem(item, even);

            // The states have to exist before UpdatePlatforms runs, because it builds the rows
            // from them.
            InitializePlatformPanelStates(item);

            StartCoroutine(SetName(item.Name));
            StartCoroutine(UpdateWeights());

            UpdatePlatforms();
            MayBeInitialToggle.isOn = Item.MayBeInitial;
        }

        protected override void OnUiUpdate()
        {
            BorderToggle.isOn = Item.BorderStation;
        }

        private void InitializePlatformPanelStates(Station item)
        {
            platformPanelsStates = new List<PlatformPanelState>();
            // Each track number of the station becomes a state holding its track, which may be
            // null for a platform that was added but not yet placed.
            foreach (int platformNum in item.Tracks.Keys)
            {
                PlatformPanelState platformPanelState = new PlatformPanelState { Num = platformNum };
                if (item.Tracks.ContainsKey(platformNum))
                {
                    platformPanelState.IsItFree = false;
                    platformPanelState.Track = item.Tracks[platformNum];
                }
                else
                {
                    platformPanelState.IsItFree = true;
                }

                platformPanelsStates.Add(platformPanelState);
            }
        }

        public void UpdatePlatforms()
        {
            ClearPlatforms();
            // Rebuilds all platform rows from scratch. Only states with IsItFree unset get a row,
            // and ClearPlatforms together with CreatePlatformItem switch the no-platforms
            // placeholder off or on.
            for (int i = 0; i < platformPanelsStates.Count; i++)
            {
                if (!platformPanelsStates[i].IsItFree)
                {
                    CreatePlatformItem(platformPanelsStates[i].Num, platformPanelsStates[i].Track);
                }
            }
        }

        public void RemovePlatformPanelState(int platformPanelNum)
        {
            // Single throws if no state, or more than one state, has this number.
            platformPanelsStates.Remove(platformPanelsStates.Single(panel => panel.Num == platformPanelNum));
        }

        public void UpdatePlatformPanelState(int platformPanelNum)
        {
            PlatformPanelState targetPanelState = platformPanelsStates.Single(panel => panel.Num == platformPanelNum);
            // The state keeps its row but drops its track, which is how PlaceClicked resets a
            // platform before placing it again.
            targetPanelState.IsItFree = false;
            targetPanelState.Track = null;
        }

        /// <summary>
        /// Per-platform bookkeeping for this row: Num is the platform number and Track the placed
        /// track or null. States with IsItFree set get no row in UpdatePlatforms.
        /// </summary>
        private class PlatformPanelState
        {
            public int Num;
            public bool IsItFree;
            public Track Track;

            public PlatformPanelState()
            {
            }

            public PlatformPanelState(int num, bool isItFree, Track track)
            {
                Num = num;
                IsItFree = isItFree;
                Track = track;
            }
        }

        IEnumerator SetName(string name)
        {
            yield return new WaitForEndOfFrame();

            NameField.text = name;
        }

        public IEnumerator UpdateWeights()
        {
            // Train types that are missing from Weights leave the text of their field unchanged.
            yield return new WaitForEndOfFrame();

            if (Item.Weights.ContainsKey(TrainType.FREIGHT))
            {
                FreightValue.text = Item.Weights[TrainType.FREIGHT].ToString();
            }

            if (Item.Weights.ContainsKey(TrainType.COMMUTER))
            {
                CommValue.text = Item.Weights[TrainType.COMMUTER].ToString();
            }

            if (Item.Weights.ContainsKey(TrainType.IC))
            {
                ICValue.text = Item.Weights[TrainType.IC].ToString();
            }

            yield return null;
        }

        void ClearPlatforms()
        {
            // Unity's Destroy takes effect at the end of the frame, so the old rows are still
            // children while new ones are created in the same call.
            foreach (Transform child in Platforms)
            {
                Destroy(child.gameObject);
            }

            NoPlatforms.SetActive(true);
            Weights.SetActive(false);
            PlatformsHolder.SetActive(false);
        }

        [UsedImplicitly]
        public void RemoveStationClicked()
        {
            // A copy is iterated so the loop keeps working if a removal changes Item.Tracks. Null
            // tracks are skipped inside RemovePlatform.
            foreach (KeyValuePair<int, Track> platform in new Dictionary<int, Track>(Item.Tracks))
            {
                StationsPanelItemPlatform.RemovePlatform(Item, platform.Value);
            }

            ClearPlatforms();

            EditorController editorController = (EditorController)MainControllerHolder.Current;
            editorController.GameGrid.RemoveStationSign(Item.StationSign);
            // Cancels any pending build mode on the grid, for example a platform placement for
            // this station.
            editorController.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Nothing);

            Ctx.Deps.StationRepository.RemoveStation(Item);
            StationsPanel.UpdateNowAsync();

            // Clears the board highlight that hovering this row may have set, since the station's
            // sign has been removed.
            OnPointerExit(null);
        }

        [UsedImplicitly]
        public void NewPlatformClicked()
        {
            // Picks the lowest unused platform number starting from 1. With platforms 1, 2 and 4
            // it picks 3. With 1 to 3 it reaches 4, because the loop runs one past the maximum.
            int newPlatformNum = 1;
            if (platformPanelsStates.Count > 0)
            {
                for (int i = 1; i <= platformPanelsStates.Max(panel => panel.Num) + 1; i++)
                {
                    if (!platformPanelsStates.Any(platform => platform.Num == i))
                    {
                        newPlatformNum = i;
                        break;
                    }
                }
            }

            platformPanelsStates.Add(new PlatformPanelState(newPlatformNum, false, null));
            // The station gets the new number with a null track, which the new platform row then
            // places.
            Item.Tracks.Add(newPlatformNum, null);
            // The new platform goes straight into placement on the grid.
            CreatePlatformItem(newPlatformNum, null).PlaceClicked();
            // When this row is the last one in the list, the panel scrolls to the bottom so the
            // grown row stays visible.
            if (transform.parent.childCount == transform.GetSiblingIndex() + 1)
            {
                StationsPanel.ScrollToBottom();
            }
        }

        [UsedImplicitly]
        public void PlaceSignClicked()
        {
            // Any existing sign is removed before a new one is built for the station.
            if (Item.StationSign != null)
            {
                EditorController editorController = (EditorController)MainControllerHolder.Current;
                editorController.GameGrid.RemoveStationSign(Item.StationSign);
            }

            ((EditorController)MainControllerHolder.Current).GameGrid.BuildStationSign(Item);
        }

        [UsedImplicitly]
        public void OnNameChanged()
        {
            IStationRepository stationRepository = Ctx.Deps.StationRepository;
            // An unused name renames the station. A name already in the repository puts the
            // current name back into the field.
            if (!stationRepository.ContainStation(NameField.text.Trim()))
            {
                stationRepository.RenameStation(Item, NameField.text);
            }
            else
            {
                NameField.text = Item.Name;
            }
        }

        [UsedImplicitly]
        public void OnFreightValueChanged()
        {
            // Empty or unparsable text makes TryParse yield 0, and that 0 is sent as the weight.
            int.TryParse(FreightValue.text, out int number);

            StationsPanel.OnWeightChanged(Item, TrainType.FREIGHT, number);
        }

        [UsedImplicitly]
        public void OnIcValueChanged()
        {
            int.TryParse(ICValue.text, out int number);

            StationsPanel.OnWeightChanged(Item, TrainType.IC, number);
        }

        [UsedImplicitly]
        public void OnComValueChanged()
        {
            int.TryParse(CommValue.text, out int number);

            StationsPanel.OnWeightChanged(Item, TrainType.COMMUTER, number);
        }

        [UsedImplicitly]
        public void OnMayBeInitialChanged()
        {
            Item.MayBeInitial = MayBeInitialToggle.isOn;
        }

        [UsedImplicitly]
        public void Clicked()
        {
            if (Item.StationSign == null)
            {
                return;
            }

            Ctx.Deps.CameraController.FocusToBounds(Item.StationSign.GetBounds(), false, false, false);
        }

        /// <summary>
        /// Every created platform row shows the platform and weight sections and hides the
        /// placeholder.
        /// </summary>
        StationsPanelItemPlatform CreatePlatformItem(int number, Track track)
        {
            StationsPanelItemPlatform item = Instantiate(PlatformPrefab, Platforms);
            item.SetPlatform(Item, number, track, this);
            NoPlatforms.SetActive(false);
            Weights.SetActive(true);
            PlatformsHolder.SetActive(true);
            return item;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Hovering does nothing before the row is bound or while the station has no sign.
            if (Item == null || Item.StationSign == null)
            {
                return;
            }

            MainControllerHolder.Current.Highlight(Item.StationSign.GetBounds());
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            MainControllerHolder.Current.ClearHighlight();
        }
    }
}
