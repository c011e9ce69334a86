/*
 * Editor side panel that lists the stations from the repository, optionally filtered by a
 * case-insensitive name substring. It adds stations with a generated unique localized name and a
 * character taken from the repository, builds the new station's sign on the grid and scrolls to
 * the new entry. While shown, it forwards the size increase and decrease build controls to the
 * grid. It also keeps each train type's weights across stations from summing past 100 by scaling
 * down the other stations' weights, then refreshes the weight fields of every row.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Contract;
using Game.Context;
using Game.LevelEditor;
using Game.Railroad;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.LeftPanel
{
    public class StationsPanel : AbstractListPanel<Station, StationsPanelItem>
    {
        public StationsPanelItem StationsPanelItemPrefab;
        public TMP_InputField FilterName;
        public ScrollRect ScrollRect;

        // Localization
        public CachedLocalizedString LsNewStation;
        public CachedLocalizedString LsStationLimitTitle;
        public CachedLocalizedString LsStationLimitText;

        protected override bool ManualLayout => false;

        protected override void Awake()
        {
            base.Awake();
            AutomaticUpdate = false;

            // Preload localization
            LsNewStation.GetLocalizedString();
        }

        protected override void OnShow()
        {
            base.OnShow();
            // These subscriptions are removed again in OnHide, so the handlers do not stack up
            // over repeated shows.
            Deps.InputActions.BuildControls.IncreaseSize.performed += OnSizePlusClicked;
            Deps.InputActions.BuildControls.DecreaseSize.performed += OnSizeMinusClicked;
        }

        protected override void OnHide()
        {
            base.OnHide();
            Deps.InputActions.BuildControls.IncreaseSize.performed -= OnSizePlusClicked;
            Deps.InputActions.BuildControls.DecreaseSize.performed -= OnSizeMinusClicked;
        }

        private void OnSizeMinusClicked(InputAction.CallbackContext obj)
        {
            if (!IsShown())
            {
                return;
            }

            Deps.GameGrid.OnSizeDecrease();
        }

        private void OnSizePlusClicked(InputAction.CallbackContext obj)
        {
            if (!IsShown())
            {
                return;
            }

            Deps.GameGrid.OnSizeIncrease();
        }

        protected override IList<Station> GetItems()
        {
            IEnumerable<Station> stations = Deps.StationRepository.GetStations();

            // Whitespace-only filter text counts as no filter. ToList runs the deferred Where
            // right away, so the filter uses the text as it is at this moment.
            if (!StringUtils.IsNullEmptyOrWhiteSpace(FilterName.text))
            {
                stations = stations.Where(station => station.Name.Contains(FilterName.text, System.StringComparison.OrdinalIgnoreCase));
            }

            return stations.ToList();
        }

        protected override StationsPanelItem GetItemPrefab()
        {
            return StationsPanelItemPrefab;
        }

        protected override void SetItem(StationsPanelItem panelItem, Station item, bool evenItem)
        {
            base.SetItem(panelItem, item, evenItem);
            panelItem.StationsPanel = this;
        }

        [UsedImplicitly]
        public void NewEntryClicked()
        {
            IStationRepository stationRepository = Deps.StationRepository;

            // Check we have any station names left
            char nextStationChar = stationRepository.GetNextChar();
            // A '\0' from the repository means no station characters are left, so the dialog
            // reports the current station count and no station is added.
            if (nextStationChar == '\0')
            {
                ModalDialogUiController.CreateTopmostModalDialog()
                                       .WithTitle(LsStationLimitTitle)
                                       .WithText(LsStationLimitText, stationRepository.GetStationsCount())
                                       .DefaultButton()
                                       .Show();
                return;
            }

            // Generate new name
            int stationCount = 1;
            string stationName;
            // Tries "<new station> 1", "<new station> 2" and so on until the repository has no
            // station with that name. For example, if 1 and 2 exist, the loop stops at 3.
            do
            {
                stationName = string.Format("{0} {1:D}", LsNewStation.GetLocalizedString(), stationCount);
                stationCount++;
            } while (stationRepository.ContainStation(stationName));

            Station station = new Station(stationName, nextStationChar);
            stationRepository.AddStation(station);
            UpdateNowAsync(true);

            // The cast requires the editor controller to be current; with any other controller it
            // throws InvalidCastException.
            EditorController editorController = (EditorController)MainControllerHolder.Current;
            editorController.GameGrid.BuildStationSign(station);

            // Scrolling runs as a coroutine, so it happens on the next frame rather than during
            // this call.
            StartCoroutine(ScrollRect.ScrollToBottomNextFrame());
        }

        protected override StationsPanelItem CreateItemPanel()
        {
            StationsPanelItem item = base.CreateItemPanel();

            // Each newly created row has its name field selected at the end of the current frame.
            StartCoroutine(Focus(item.NameField));

            return item;
        }

        IEnumerator Focus(TMP_InputField field)
        {
            yield return new WaitForEndOfFrame();

            field.Select();
        }

        public void FilterChanged()
        {
            UpdateNowAsync();
        }

        public void ScrollToStation(Station station)
        {
            // Rows are matched by station equality. Every matching row is scrolled to and
            // highlighted, and if nothing matches, the view stays as it is.
            StationsPanelItem[] stationsPanelItems = ItemList.GetComponentsInChildren<StationsPanelItem>();
            foreach (StationsPanelItem stationsPanelItem in stationsPanelItems)
            {
                if (stationsPanelItem.Item.Equals(station))
                {
                    ScrollRect.ScrollToItem((RectTransform)ItemList, stationsPanelItem.RectTransform());
                    stationsPanelItem.FocusHighlight();
                }
            }
        }

        public void OnWeightChanged(Station station, TrainType trainType, int value)
        {
            // The new weight is stored first, and the key is added if the station had no entry for
            // this train type.
            if (!station.Weights.ContainsKey(trainType))
            {
                station.Weights.Add(trainType, value);
            }
            else
            {
                station.Weights[trainType] = value;
            }

            // Sum of this train type's weight over the other stations in Items, where stations
            // without an entry count as zero.
            var othersTotal = 0;

            foreach (Station item in Items)
            {
                if (!Equals(item, station))
                {
                    if (item.Weights.ContainsKey(trainType))
                    {
                        othersTotal += item.Weights[trainType];
                    }
                }
            }

            // Nothing to rebalance when every weight is zero; this also keeps the division below
            // away from othersTotal = 0 when the total is over 100.
            if (othersTotal + value == 0)
            {
                return;
            }

            // Only an overflow is corrected. Totals of 100 or less are left alone, and the edited
            // station's value is never scaled.
            if (othersTotal + value > 100)
            {
                var others = 100 - value;
                foreach (Station item in Items)
                {
                    if (!Equals(item, station))
                    {
                        if (item.Weights.ContainsKey(trainType))
                        {
                            // Each other weight is scaled by others / othersTotal and floored.
                            // Example: value 60 with other weights 30 and 50 (total 80) gives
                            // others = 40, which turns them into 15 and 25. Flooring can leave the
                            // total slightly under 100.
                            item.Weights[trainType] = (int)System.Math.Floor((double)item.Weights[trainType] / othersTotal * others);
                        }
                    }
                }

                // Every row re-reads its weights, because any of them may have changed. The text
                // update happens at the end of the frame inside each row's coroutine.
                foreach (Transform child in ItemList)
                {
                    StationsPanelItem item = child.GetComponent<StationsPanelItem>();
                    StartCoroutine(item.UpdateWeights());
                }
            }
        }
    }
}
