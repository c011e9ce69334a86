/*
 * Creates and looks up modal dialogs. The static factories get the current controller through
 * MainControllerHolder and either return a builder for a generic dialog or instantiate a prefab
 * from ModalPrefabs next to the controller. Show checks the builder, closes the game button panels
 * and passes the builder to a GenericModal. The query methods search the scene for live modals by
 * type and state, and CloseWithEscape lets the first modal that qualifies handle the Escape key.
 */
using System;
using System.Linq;
using Game.Context;
using Game.Hud.Menu;
using Game.Hud.Modals;
using Game.Score;
using UnityEngine;
using static Game.Hud.Modals.GenericModal;
using Object = UnityEngine.Object;

namespace Game.Hud
{
    public class ModalDialogUiController : MonoBehaviour
    {
        public GameButtons GameButtons;
        public AbstractModal[] ModalPrefabs;

        public void RegisterModal(AbstractModal modal)
        {
            // Replaces the array with a copy one element longer, so the new prefab goes after all
            // existing ones.
            var previous = ModalPrefabs;
            var modalPrefabs = new AbstractModal[this.ModalPrefabs.Length + 1];
            Array.Copy(previous, modalPrefabs, ModalPrefabs.Length);
            modalPrefabs[ModalPrefabs.Length] = modal;
            ModalPrefabs = modalPrefabs;
        }

        [Obsolete("Use <c>CreateStatic</c> instead.")]
        public ModalDialogBuilder Create()
        {
            return new ModalDialogBuilder(this);
        }

        public static bool CloseWithEscape()
        {
            // Stops at the first modal that either blocks Escape or can be closed with it, in the
            // order the scene search returns them. Returns true when Escape was used up.
            foreach (var modal in Object.FindObjectsOfType<AbstractModal>())
            {
                if (modal.IsBlockingEscape())
                    return true;

                if (!modal.CanBeClosedWithEscape())
                    continue;

                modal.Hide();
                return true;
            }

            return false;
        }

        public int ModalsWithFadeOverlayOpenCount()
        {
            return Object.FindObjectsOfType<AbstractModal>()
                .Count(modal => modal.OverlayType == OverlayController.OverlayType.Fade && modal.IsShown());
        }

        public bool IsOptionsConfirmationModalOpened()
        {
            AbstractModal[] modals = Object.FindObjectsOfType<AbstractModal>();
            // Any instance found counts; unlike the fade-overlay count, IsShown is not checked
            // here.
            return modals.Where(modal => modal is UIScaleConfigurationModal || modal is ResolutionConfigurationModal).Count() > 0;
        }

        public bool IsWaveEndScreenOpened()
        {
            WavesScreen[] screens = Object.FindObjectsOfType<WavesScreen>();
            return screens.Any();
        }

        #region Factory methods

        /// <summary>
        /// Create unspawned dialog builder, use Show to spawn
        /// </summary>
        /// <returns>Builder object useful for creating modal dialog</returns>
        public static ModalDialogBuilder CreateStatic()
        {
            return new ModalDialogBuilder(MainControllerHolder.Current.GetModalDialog());
        }

        /// <summary>
        /// Same as CreateStatic, with OnTop set.
        /// </summary>
        public static ModalDialogBuilder CreateTopmostModalDialog()
        {
            return CreateStatic().OnTop(true);
        }

        public static T CreateCustom<T>() where T : AbstractModal
        {
            return MainControllerHolder.Current.GetModalDialog().CreateCustomModal<T>();
        }

        public T CreateCustomModal<T>() where T : AbstractModal
        {
            var old = FindObjectOfType<T>();
            // An existing instance is reused unless its type allows several at once.
            if (old != null && !old.MultipleInstancesPossible)
            {
                return old;
            }

            // The first prefab that is a T is used, so a subclass prefab listed earlier takes
            // precedence.
            var prefab = ModalPrefabs.OfType<T>().FirstOrDefault();
            if (prefab == null)
            {
                Debug.LogWarning("Modal " + typeof(T).Name + " not found");
                return default; // null
            }

            // The new modal is parented to this controller's parent.
            return Instantiate(prefab, transform.parent);
        }

        #endregion

        public void Show(ModalDialogBuilder builder)
        {
            if (builder.ButtonTexts.Count > 2)
            {
                // Only zero to two buttons are supported; three or more throw.
                throw new NotImplementedException("Button count for modal is limited to 2");
            }

            if (GameButtons != null)
            {
                GameButtons.CloseAllPanels();
            }

            var modal = CreateCustom<GenericModal>();
            // CreateCustom returns null when no GenericModal prefab is registered, and Show then
            // does nothing.
            modal?.Show(builder);
        }
    }
}
