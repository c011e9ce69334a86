/*
 * Shows a subtask's marker on the game board: a state icon plus a text panel that opens by growing
 * MaskTransform to PanelTransform's size and closes by shrinking it to zero. SetTask resets the
 * icons and clears initDone. FinishSetup starts after initDelay seconds, shows the first state and
 * sets initDone; until then Update does nothing. Update then follows the tagged area and switches
 * icons only when the state changes, while the pointer handlers swap the panel text and open or
 * close the panel.
 */
using System.Collections;
using DG.Tweening;
using FMODUnity;
using Game.Placeables.Items;
using Game.Tasks.SubTasks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Utils;

namespace Game.Tasks.Visuals
{
    public class TaskBoardIcon : BoardPlaceable, IPointerEnterHandler, IPointerExitHandler
    {
        public GameObject Fulfilled;
        public GameObject NotFulfilled;
        public GameObject Loading;
        /// <summary>
        /// Assigned in SetTask to NotFulfilled or Loading, depending on whether the subtask
        /// requires action.
        /// </summary>
        public GameObject NotFulfilledProxy;
        public GameObject Suspended;
        public RectTransform MaskTransform;
        public RectTransform PanelTransform;
        public TextMeshProUGUI Text;
        public CachedLocalizedString LsFinishPrevious;
        public ParticleSystem InitParticles;
        public StudioEventEmitter TaskHover;

        private Tweener fulfilledTween;
        private Tweener notFulfilledTween;
        private bool initDone = false;
        private static readonly Vector3 offsetY = new Vector3(0, 65);

        /// <summary>
        /// The current task.
        /// </summary>
        public SubTask Task { get; private set; }

        // Start is called before the first frame update
        void Awake()
        {
            Fulfilled.gameObject.SetActive(false);
            NotFulfilled.gameObject.SetActive(false);
            Loading.gameObject.SetActive(false);
            Suspended.gameObject.SetActive(false);
            LsFinishPrevious.GetLocalizedString();
            MaskTransform.sizeDelta = Vector2.zero;
        }

        // Update is called once per frame
        void Update()
        {
            if (Task == null || !initDone)
            {
                return;
            }

            if (Task.GameBoardAreaToTag != null)
            {
                if (Task.Status == SubTask.SubTaskStatus.Suspended)
                {
                    // A suspended marker sits on the area's center. Otherwise it moves 65 up for
                    // Above and 65 down for any other placement: center (10, 20, 0) gives (10, 85,
                    // 0) or (10, -45, 0).
                    transform.position = Task.GameBoardAreaToTag.GetBounds().center;
                }
                else
                {
                    transform.position =
                        Task.GameBoardAreaToTag.GetBounds().center +
                        (Task.IconPlacement == SubTask.TaskIconPlacement.Above ? offsetY : -offsetY);
                }
            }

            // Hiding wins over every other state when the subtask is suspended or done and should
            // not show its tag then; the activeSelf checks make each branch act only once per
            // change.
            if (Task.Status == SubTask.SubTaskStatus.Suspended && Task.DisplayTagWhenSuspended == false ||
                Task.Status == SubTask.SubTaskStatus.Done && Task.DisplayTagWhenDone == false
            )
            {
                if (Fulfilled.activeSelf || NotFulfilledProxy.activeSelf || Suspended.activeSelf)
                {
                    Fulfilled.gameObject.SetActive(false);
                    NotFulfilledProxy.gameObject.SetActive(false);
                    Suspended.gameObject.SetActive(false);
                    HidePanel();
                }
            }
            else if (Task.IsOk())
            {
                if (!Fulfilled.activeSelf)
                {
                    Fulfilled.gameObject.SetActive(true);
                    NotFulfilledProxy.gameObject.SetActive(false);
                    Suspended.gameObject.SetActive(false);
                    fulfilledTween?.Complete();
                    fulfilledTween = Shake(Fulfilled.transform);
                    InitParticles.Play();
                    HidePanel();
                }
            }
            else if (Task.Status == SubTask.SubTaskStatus.ToDo)
            {
                // An open subtask shows its icon with a shake and particles, and opens the panel
                // with the description.
                if (!NotFulfilledProxy.activeSelf)
                {
                    Fulfilled.gameObject.SetActive(false);
                    NotFulfilledProxy.gameObject.SetActive(true);
                    Suspended.gameObject.SetActive(false);
                    notFulfilledTween?.Complete();
                    notFulfilledTween = Shake(NotFulfilledProxy.transform);
                    InitParticles.Play();
                    ShowPanel();
                }
            }
            else if (Task.Status == SubTask.SubTaskStatus.Suspended)
            {
                // A suspended subtask that should show its tag gets the suspended icon and a
                // closed panel.
                if (!Suspended.activeSelf && Task.DisplayTagWhenSuspended)
                {
                    Fulfilled.gameObject.SetActive(false);
                    NotFulfilledProxy.gameObject.SetActive(false);
                    Suspended.gameObject.SetActive(true);
                    HidePanel();
                }
            }
        }

