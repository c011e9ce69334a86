/*
 * Shows an installed upgrade's title, highlighted long description and optional extra elements,
 * unless the player has opted out. The opt-out is read from player settings in Awake and saved by
 * DoNotShowAgainClicked, which also hides the modal.
 */
using Game.Hud.Elements;
using TMPro;
using Utils;

namespace Game.Hud.Modals
{
    public class UpgradeInstallationModal : AbstractModal
    {
        public TextMeshProUGUI Title;
        public TextMeshProUGUI Description;
        public CustomElementHolder CustomElementHolder;

        private bool hasToShowModal;
        
        protected override void Awake()
        {
            base.Awake();
            hasToShowModal = PlayerSettings.GetShowModalAfterUpgrade();
        }

        public void Show(ResearchController.ResearchItem researchItem)
        {
            // When the player has opted out, Show only hides the modal and fills in nothing.
            if (!hasToShowModal)
            {
                Hide();
                return;
            }
            
            Title.text = researchItem.Title;
            Description.text = StringUtils.ReplaceHighlight(researchItem.DescriptionLong);
            // Without extra content, the holder's old elements are cleared and the holder is
            // hidden, so elements from an earlier upgrade are not left showing.
            if (researchItem.AdditionalContent != null)
            {
                CustomElementHolder.gameObject.SetActive(true);
                CustomElementHolder.CreateElements(researchItem.AdditionalContent);
            }
            else
            {
                CustomElementHolder.ClearElements();
                CustomElementHolder.gameObject.SetActive(false);
            }

            Show();
        }

        public void DoNotShowAgainClicked()
        {
            hasToShowModal = false;
            PlayerSettings.SetShowModalAfterUpgrade(hasToShowModal);
            Hide();
        }
    }
}
