/*
 * Plays a short animated popup for an unlocked research item or achievement. Awake hides the group
 * and the image and parks the popup and shine at their start offsets. It then builds one reusable
 * sequence: fade and slide in, a scale punch, a shine sweep, a slide out with fade, and a final
 * Hide callback. Show fills the title, description, optional sprite, icon and heading, calls the
 * base Show and restarts the sequence, so the popup closes itself when the sequence ends.
 */
using DG.Tweening;
using Game.Hud.Modals;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Notification
{
    public class UnlockPopup : AbstractModal
    {
        public Image UnlockableImage;
        public TMPro.TextMeshProUGUI PopupTitle;
        public TMPro.TextMeshProUGUI UnlockableTitle;
        public TMPro.TextMeshProUGUI UnlockableDescription;
        public CanvasGroup PopupGroup;
        public RectTransform PopupRect;
        public RectTransform ShineRect;
        public GameObject ResearchIcon;
        public GameObject AchievementIcon;

        public CachedLocalizedString LsResearchUnlocked;
        public CachedLocalizedString LsAchievementUnlocked;

        /// <summary>
        /// The popup moves between y -50 and y -150, and the shine sweeps from x -700 to x 700.
        /// </summary>
        private const float EndPosition = -150;
        private const float StartPosition = -50;
        private const float ShowTime = 2;
        private const float ShineMoveDistance = 700;

        private Sequence unlockShowSequence;
        
        protected override void Awake()
        {
            PopupGroup.alpha = 0;
            UnlockableImage.gameObject.SetActiveWithCheck(false);
            PopupRect.anchoredPosition = new Vector2(PopupRect.anchoredPosition.x, StartPosition);
            ShineRect.anchoredPosition = new Vector2(-ShineMoveDistance, ShineRect.anchoredPosition.y);
            
            // The fade and slide in run together for 0.5 s, then a 0.3 s punch follows. The shine
            // and slide-out steps carry their own delays of 1 and 2 s, the fade runs alongside the
            // slide out, and Hide runs last.
            unlockShowSequence = DOTween.Sequence()
                .Join(PopupGroup.DOFade(1, 0.5f))
                .Join(PopupRect.DOAnchorPosY(EndPosition, 0.5f).SetEase(Ease.InOutSine))
                .Append(PopupRect.DOPunchScale(new Vector3(0.3f, 0.3f, 0.3f), 0.3f, 2, 0))
                .Append(ShineRect.DOAnchorPosX(ShineMoveDistance, 0.5f).SetDelay(1))
                .Append(PopupRect.DOAnchorPosY(StartPosition, 0.5f).SetEase(Ease.InOutSine).SetDelay(2))
                .Join(PopupGroup.DOFade(0, 0.5f))
                .AppendCallback(Hide)
                .SetAutoKill(false)
                .OnKill(() => unlockShowSequence = null);
        }

        private void OnDestroy()
        {
            // Killing the sequence stops tweens on UI that is being destroyed, and OnKill nulls
            // the field.
            unlockShowSequence?.Kill();
        }

        public void Show(string title, string description, UnlockableType unlockableType, Sprite sprite = null)
        {
            UnlockableTitle.text = title;
            UnlockableDescription.text = description;
            
            // Without a sprite the image is left as it is, which is hidden from Awake unless an
            // earlier Show enabled it.
            if (sprite != null)
            {
                UnlockableImage.gameObject.SetActive(true);
                UnlockableImage.sprite = sprite;
            }

            // Any type other than Research, which here means Achievement, gets the achievement
            // icon and heading.
            if (unlockableType == UnlockableType.Research)
            {
                AchievementIcon.SetActive(false);
                ResearchIcon.SetActive(true);
                
                PopupTitle.text = LsResearchUnlocked.GetLocalizedString();
            }
            else
            {
                AchievementIcon.SetActive(true);
                ResearchIcon.SetActive(false);
                
                PopupTitle.text = LsAchievementUnlocked.GetLocalizedString();
            }

            base.Show();
            // Restart replays from the start, and the final Hide callback closes the popup through
            // DestroyLate, which destroys the object.
            unlockShowSequence.Restart();
        }
        
        public enum UnlockableType
        {
            Achievement,
            Research
        }
    }
}
