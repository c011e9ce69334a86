/*
 * Shows a tooltip-like panel with text or a custom object near the pointer, after a short delay.
 * ShowMessage and ShowCustomContent start a coroutine that waits WaitTime, fills in the text or
 * reparents the object under CustomContentHolder, activates the panel, waits for the end of the
 * frame and then positions it. While the panel is active, Update keeps moving it with the pointer.
 * HideMessage stops the pending coroutine, deactivates the panel, empties the text and destroys
 * every child of the content holder.
 */
using System;
using System.Collections;
using Game.Context;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud
{
    public class HoverPanel : MonoBehaviour
    {
        /// <summary>
        /// Delay in seconds before the panel appears.
        /// </summary>
        private const float WaitTime = 0.4f;

        /// <summary>
        /// Margin in canvas units kept between the panel and the canvas edges.
        /// </summary>
        private const int Border = 10;

        public object Caller { get; private set; }

        private IEnumerator coroutine;

        [HideInInspector]
        public GameObject CustomContent;

        public Camera UiCamera;

        public GameObject Panel;

        public GameObject CustomContentHolder;

        public TextMeshProUGUI Text;

        /// <summary>
        /// Distance from the pointer; it is subtracted from the pointer's canvas position.
        /// </summary>
        private readonly Vector2 offset = new Vector2(50, 50);

        private RectTransform canvasRectTransform;

        private RectTransform rectTransform;

        private void Awake()
        {
            // The parent must have a RectTransform, because the panel is kept inside its rect.
            canvasRectTransform = transform.parent.GetComponent<RectTransform>();
            rectTransform = GetComponent<RectTransform>();
            UiCamera = Camera.main;

            HideMessage();
        }

        public void Update()
        {
            if (!Panel.activeSelf) return;

            SetCorrectPosition();
        }

        public void ShowMessage(string message, object caller)
        {
            HideAndShow(SetText(message), caller);
        }

        public void ShowCustomContent(GameObject gameObject, object caller)
        {
            HideAndShow(SetPanel(gameObject), caller);
        }

        private void HideAndShow(IEnumerator coroutine, object caller)
        {
            if (coroutine != null) HideMessage();

            Caller = caller;

            this.coroutine = coroutine;

            // Stored before starting, so HideMessage can stop this exact enumerator.
            StartCoroutine(coroutine);
        }

        private IEnumerator SetPanel(GameObject customPanel)
        {
            yield return new WaitForSeconds(WaitTime);

            // A zero hide time means the panel stays until HideMessage is called.
            yield return SetPanelNow(customPanel, TimeSpan.Zero);
        }

        private IEnumerator SetText(string message)
        {
            yield return new WaitForSeconds(WaitTime);

            yield return SetTextNow(message, TimeSpan.Zero);
        }

        private IEnumerator SetPanelNow(GameObject customPanel, TimeSpan hideAfter)
        {
            CustomContent = customPanel;

            // Passing false keeps the content's local layout values instead of preserving its
            // world position.
            customPanel.transform.SetParent(CustomContentHolder.transform, false);

            yield return ShowPanel(hideAfter);
        }

        private IEnumerator SetTextNow(string message, TimeSpan hideAfter)
        {
            Text.text = message;

            yield return ShowPanel(hideAfter);
        }

        private IEnumerator ShowPanel(TimeSpan hideAfter)
        {
            Panel.SetActive(true);
            // The final position is set only after the end of the frame, so the edge checks use
            // the panel's rect size from that frame.
            transform.position = new Vector3(-100, -100, 0);

            yield return new WaitForEndOfFrame();

            SetCorrectPosition();

            if (hideAfter == TimeSpan.Zero) yield break;

            // The cast to int drops fractions, so a 1.9 second hide time waits 1 second.
            yield return new WaitForSeconds((int) hideAfter.TotalSeconds);

            HideMessage();
        }

        private void SetCorrectPosition()
        {
            // Converts the input position from screen space to canvas-local space, passing a null
            // camera.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                canvasRectTransform,
                Ctx.Deps.InputController.GetInteractionPosition(),
                null,
                out Vector2 movePos);

            transform.localPosition = movePos - offset;

            Vector2 anchoredPosition = rectTransform.anchoredPosition;

            // Horizontal clamp: if the right edge plus Border would pass the canvas width, the
            // panel moves left so its right edge sits Border inside. With a 1920 canvas, a 300
            // panel and x at 1700, x becomes 1610. Otherwise x is kept at least Border.
            if (anchoredPosition.x + rectTransform.rect.width + Border > canvasRectTransform.rect.width)
            {
                anchoredPosition.x = canvasRectTransform.rect.width - rectTransform.rect.width - Border;
            }
            else if (anchoredPosition.x < Border)
            {
                anchoredPosition.x = Border;
            }


            // Here y is negative going down. If the bottom would pass the canvas bottom, the panel
            // moves up by its height plus 75 (1.5 times offset.y), which puts it above the
            // pointer. Otherwise y is capped at -Border so the top stays inside.
            if (anchoredPosition.y - rectTransform.rect.height - Border < -canvasRectTransform.rect.height)
            {
                anchoredPosition.y = anchoredPosition.y + rectTransform.rect.height + offset.y * 1.5f;
            }
            else if (anchoredPosition.y > -Border)
            {
                anchoredPosition.y = -Border;
            }

            rectTransform.anchoredPosition = anchoredPosition;
        }

        public void HideMessage()
        {
            if (coroutine != null) StopCoroutine(coroutine);

            coroutine = null;

            Panel.SetActive(false);
            Text.text = "";

            foreach (Transform child in CustomContentHolder.transform)
            {
                // Destroys every content child, including objects passed in through
                // ShowCustomContent.
                Destroy(child.gameObject);
            }
        }
    }
}
