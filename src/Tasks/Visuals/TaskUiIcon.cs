using Game.Board;
using Game.Controller;
using Game.Tasks.SubTasks;
using DG.Tweening;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Tasks.Visuals
{
    public class TaskUiIcon : MonoBehaviour, IPointerEnterHandler
    {
        public StudioEventEmitter UiTaskZoom;
        
        private bool seen;
        public Canvas Holder;
        private TaskBoardIcon taskBoardIcon;
        private GameObject target;
        private RectTransform targetRect;
        private Coroutine animateCoroutine;
        private AbstractUiView parentUiView;
        /// <summary>
        /// Added to the target's rect centre, or negated for Below, so a centre of (0, 0) puts the
        /// icon at (-5, 62) or (5, -62).
        /// </summary>
        private static readonly Vector3 offsetY = new Vector3(-5,62);
        private static readonly Vector3 zoomInSize = new Vector3(3, 3, 3);

        public SubTask SubTask
        {
            get => taskBoardIcon.Task;
            set
            {
                taskBoardIcon.SetTask(value, 0.6f);
                seen = false;
                // Clearing seen lets the new sub-task draw attention again; the animation loop
                // restarts after a 0.6 second wait, the same value passed to SetTask.
                StartCoroutine(OnTaskSet());
            }
        }

        public GameObject Target
        {
            get => target;
            set
            {
                targetRect = value.GetComponent<RectTransform>();
                transform.localPosition = (Vector3) targetRect.rect.center
                                          + (SubTask.IconPlacement == SubTask.TaskIconPlacement.Below
                                              ? -offsetY
                                              : offsetY);
                parentUiView = value.GetComponentInParent<AbstractUiView>();
                target = value;
            }
        }

        private void Awake()
        {
            Holder.transform.localScale = Vector3.one;
            Holder.overrideSorting = true;
            taskBoardIcon = GetComponent<TaskBoardIcon>();
        }

        protected void Update()
        {
            if (parentUiView is null) return;
            Holder.enabled = parentUiView.IsShown();
        }

        private System.Collections.IEnumerator OnTaskSet()
        {
            yield return new WaitForSeconds(.6f);
            // Stopping the previous loop keeps a single Animate coroutine per icon.
            if (animateCoroutine != null) StopCoroutine(animateCoroutine);
            animateCoroutine = StartCoroutine(Animate());
        }

        private void ZoomIn()
        {
            transform.DOScale(zoomInSize, 1f).SetEase(Ease.OutBounce).From().Play();
            UiTaskZoom.Play();
        }

        private System.Collections.IEnumerator Animate()
        {
            while (!SubTask.IsFinal())
            {
                if (SubTask.Status == SubTask.SubTaskStatus.ToDo && !seen)
                {
                    ZoomIn();
                }

                if (SubTask.Status == SubTask.SubTaskStatus.Fulfilled)
                {
                    seen = false;
                }
                yield return new WaitForSeconds(3f);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            seen = true;
        }
    }
}
