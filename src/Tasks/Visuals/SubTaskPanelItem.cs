/*
 * Renders one subtask as a row in the task panel and keeps its status icon, texts, sounds, board
 * marker, UI marker and highlight in step with it. SetItem binds a subtask, places a TaskPlaceable
 * on the board when an area is tagged, and sets firstRoundUpdate so the next OnUiUpdate sets icons
 * without success or negative sounds. Each later OnUiUpdate picks one of four icon states from
 * IsOk and Status. ClearIcon runs on rebinding and on disable, and releases the board marker, the
 * UI icon and the highlighter.
 */
using DG.Tweening;
using FMODUnity;
using Game.Context;
using Game.Hud;
using Game.Hud.LeftPanel;
using Game.Placeables;
using Game.Tasks.SubTasks;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using static Game.Tasks.SubTasks.SubTask;

namespace Game.Tasks.Visuals
{
    public class SubTaskPanelItem : AbstractListPanelItem<SubTask>, IPointerEnterHandler, IPointerExitHandler
    {
        public GameObject SuspendedIcon;
        public GameObject FulfilledIcon;
        public GameObject ErrorIcon;
        public GameObject NotFulfilledIcon;
        public GameObject LoadingIcon;
        /// <summary>
        /// Points at either NotFulfilledIcon or LoadingIcon, so the rest of the code toggles
        /// whichever one marks an open subtask.
        /// </summary>
        public GameObject NotFulfilledIconProxy;
        public TextMeshProUGUI Description;
        public TextMeshProUGUI Explanation;
        public GameObject ExplanationHolder;

        public StudioEventEmitter SuccessSound;
        public StudioEventEmitter NegativeSound;
        public StudioEventEmitter NewTaskSound;

        public TaskUiIcon UiIconPrefab;

        private IPlaceable gameBoardIcon = null;
        private TaskUiIcon uiIcon = null;

        /// <summary>
        /// True from SetItem until the end of the following OnUiUpdate; while it is true, state
        /// changes play no sound.
        /// </summary>
        private bool firstRoundUpdate = false;

        private Tweener changeBackgroundTween;
        private Hud.Highlighter highlighter;

        protected override void Awake()
        {
            base.Awake();
            NotFulfilledIconProxy = NotFulfilledIcon;
        }

        public async override void SetItem(SubTask item, bool even)
        {
            if (Item != null)
            {
                ClearIcon();
            }

            firstRoundUpdate = true;
            base.SetItem(item, even);

            // Subtasks that need no player action show the loading icon while open, instead of the
            // not-fulfilled icon.
            NotFulfilledIconProxy = Item.RequiresAction ? NotFulfilledIcon : LoadingIcon;

            // Both candidates are hidden so the one not chosen cannot stay visible from an earlier
            // binding; OnUiUpdate then turns the proxy on.
            NotFulfilledIcon.SetActive(false);
            LoadingIcon.SetActive(false);

            Description.text = item.Description;
            Explanation.text = item.ActionToDo;

            if (Item.GameBoardAreaToTag != null)
            {
                gameBoardIcon = new TaskPlaceable(Item);
                // The method is async void, so callers carry on at this await; the new-task sound
                // plays only after placement finishes, or at once when no area is tagged.
                await Ctx.Deps.PlaceableController.Place(gameBoardIcon, Item.GameBoardAreaToTag.GetBounds().center);
            }

            NewTaskSound.Play();
        }

        private void OnDisable()
        {
            ClearIcon();
        }

        private void ClearIcon()
        {
            if (Item == null)
                return;

            if (gameBoardIcon != null)
            {
                gameBoardIcon.ReleaseGameObject();
                gameBoardIcon = null;
            }

            ClearUiIcon();
            ClearHighlighter();
        }

        private void ClearHighlighter()
        {
            if (highlighter != null)
            {
                highlighter.Clear();
                highlighter = null;
            }
        }

        private void ClearUiIcon()
        {
            if (uiIcon != null)
            {
                Destroy(uiIcon.gameObject);
                uiIcon = null;
            }
        }

