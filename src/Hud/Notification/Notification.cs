/*
 * Describes one HUD notification as a mutable object set up by chained calls. Each builder method
 * sets one or two fields and returns the same instance, so calls such as
 * Text(...).Status(...).Dismiss() compose. Dismiss and Focus only raise flags (ToDismissWithDelay,
 * FocusToApply) and store their parameters; the fields are read and acted on elsewhere. The nested
 * SavedNotification copies the plain data fields into a serializable snapshot. Its Load replays
 * them onto a fresh instance through the same builder methods, so it is meant only for
 * notifications that pass CanBeSaved.
 */
using System;
using Utils;
using UnityEngine;

namespace Game.Hud.Notification
{
    public class Notification
    {
        public NotificationType NotificationType;
        public string MainText;
        public string StatusText;
        public string DoneStatusText;
        public bool Dismissable;
        public bool Destroyed;
        public bool PlayAlert;
        public bool ToDismissWithDelay { get; private set; }
        public int DismissSeconds { get; private set; } = 2;
        /// <summary>
        /// True when a click has something to act on: either a click callback or bounds stored by
        /// Focus.
        /// </summary>
        public bool Clickable => ClickCallback != null || BoundsSet;
        public bool PlaySuccessSound { get; set; }
        public bool ToDestroy;
        public Func<Notification, object[], bool> EventCallback;
        public Action<Notification> ClickCallback;
        public Action InitCallback;
        public Func<Notification, bool> UpdateCallback;
        public Bounds BoundsToFocus;
        public int SecondsToFocus;
        public bool BoundsSet;
        public bool FocusToApply;
        public string EventName;
        /// <summary>
        /// Defaults to true; NotSaved is the only method here that clears it, and CanBeSaved reads
        /// it.
        /// </summary>
        public bool Persistent = true;
        bool destroying;

        Type baseType;
        public Notification Text(string text)
        {
            MainText = text;
            return this;
        }

        /// <summary>
        /// The text arrives through the setter callback handed to FillLocalizedString rather than
        /// by direct assignment, so MainText changes only when that method invokes the callback.
        /// </summary>
        public Notification Text(CachedLocalizedString localizedString)
        {
            localizedString.FillLocalizedString(s => MainText = s);
            return this;
        }

        public Notification StatusDone(string text)
        {
            DoneStatusText = text;
            return this;
        }

        public Notification StatusDone(CachedLocalizedString localizedString)
        {
            localizedString.FillLocalizedString(s => DoneStatusText = s);
            return this;
        }

        public Notification Text(CachedLocalizedString localizedTemplate, params object[] args)
        {
            localizedTemplate.FillLocalizedStringOnce(s => MainText = s, args);
            return this;
        }

        public Notification CanBeDismissed(bool canBeDismissed = true)
        {
            Dismissable = canBeDismissed;
            return this;
        }

        public Notification Status(string statusText)
        {
            StatusText = statusText;
            return this;
        }

        public Notification Status(CachedLocalizedString statusText)
        {
            statusText.FillLocalizedString(s => StatusText = s);
            return this;
        }

        public Notification Status(CachedLocalizedString localizedTemplate, params object[] args)
        {
            localizedTemplate.FillLocalizedStringOnce(s => StatusText = s, args);
            return this;
        }

        public Notification AlertOnShow(bool alert)
        {
            PlayAlert = alert;
            return this;
        }

        public Notification OnEventCallback(string eventName, Func<Notification, object[], bool> callback)
        {
            EventCallback = callback;
            EventName = eventName;
            return this;
        }

        public Notification OnClickCallback(Action<Notification> callback)
        {
            ClickCallback = callback;
            return this;
        }


        public Notification OnInitCallback(Action callback)
        {
            InitCallback = callback;
            return this;
        }

        public Notification OnUpdateCallback(Func<Notification, bool> callback)
        {
            UpdateCallback = callback;
            return this;
        }

        /// <summary>
        /// Records a delayed dismissal rather than removing anything. If a done text was given, it
        /// replaces the current status. For example,
        /// Status("Building").StatusDone("Built").Dismiss(3) leaves StatusText "Built",
        /// DismissSeconds 3 and ToDismissWithDelay true; with no done text the status stays as it
        /// was.
        /// </summary>
        public Notification Dismiss(int seconds = 2, bool playSuccessSound = true)
        {
            if (DoneStatusText != null)
            {
                StatusText = DoneStatusText;
            }

            PlaySuccessSound = playSuccessSound;
            DismissSeconds = seconds;
            ToDismissWithDelay = true;
            return this;
        }

        /// <summary>
        /// Stores the area and duration, then sets BoundsSet, which also makes the notification
        /// Clickable, and FocusToApply, which marks the focus as pending.
        /// </summary>
        public Notification Focus(Bounds bounds, int secondsToFocus = 4)
        {
            BoundsToFocus = bounds;
            SecondsToFocus = secondsToFocus;
            BoundsSet = true;
            FocusToApply = true;
            return this;
        }

        public Notification NotSaved()
        {
            Persistent = false;
            return this;
        }

        /// <summary>
        /// SavedNotification holds no delegates, so a notification carrying any of the four
        /// callbacks, or one marked NotSaved, is left out of saves.
        /// </summary>
        public virtual bool CanBeSaved()
        {
            return Persistent && EventCallback == null && ClickCallback == null && InitCallback == null && UpdateCallback == null;
        }

        [Serializable]
        public class SavedNotification
        {
            private SavedNotification()
            {
            }

            /// <summary>
            /// Copies the data fields. Bounds is split into center and size vectors held as
            /// SerializableVector3, and the runtime type is kept so the same subclass can be
            /// recreated.
            /// </summary>
            public SavedNotification(Notification item)
            {
                NotificationType = item.NotificationType;
                text = item.MainText;
                status = item.StatusText;
                doneText = item.DoneStatusText;
                canBeDismissed = item.Dismissable;
                boundsSet = item.BoundsSet;
                boundsToFocusCenter = item.BoundsToFocus.center;
                boundsToFocusSize = item.BoundsToFocus.size;
                destroying = item.destroying;
                secondsToFocus = item.SecondsToFocus;
                playAlert = item.PlayAlert;
                BaseType = item.GetType();
            }

            public readonly NotificationType NotificationType;
            readonly string text;
            readonly string status;
            readonly string doneText;
            readonly bool canBeDismissed;
            readonly SerializableVector3 boundsToFocusCenter;
            readonly SerializableVector3 boundsToFocusSize;
            readonly bool boundsSet;
            readonly bool destroying;
            readonly int secondsToFocus;
            readonly bool playAlert;

            public readonly Type BaseType;

            /// <summary>
            /// Replays the snapshot through the builder methods onto an instance that has already
            /// been created. Focus is run again only when bounds were saved, which also sets
            /// FocusToApply again. PlayAlert is forced off, overriding the true value given to new
            /// central notifications, so restored ones do not alert on show.
            /// </summary>
            public void Load(Notification item)
            {
                item.NotificationType = NotificationType;

                var replaced = item.Text(text).Status(status).StatusDone(doneText).CanBeDismissed(canBeDismissed);
                if (boundsSet)
                {
                    replaced.Focus(new Bounds(boundsToFocusCenter, boundsToFocusSize), secondsToFocus);
                }

                item.destroying = destroying;
                item.PlayAlert = false;
            }
        }
    }
}