        private void HidePanel()
        {
            MaskTransform.DOSizeDelta(Vector2.zero, 0.2f).Play();
        }

        /// <summary>
        /// Waits to the end of the frame, so the size copied from PanelTransform is read after the
        /// rest of this frame has run following the text change.
        /// </summary>
        private IEnumerator ShowPanelLate()
        {
            yield return new WaitForEndOfFrame();
            ShowPanel();
        }

        private void ShowPanel()
        {
            // Finishing running tweens first stops a pending hide tween from shrinking the mask
            // after it is set to full size.
            MaskTransform.DOComplete(false);
            MaskTransform.sizeDelta = PanelTransform.sizeDelta;
            MaskTransform.DOShakeScale(0.1f, 1, 10).Play();
        }

        private IEnumerator ResetPanelLate()
        {
            yield return new WaitForEndOfFrame();
            MaskTransform.sizeDelta = PanelTransform.sizeDelta;
        }

        private Tweener Shake(Transform transform)
        {
            // Completing earlier tweens returns the scale to rest, so repeated shakes do not
            // stack.
            transform.DOComplete();
            return transform.DOShakeScale(0.1f, 1, 10).Play();
        }

        public void SetTask(SubTask task, float initDelay = 0)
        {
            Task = task;
            // A null task also picks Loading, and ClearTask then only closes the panel.
            NotFulfilledProxy = Task != null && Task.RequiresAction ? NotFulfilled : Loading;
            NotFulfilled.SetActive(false);
            Loading.SetActive(false);
            Suspended.SetActive(false);
            // Clearing initDone stops Update from touching the icons until FinishSetup runs again.
            initDone = false;

            if (task == null)
            {
                ClearTask();
                return;
            }

            NewTask(initDelay);
        }

        private void ClearTask()
        {
            HidePanel();
        }

        private void NewTask(float initDelay)
        {
            Text.text = Task.Description;
            StartCoroutine(FinishSetup(initDelay));
        }

        IEnumerator FinishSetup(float initDelay)
        {
            yield return new WaitForSeconds(initDelay);
            InitParticles.Play();

            // The first state is set here directly, since Update skips until initDone is true; the
            // panel opens only for an unfinished subtask.
            var isOk = Task.IsOk();
            Fulfilled.gameObject.SetActive(isOk);
            NotFulfilledProxy.gameObject.SetActive(!isOk);
            notFulfilledTween = Shake(NotFulfilledProxy.transform);
            if (Task.UiElementToTag != null)
            {
                // Also gives the tagged UI element a brief rotation shake.
                Task.UiElementToTag.transform.DOShakeRotation(0.2f, 1, 15).Play();
            }

            if (!isOk)
            {
                ShowPanel();
            }

            initDone = true;
        }


        public void OnPointerEnter(PointerEventData eventData)
        {
            TaskHover.Play();
            if (Task.Status == SubTask.SubTaskStatus.ToDo)
            {
                // An open subtask shows its action hint, falling back to the description when
                // ActionToDo is null.
                Text.text = Task.ActionToDo ?? Task.Description;
                StartCoroutine(ShowPanelLate());
            }
            else if (Task.Status == SubTask.SubTaskStatus.Suspended)
            {
                // A suspended subtask shows the LsFinishPrevious text instead.
                Text.text = LsFinishPrevious.GetLocalizedString();
                StartCoroutine(ShowPanelLate());
            }
            else
            {
                // Any other status reopens the panel with the current text and shakes the
                // fulfilled icon.
                ShowPanel();
                Shake(Fulfilled.transform);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Leaving always restores the description; an open subtask keeps the panel open and
            // only resizes it, while the others close it.
            Text.text = Task.Description;
            if (Task.Status == SubTask.SubTaskStatus.ToDo)
            {
                StartCoroutine(ResetPanelLate());
            }
            else
            {
                HidePanel();
            }
        }
    }
}
