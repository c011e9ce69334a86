/*
 * Shows a tunnel's length in the node detail area and, in the level editor, lets it be edited
 * through a text field. Update refreshes the label and field each frame unless an edit is in
 * progress. OnLengthChanged validates changed text, and OnLengthEditEnded commits it to
 * BuildLength.
 */
using Game.LevelEditor;
using Game.Railroad;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Utils;

namespace Game.Hud.NodePanel
{
    public class TunnelDetail : MonoBehaviour, INodeDetail
    {
        public TextMeshProUGUI LengthLabel;
        public TextMeshProUGUI LengthUnitLabel;
        public TMP_InputField LengthField;
        public CachedLocalizedString LsLength;
        public Tunnel Tunnel;

        private bool lengthEditingInProgress;
        private int validLength;

        /// <summary>
        /// In edit mode, the number appears only in the input field, so the label drops it. Outside
        /// edit mode, the field is hidden and the label carries the length in metres.
        /// </summary>
        public void Update()
        {
            if (Tunnel == null)
            {
                return;
            }

            var isEditMode = MainControllerHolder.Current is EditorController;
            LengthField.gameObject.SetActive(isEditMode);
            LengthUnitLabel.gameObject.SetActive(isEditMode);
            var length = Tunnel.BuildLength.ToString();
            LengthLabel.text = isEditMode
                ? LsLength.GetLocalizedString()
                : LsLength.GetLocalizedString() + " " + length + " m";
            // While an edit is in progress, the field and validLength are not overwritten, so
            // typed text survives the per-frame refresh.
            if (!lengthEditingInProgress)
            {
                LengthField.text = length;
                validLength = Tunnel.BuildLength;
            }
        }

        public void FocusTunnel()
        {
            if (Tunnel == null)
            {
                return;
            }
            MainControllerHolder.Current.Highlight(Tunnel.GetBoardNode().GetBounds());
        }

        /// <summary>
        /// Rejected text is replaced by the last accepted length; for example, typing 123456
        /// restores the previous value. Accepted text becomes validLength and marks an edit as in
        /// progress.
        /// </summary>
        [UsedImplicitly]
        public void OnLengthChanged()
        {
            if (Tunnel == null)
            {
                return;
            }
            if (Tunnel.Length.ToString().Equals(LengthField.text))
            {
                return;
            }
            var validated = ParseAndCheckLength();
            if (!validated.HasValue)
            {
                LengthField.text = validLength.ToString();
                return;
            }

            validLength = validated.Value;
            lengthEditingInProgress = true;
        }

        /// <summary>
        /// Commits a valid value to BuildLength and ends the edit, so Update resumes syncing the
        /// field.
        /// </summary>
        [UsedImplicitly]
        public void OnLengthEditEnded()
        {
            var validated = ParseAndCheckLength();
            if (!validated.HasValue)
            {
                LengthField.text = Tunnel.Length.ToString();
                return;
            }

            Tunnel.BuildLength = validated.Value;
            lengthEditingInProgress = false;
        }

        /// <summary>
        /// Returns null for text that is not an integer or that exceeds 99999.
        /// </summary>
        private int? ParseAndCheckLength()
        {
            if (!int.TryParse(LengthField.text, out var parsed) || parsed > 99999)
            {
                return null;
            }

            return parsed;
        }

        /// <summary>
        /// The cast throws InvalidCastException for any node that is not a Tunnel.
        /// </summary>
        public void SetNode(Node node)
        {
            Tunnel = (Tunnel)node;
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void UpdateCopyPasteButtonsVisibility()
        {
            throw new System.NotImplementedException("Copy&Paste not supported by handled Node type");
        }
    }
}
