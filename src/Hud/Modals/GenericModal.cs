/*
 * Presents a general dialog with up to two buttons, configured through the nested
 * ModalDialogBuilder. Callers chain With… calls, and the builder's Show passes it to the
 * ModalDialogUiController it was created with. Show(builder) runs a coroutine that resolves the
 * localized title, text and button labels, waiting for each one. It then fills the UI, maps
 * builder entries 0 and 1 onto FirstButton and SecondButton, applies width and sibling order, and
 * calls the base Show. A click runs the stored action once, clears it and hides the modal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization.Tables;
using Utils;

namespace Game.Hud.Modals
{
    public class GenericModal : AbstractModal
    {
        public TMPro.TextMeshProUGUI TitleText;
        public TMPro.TextMeshProUGUI ContentText;
        public Button SecondButton;
        public TMPro.TextMeshProUGUI SecondButtonText;
        public Button FirstButton;
        public TMPro.TextMeshProUGUI FirstButtonText;
        public GameObject CrossButton;

        /// <summary>
        /// BuildButtons copies these from the builder, and clearing them after invocation means
        /// each runs at most once per assignment.
        /// </summary>
        public Action SecondButtonAction;
        public Action FirstButtonAction;

        public void Show(ModalDialogBuilder builder)
        {
            // A coroutine lets the localized strings arrive first, and Content stays inactive
            // until base.Show at its end.
            StartCoroutine(WaitAndShow(builder));
        }
        
        private IEnumerator WaitAndShow(ModalDialogBuilder builder)
        {
            string title = null;
            string text = null;
            // Closable controls both the cross button and closing with escape.
            CrossButton.SetActive(builder.Closable);
            ClosableWithEscape = builder.Closable;

            // title stays null unless the localization callback sets it, and the ?? fallback below
            // then uses the plain Title.
            if (builder.TitleLocalized != null)
            {
                if (builder.TitleParams == null)
                {
                    builder.TitleLocalized.FillLocalizedString(s => title = s);    
                }
                else
                {
                    builder.TitleLocalized.FillLocalizedString(s => title = s, builder.TitleParams);    
                }
                // The coroutine waits for the string to resolve so that the callback has set title
                // before it is read.
                yield return builder.TitleLocalized.WaitForString();
            }

            if(builder.TextLocalized != null)
            {
                if (builder.TextParams == null)
                {
                    // TextHighlighted is set only by WithHighlightedText and runs ReplaceHighlight
                    // on the resolved text.
                    builder.TextLocalized.FillLocalizedString(s => text = builder.TextHighlighted ? StringUtils.ReplaceHighlight(s) : s);    
                }
                else
                {
                    builder.TextLocalized.FillLocalizedString(s => text = builder.TextHighlighted ? StringUtils.ReplaceHighlight(s) : s, builder.TextParams);    
                }
                yield return builder.TextLocalized.WaitForString();
            }

            // Localized button texts overwrite the empty placeholders in ButtonTexts, at the
            // indexes recorded when each localized button was added.
            if (builder.ButtonLocalizedTexts.Count > 1)
            {
                // The index is copied into a local for the lambda to capture. For example, after
                // one legacy button and localized buttons A and B, ButtonTexts is ["Ok", "", ""]
                // and the indexes are [1, 2], so B writes slot 2 and A writes slot 1.
                int secondIndex = builder.ButtonLocalizedIndexes[1];
                builder.ButtonLocalizedTexts[1].FillLocalizedString(s => builder.ButtonTexts[secondIndex] = s);        
                // FillLocalizedString sets the text at once; yielding the string only waits a frame.
                yield return builder.ButtonLocalizedTexts[1];
            }

            if (builder.ButtonLocalizedTexts.Count > 0)
            {
                int firstIndex = builder.ButtonLocalizedIndexes[0];
                builder.ButtonLocalizedTexts[0].FillLocalizedString(s => builder.ButtonTexts[firstIndex] = s);
                yield return builder.ButtonLocalizedTexts[0];
            }
            
            // The buttons are built only after the localized labels have been written into
            // ButtonTexts.
            BuildButtons(builder);
            
            TitleText.text = title ?? builder.Title;
            ContentText.text = text ?? builder.Text;
            
            if (builder.Width != null)
            {
                // Only the horizontal size of Content changes, measured against its current
                // anchors.
                Content.RectTransform().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, builder.Width.Value);
            }
            
            if (!builder.ShowOnTop)
            {
                // Sibling index 0 draws the modal first among its siblings, so the other UI under
                // the same parent renders over it.
                transform.SetSiblingIndex(0);
            }
            
            base.Show();
        }

        /// <summary>
        /// ButtonTexts and ButtonActions grow together in every builder method, so index 0 goes to
        /// FirstButton and index 1 to SecondButton. Any further entries are ignored, and an empty
        /// list hides both buttons. For example, DefaultButton alone gives one entry: FirstButton
        /// shows "Continue" and SecondButton is hidden.
        /// </summary>
        private void BuildButtons(ModalDialogBuilder builder)
        {
            if (builder.ButtonTexts.Count > 1)
            {
                SecondButton.gameObject.SetActive(true);
                SecondButtonText.text = builder.ButtonTexts[1];
                SecondButtonAction = builder.ButtonActions[1];
            }
            else
            {
                SecondButton.gameObject.SetActive(false);
            }
            
            if (builder.ButtonTexts.Count > 0)
            {
                FirstButton.gameObject.SetActive(true);
                FirstButtonText.text = builder.ButtonTexts[0];
                FirstButtonAction = builder.ButtonActions[0];
            }
            else
            {
                FirstButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The order is log, invoke, clear, then Hide, which hides Content and destroys the modal
        /// at the end of the frame.
        /// </summary>
        public void SecondButtonClicked()
        {
            Debug.Log("Modal second button clicked");
            SecondButtonAction?.Invoke();
            SecondButtonAction = null;
            Hide();
        }
        
        public void FirstButtonClicked()
        {
            Debug.Log("Modal first button clicked");
            FirstButtonAction?.Invoke();
            FirstButtonAction = null;
            Hide();
        }
        
        /// <summary>
        /// A localized title or text takes precedence over the plain Title or Text when both are
        /// set.
        /// </summary>
        public class ModalDialogBuilder
        {
            // LEGACY
            public List<Action> ButtonActions = new ();
            public List<string> ButtonTexts = new ();
            public string Title { get; private set; }
            public string Text { get; private set; }

            // NEW use instead
            public List<CachedLocalizedString> ButtonLocalizedTexts = new ();
            /// <summary>
            /// Records which ButtonTexts slot each localized label fills, in the same order as
            /// ButtonLocalizedTexts.
            /// </summary>
            public List<int> ButtonLocalizedIndexes = new ();
            public CachedLocalizedString TitleLocalized { get; private set; }
            public object[] TitleParams { get; private set; }
            public CachedLocalizedString TextLocalized { get; private set; }
            public object[] TextParams { get; private set; }
            public bool TextHighlighted { get; private set; }
            
            public int? Width  { get; private set; }
            public bool Closable  { get; private set; }
            public bool ShowOnTop  { get; private set; }
            private ModalDialogUiController modalDialog;
            
            public ModalDialogBuilder(ModalDialogUiController modalDialog)
            {
                this.modalDialog = modalDialog;
            }

            [Obsolete("Use LocalizedString-based methods instead")]
            public ModalDialogBuilder WithTitle(string title)
            {
                Title = title;
                return this;
            }
            
            /// <summary>
            /// Use the localized string to setup texts, and refresh the string in advance to show most recent language
            /// </summary>
            public ModalDialogBuilder WithTitle(CachedLocalizedString title)
            {
                TitleLocalized = title;
                return this;
            }
            
            /// <summary>
            /// Use the localized string to setup texts, and refresh the string in advance to show most recent language
            /// </summary>
            public ModalDialogBuilder WithTitle(CachedLocalizedString titleLocalizedTemplate, params object[] args)
            {
                TitleLocalized = titleLocalizedTemplate;
                TitleParams = args;
                return this;
            }
            
            public ModalDialogBuilder WithTitle(TableReference tableReference, string key)
            {
                // Builds a CachedLocalizedString from the table name and key and delegates to the
                // overload above.
                return WithTitle(new CachedLocalizedString((string)tableReference, key));
            }

            [Obsolete("Use LocalizedString-based methods instead")]
            public ModalDialogBuilder WithText(string text)
            {
                Text = text;
                return this;
            }

            /// <summary>
            /// TextParams is reset so that arguments from an earlier template call aren't applied
            /// to this text.
            /// </summary>
            public ModalDialogBuilder WithText(CachedLocalizedString text)
            {
                TextLocalized = text;
                TextParams = null;
                return this;
            }
            
            public ModalDialogBuilder WithHighlightedText(CachedLocalizedString text)
            {
                TextLocalized = text;
                TextParams = null;
                TextHighlighted = true;
                return this;
            }
            
            public ModalDialogBuilder WithText(CachedLocalizedString textLocalizedTemplate, params object[] args)
            {
                TextLocalized = textLocalizedTemplate;
                TextParams = args;
                return this;
            }
            
            public ModalDialogBuilder WithText(TableReference tableReference, string key)
            {
                return WithText(new CachedLocalizedString((string)tableReference, key));
            }

            [Obsolete("Use LocalizedString-based methods instead")]
            public ModalDialogBuilder WithButton(string text, Action action = null)
            {
                ButtonTexts.Add(text);
                ButtonActions.Add(action);
                return this;
            }
            
            public ModalDialogBuilder WithButton(CachedLocalizedString text, Action action = null)
            {
                ButtonLocalizedTexts.Add(text);
                // The index is taken before the placeholder is added, so it equals the new slot.
                // After one legacy button, Count is 1 and this label fills slot 1.
                ButtonLocalizedIndexes.Add(ButtonTexts.Count);
                ButtonTexts.Add("");
                ButtonActions.Add(action);
                return this;
            }
            
            public ModalDialogBuilder WithButton(TableReference tableReference, string key, Action action = null)
            {
                return WithButton(new CachedLocalizedString((string)tableReference, key), action);
            }

            /// <summary>
            /// If `defaultAction` is null, closes modal on click regardless of `IsCloseable`.
            /// </summary>
            public ModalDialogBuilder DefaultButton(Action defaultAction = null)
            {
                // The label is the fixed, non-localized "Continue". With a null action, Closable
                // also turns on the cross button and closing with escape.
                ButtonTexts.Add("Continue");
                ButtonActions.Add(defaultAction);

                if (defaultAction == null) Closable = true;
                
                return this;
            }

            public ModalDialogBuilder WithWidth(int width)
            {
                Width = width;
                return this;
            }

            public ModalDialogBuilder IsCloseable(bool isCloseable)
            {
                Closable = isCloseable;
                return this;
            }

            public ModalDialogBuilder OnTop(bool showOnTop)
            {
                ShowOnTop = showOnTop;
                return this;
            }

            /// <summary>
            /// The builder's own ModalDialogUiController decides which modal receives it.
            /// </summary>
            public void Show()
            {
                modalDialog.Show(this);
            }
        }
    }
}
