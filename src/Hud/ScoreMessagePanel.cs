/*
 * Shows queued score messages one at a time, each fading out over five seconds. When no message is
 * displayed, Update takes the next one, sets the text, resizes the panel to the text width and
 * records the start time. Fade lowers the alpha each frame and drops the message after the period.
 * With an empty queue the panel is hidden and stops catching input. OpenTrainDetail opens the
 * displayed message's train in the detail panel.
 */
using System;
using System.Collections.Generic;
using Game.Train;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;

namespace Game.Hud
{
    [RequireComponent(typeof(CanvasGroup))]
    public class ScoreMessagePanel : MonoBehaviour
    {
        public TextMeshProUGUI ScoreMessage;
        public Detail.DetailPanel DetailPanel;

        private float animationStarted;
        private Message displayedMessage;

        private readonly Queue<Message> messagesToDisplay = new Queue<Message>();

        private void Awake()
        {
        }

        private void Update()
        {
            if (displayedMessage == null)
            {
                if (messagesToDisplay.Count > 0)
                {
                    displayedMessage = messagesToDisplay.Dequeue();

                    ScoreMessage.text = displayedMessage.Text;
                    ScoreMessage.ForceMeshUpdate();

                    var rt = GetComponent<RectTransform>();
                    rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
                        ScoreMessage.textBounds.extents.x * 2 + 20);

                    // Uses unscaled real time, so the fade runs even when game time is paused or
                    // scaled.
                    animationStarted = UnityEngine.Time.realtimeSinceStartup;
                }
                else
                {
                    Hide();
                }
            }
            else
            {
                Fade();
            }
        }

        private void Fade()
        {
            const float period = 5;

            float time = UnityEngine.Time.realtimeSinceStartup - animationStarted;
            // Past the period the message is dropped, and the next Update shows the next message
            // or hides the panel.
            if (time > period)
            {
                displayedMessage = null;
            }

            var cg = GetComponent<CanvasGroup>();
            // Alpha falls linearly with time; 2.5 seconds in, it is 0.5.
            cg.alpha = 1 - time / period;
            cg.blocksRaycasts = true;
            cg.interactable = true;
        }

        private void Hide()
        {
            var cg = GetComponent<CanvasGroup>();
            cg.alpha = 0;
            cg.blocksRaycasts = false;
            cg.interactable = false;
        }

        public void EnqueueMessage(Train.Train train, string message)
        {
            messagesToDisplay.Enqueue(new Message(train, message));
        }

        public void ClearMessages()
        {
            // Only the waiting messages are removed; the message on screen finishes its fade.
            messagesToDisplay.Clear();
        }

        [UsedImplicitly] // used from editor
        public void OpenTrainDetail()
        {
            if (displayedMessage.Train == null)
            {
                return;
            }

            DetailPanel.ShowTrain(displayedMessage.Train, true);
        }

        private class Message
        {
            public readonly Train.Train Train;
            [NotNull] public readonly string Text;

            public Message([NotNull] Train.Train train, [NotNull] string text)
            {
                // Only the text is checked. A null train is accepted, and OpenTrainDetail then
                // returns early.
                if (text == null) throw new ArgumentNullException(nameof(text));
                Train = train;
                Text = text;
            }
        }
    }
}
