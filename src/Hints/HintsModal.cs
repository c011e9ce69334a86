/*
 * Modal that shows hint content with an optional category menu. On enable it starts an
 * Addressables load of each hint's content, with a menu row for hints visible in the menu. When a
 * load completes, it stores an action that hides all content and shows this one, and wires that
 * action to the row. It then runs the action if Show already asked for that hint, or hides the new
 * content. Show runs the stored action or records the id for the load callback, and BoardCleared
 * destroys everything, the modal included.
 */
using System.Collections.Generic;
using Game.Context;
using Game.Hud.Modals;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using Utils;
using Object = UnityEngine.Object;

namespace Game.Hints
{
    public class HintsModal : AbstractModal
    {
        public HintsController HintsController;
        public GameObject CategoryMenu;
        public GameObject HintsContent;
        public Toggle DoNotShow;
        public HintMenuItem HintMenuItem;

        /// <summary>
        /// Maps a hint id to the action that displays its loaded content; kept across enables.
        /// </summary>
        private readonly Dictionary<string, UnityAction> actions = new Dictionary<string, UnityAction>();
        /// <summary>
        /// Ids whose content is still loading; Add returning false stops a second load of the same
        /// hint.
        /// </summary>
        private readonly HashSet<string> loadingIds = new HashSet<string>();
        /// <summary>
        /// Only one pending request is kept: a later Show for an unloaded hint replaces it.
        /// </summary>
        private string hintIdToShow = null;
        private bool showMenu;

        protected override void Awake()
        {
            base.Awake();
            // Taken from the context, replacing any value assigned in the inspector.
            HintsController = Ctx.Deps.GameControllers.HintsController;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            foreach (var hint in HintsController.Hints)
            {
                // Actions persist across enables, so content and menu rows are created only for
                // hints without a registered action or a load in progress.
                if (!actions.ContainsKey(hint.Id) && loadingIds.Add(hint.Id))
                {
                    HintMenuItem hintMenuItem = null;
                    if (hint.VisibleInMenu)
                    {
                        hintMenuItem = Instantiate(HintMenuItem, CategoryMenu.transform);
                        hintMenuItem.SetItem(hint.Id, hint.Icon, hint.Title);
                    }

                    hint.ContentObject(HintsContent.transform).Completed += AsyncUtils.CompletedCallback<GameObject>((handle => {
                        UnityAction action = () => ShowContent(handle.Result);
                        loadingIds.Remove(hint.Id);
                        actions.Add(hint.Id, action);
                        if (hintMenuItem != null)
                        {
                            hintMenuItem.SetAction(action);
                        }

                        // Handles a Show call that arrived before this load finished; the menu
                        // visibility requested then is applied now.
                        if (hintIdToShow == hint.Id)
                        {
                            action();
                            hintIdToShow = null;
                            CategoryMenu.gameObject.SetActive(showMenu);
                        }
                        else
                        {
                            // Freshly loaded content starts hidden until its action runs.
                            handle.Result.gameObject.SetActive(false);
                        }
                    }));
                }
            }
        }

        protected override void BoardCleared()
        {
            base.BoardCleared();

            if (HintsContent == null)
            {
                return;
            }

            foreach (Transform item in HintsContent.transform)
            {
                Destroy(item.gameObject);
            }

            foreach (Transform item in CategoryMenu.transform)
            {
                Destroy(item.gameObject);
            }

            // Clears the actions so content destroyed above is not shown again from this modal.
            actions.Clear();
            Destroy(gameObject);
        }

        private void ShowContent(GameObject gameObject)
        {
            HideAll();

            gameObject.SetActive(true);
        }

        private void HideAll()
        {
            if (HintsContent == null)
            {
                return;
            }

            foreach (Transform item in HintsContent.transform)
            {
                item.gameObject.SetActive(false);
            }

            foreach (Transform item in CategoryMenu.transform)
            {
                var hintMenuItem = item.GetComponent<HintMenuItem>();
                if (hintMenuItem != null)
                {
                    // Menu rows stay visible only for hints HasSeen reports as seen; children
                    // without a HintMenuItem keep their state.
                    item.gameObject.SetActive(HintsController.HasSeen(hintMenuItem.HintId));
                }
            }

            // Syncs the toggle from the controller each time content is shown.
            DoNotShow.isOn = Ctx.Deps.GameControllers.HintsController.DoNotShowAgain;
        }

        public void DoNotShowToggleUpdated()
        {
            Ctx.Deps.GameControllers.HintsController.DoNotShowAgain = DoNotShow.isOn;
        }

        public void Show(string id, bool showMenu)
        {
            base.Show();
            this.showMenu = showMenu;
            if (actions.ContainsKey(id))
            {
                CategoryMenu.gameObject.SetActive(this.showMenu);
                actions[id]();
            }
            else
            {
                // The menu stays visible while content loads; the load callback then applies
                // showMenu.
                CategoryMenu.gameObject.SetActive(true);
                hintIdToShow = id;
            }
        }

        public void DoNotShowClicked()
        {
            // Sets the toggle, then pushes its value to the controller before closing.
            DoNotShow.isOn = true;
            DoNotShowToggleUpdated();
            Hide();
        }
    }
}
