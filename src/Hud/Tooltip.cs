/*
 * Shows a hover message for a UI element through a shared HoverPanel, taken from the main
 * controller or else the scene controller. On pointer enter, content from ContentProvider comes
 * first. Otherwise the text comes from DynamicLocalizedText when it is set, or from Text, which
 * LocalizedText keeps current through its change event. The message may pass through
 * TooltipAppender, which reports the final string to a callback, before ShowMessage gives any
 * non-empty result to the panel. Leaving the element, disabling or destroying the component hides
 * the panel.
 */
using System;
using System.Collections;
using Game.Context;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using Utils;

namespace Game.Hud
{
    public class Tooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// A provider that returns null makes the tooltip fall back to its text.
        /// </summary>
        public delegate GameObject ContentCreator();
        /// <summary>
        /// The appender receives the message and passes its final text to resultHandler, which
        /// shows it.
        /// </summary>
        public delegate void StringFunction(string messageToAppend, Action<string> resultHandler);

        private IEnumerator coroutine;

        [Header("Text")]
        [TextArea]
        public string Text;

        public LocalizedString LocalizedText;

        public CachedLocalizedString DynamicLocalizedText;
        public object[] LocalizationParameters;

        [Header("Rich Content")]
        public StringFunction TooltipAppender;
        public ContentCreator ContentProvider;

        [HideInInspector]
        public HoverPanel HoverPanel;

        public string TooltipText
        {
            get => Text;
            set => Text = value;
        }

        private void OnEnable()
        {
            if (LocalizedText != null && !LocalizedText.IsEmpty)
            {
                LocalizedText.StringChanged += UpdateSelectingText;
            }

            // Clearing first makes every enable look the panel up again instead of keeping one
            // from an earlier activation.
            HoverPanel = null;
            EnsureHoverPanel();
        }

        private void EnsureHoverPanel()
        {
            if (HoverPanel != null) 
                return;

            // The main controller is preferred. If neither source exists, HoverPanel stays null
            // and pointer enter does nothing.
            if(MainControllerHolder.Current != null)
                HoverPanel = MainControllerHolder.Current.GetHoverPanel();
            else if (SceneController.Get() != null)
                HoverPanel = SceneController.Get().HoverPanel;
        }

        void OnDisable()
        {
            if (LocalizedText != null && !LocalizedText.IsEmpty)
            {
                LocalizedText.StringChanged -= UpdateSelectingText;
            }

            // Hides only when this tooltip is the panel's current caller, so disabling one element
            // does not close another element's message.
            if (HoverPanel != null && HoverPanel.Caller == this)
            {
                HoverPanel.HideMessage();
            }
        }

        void OnDestroy()
        {
            if (HoverPanel == null)
                return;
            HoverPanel.HideMessage();
        }

        private void UpdateSelectingText(string value)
        {
            Text = value;
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            EnsureHoverPanel();
            if (HoverPanel == null)
                return;

            if (ContentProvider != null)
            {
                var content = ContentProvider();
                if (content != null)
                {
                    HoverPanel.ShowCustomContent(content, this);
                    return;
                }
            }
            
            // Stops when there is nothing to show: no static text, no appender and no non-empty
            // dynamic string. An appender alone is enough to continue, even with empty text.
            if ((string.IsNullOrEmpty(Text) && TooltipAppender == null) && (DynamicLocalizedText == null || DynamicLocalizedText != null && DynamicLocalizedText.IsEmpty))
                return;

            if (DynamicLocalizedText != null && !DynamicLocalizedText.IsEmpty)
            {
                if (LocalizationParameters != null)
                {
                    DynamicLocalizedText.FillLocalizedStringOnce(AppendAndShowMessage, LocalizationParameters);
                }
                else
                {
                    DynamicLocalizedText.FillLocalizedStringOnce(AppendAndShowMessage);
                }
            }
            else
            {
                AppendAndShowMessage(Text);
            }
        }

        private void AppendAndShowMessage(string message)
        {
            if (TooltipAppender == null)
            {
                ShowMessage(message); 
                return; 
            }

            TooltipAppender(message, ShowMessage);
        }

        private void ShowMessage(string message)
        {
            // An empty result, for example from an appender, shows nothing.
            if (string.IsNullOrEmpty(message)) return;
            HoverPanel.ShowMessage(message, this);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            // Unlike OnDisable, exit hides the panel without checking which tooltip is the caller.
            if (HoverPanel == null)
                return;
            HoverPanel.HideMessage();
        }
    }
}