        protected override void OnUiUpdate()
        {
            
            if (Item.UiElementToTag != null)
            {
                // The UI icon is created once, and only while the tagged element is active and its
                // parent canvas is enabled; otherwise creation is retried on a later update.
                if (
                    uiIcon == null
                    && Item.UiElementToTag.activeInHierarchy
                    && Item.UiElementToTag.GetComponentInParent<Canvas>().enabled
                )
                {
                    uiIcon = Instantiate(UiIconPrefab, Item.UiElementToTag.transform);
                    uiIcon.SubTask = Item;
                    uiIcon.Target = Item.UiElementToTag;
                }
            }
            else
            {
                // The icon is removed only when the subtask no longer tags a UI element.
                ClearUiIcon();
            }


            // logic related to the icon
            if (Item.IsOk())
            {
                if (!FulfilledIcon.activeSelf)
                {
                    FulfilledIcon.SetActive(true);
                    // ColorBlock is a struct, so this copy is edited and assigned back as a whole
                    // in the tween setter.
                    var buttonBgColors = ButtonBg.colors;
                    if (changeBackgroundTween != null)
                    {
                        // Completing a running tween first keeps two tweens from writing the
                        // background color at once.
                        changeBackgroundTween.Complete();
                    }

                    // From makes the color start at HighlightedColor and ease back to the current
                    // normal color over one second.
                    changeBackgroundTween =
                        (DOTween.To(() => ButtonBg.colors.normalColor,
                                    value =>
                                    {
                                        buttonBgColors.normalColor = value;
                                        ButtonBg.colors = buttonBgColors;
                                    }, Ctx.Deps.Colors.HighlightedColor, 1)
                                .From()
                                .SetEase(Ease.OutQuint))
                            .Play();
                    FulfilledIcon.transform.DOShakeScale(0.1f, 0.8f, 10).Play();
                    // A subtask that is already done when the row is bound shows the icon
                    // silently.
                    if (!firstRoundUpdate)
                    {
                        SuccessSound.Play();
                    }
                }

                SuspendedIcon.SetActive(false);
                ErrorIcon.SetActive(false);
                NotFulfilledIconProxy.SetActive(false);
            }
            else if (Item.Status == SubTaskStatus.Suspended)
            {
                SuspendedIcon.SetActive(true);
                ErrorIcon.SetActive(false);
                FulfilledIcon.SetActive(false);
                NotFulfilledIconProxy.SetActive(false);
            }
            else if (Item.Status == SubTaskStatus.Erroneous)
            {
                SuspendedIcon.SetActive(false);
                ErrorIcon.SetActive(true);
                FulfilledIcon.SetActive(false);
                NotFulfilledIconProxy.SetActive(false);
            }
            else
            {
                if (!NotFulfilledIconProxy.activeSelf)
                {
                    if (!firstRoundUpdate)
                    {
                        NegativeSound.Play();
                    }
                }

                FulfilledIcon.SetActive(false);
                ErrorIcon.SetActive(false);
                SuspendedIcon.SetActive(false);
                NotFulfilledIconProxy.SetActive(true);
            }

            // Only the first open subtask shows its explanation, and only when it has one.
            ExplanationHolder.gameObject.SetActive(Item.FirstToDo && !String.IsNullOrEmpty(Item.ActionToDo));

            // show highlighter or clean if needed
            if (Item.FirstToDo && Item.RequiresAction)
            {
                if (highlighter == null)
                {
                    if (Item.GameBoardAreaToTag != null)
                    {
                        highlighter = Ctx.Deps.HighlightController.Highlight(Item.GameBoardAreaToTag);
                    }

                    if (Item.UiElementToTag != null && Item.UiElementToTag.activeInHierarchy)
                    {
                        highlighter = Ctx.Deps.HighlightController.Highlight(Item.UiElementToTag.RectTransform());
                    }
                }
            }
            else
            {
                ClearHighlighter();
            }

            // to avoid treating next updates as the first
            if (firstRoundUpdate)
            {
                firstRoundUpdate = false;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
        }

        public void OnPointerExit(PointerEventData eventData)
        {
        }
    }
}
