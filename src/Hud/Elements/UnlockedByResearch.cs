/*
 * Locks the selectable children of its object until at least one research in UnlockedBy is
 * completed, optionally up to a minimum value given by ResearchedValue. Awake attaches a Tooltip
 * to each selectable that lacks one and routes every tooltip found through
 * UnlockByMessageAppender, which adds a lock explanation while nothing is researched. The lock
 * state is recomputed on enable, on level start and when a listed research completes. While
 * locked, pressing the object opens the research view for the first listed research. Editor mode
 * disables the component.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Game.Context;
using Game.Level;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

#pragma warning disable 0649

namespace Game.Hud.Elements
{
    public class UnlockedByResearch : MonoBehaviour, IPointerDownHandler
    {
        public List<ResearchController.Research> UnlockedBy;
        /// <summary>
        /// When set, a research counts only once its researched value reaches this number; when
        /// null, any completed research counts.
        /// </summary>
        public int? ResearchedValue;

        private CachedLocalizedString   lsUnlockedBy;
        private CachedLocalizedString lsLockedByMap;

        private List<Selectable> interactables;
        private List<Tooltip>    tooltips;
        
        private bool unlocked;


        private void Awake()
        {
            // Disabling here also makes RefreshUnlockedState return early, so in the editor the
            // children keep their interactable state.
            if (Ctx.Deps.CurrentMode == GameMode.Editor)
                enabled = false;
            
            // GetComponentsInChildren includes components on this object itself as well as on its
            // descendants.
            interactables = new List<Selectable>(GetComponentsInChildren<Selectable>());
            tooltips      = new List<Tooltip>(GetComponentsInChildren<Tooltip>());

            foreach (var interactable in interactables)
            {
                // Selectables that already carry a Tooltip are in the tooltips list, so only the
                // rest get a new one.
                if (interactable.GetComponent<Tooltip>() != null)
                    continue;
                var tooltip = interactable.gameObject.AddComponent<Tooltip>();
                tooltips.Add(tooltip);
            }

            foreach (var tooltip in tooltips)
            {
                tooltip.TooltipAppender = UnlockByMessageAppender;
            }

            lsUnlockedBy      = new CachedLocalizedString(Ctx.Deps.LocalizationController.UiTableReference, "unlocked_by");
            lsLockedByMap = new CachedLocalizedString(Ctx.Deps.LocalizationController.UiTableReference, "research_locked_for_level_hint");
        }

        private void UnlockByMessageAppender(string messageToAppendTo, System.Action<string> resultHandler)
        {
            // The message passes through unchanged in editor mode or when there is no research to
            // name; only an empty list logs a warning, not a null one.
            if (Ctx.Deps.CurrentMode == GameMode.Editor || UnlockedBy == null || UnlockedBy.Count == 0)
            {
                resultHandler.Invoke(messageToAppendTo);
                if (UnlockedBy?.Count == 0)
                    Debug.LogWarning($"UnlockedByResearch enabled without Research being set before OnEnable");
                return;
            }

            // Any single researched entry unlocks the element, so the tooltip text stays
            // unmodified.
            foreach (var research in UnlockedBy)
            {
                if (IsResearched(research))
                {
                    resultHandler.Invoke(messageToAppendTo);
                    return;
                }
            }

            StringBuilder sb = new StringBuilder();
            // An existing message is kept above the lock text, with a blank line between them.
            if (!StringUtils.IsNullEmptyOrWhiteSpace(messageToAppendTo))
            {
                sb.Append(messageToAppendTo);
                sb.Append("\n\n");
            }
            
            int stringsFilled = 0;
            // Economy levels list each locking research by its title; other scoring models, or no
            // current level, show one generic hint instead.
            if (Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == ScoringModel.Economy)
            {
                foreach (var research in UnlockedBy)
                {
                    var researchItem = GetResearchItem(research);
                    if (researchItem != null)
                        lsUnlockedBy.FillLocalizedStringOnce(s =>
                        {
                            sb.Append(s);
                            sb.Append("\n");

                            // Localized lines arrive through callbacks, so a counter tracks them
                            // and the combined text is delivered once the count equals
                            // UnlockedBy.Count. Example: two researches give two callbacks, and
                            // the handler runs on the second.
                            if (++stringsFilled == UnlockedBy.Count)
                            {
                                resultHandler.Invoke(sb.ToString());
                            }
                        }, researchItem.Title);
                }
            }
            else
            {
                lsLockedByMap.FillLocalizedStringOnce(s =>
                {
                    sb.Append(s);
                    resultHandler.Invoke(sb.ToString());
                });
            }
        }

        private void OnEnable()
        {
            // These subscriptions are undone in OnDisable, so a disabled component receives no
            // research or level events.
            Ctx.Deps.EventManager.ResearchCompleted += ResearchCompleted;
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.LevelStarted, LevelStarted, false);

            RefreshUnlockedState();
        }
        
        private void OnDisable()
        {
            Ctx.Deps.EventManager.ResearchCompleted -= ResearchCompleted;
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.LevelStarted, LevelStarted);
        }

        private void LevelStarted(object[] obj)
        {
            RefreshUnlockedState();
        }
        
        private void ResearchCompleted(ResearchController.ResearchItem researchItem)
        {
            // Completions of research that is not in UnlockedBy are ignored.
            if (researchItem != null && (UnlockedBy?.Contains(researchItem.Research) ?? false))
                RefreshUnlockedState();
        }

        private void RefreshUnlockedState()
        {
            // With a null list nothing changes, and unlocked keeps its last value.
            if (UnlockedBy == null)
                return;

            if (!enabled)
                return;

            // An empty list means there is no requirement, so the element starts unlocked.
            unlocked = UnlockedBy.Count == 0;

            foreach (var research in UnlockedBy)
            {
                if (IsResearched(research))
                {
                    unlocked = true;
                    break;
                }
            }
            
            foreach (var interactable in interactables)
            {
                interactable.interactable = unlocked;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // A press only has an effect while the element is locked, and then it targets the
            // first entry in UnlockedBy.
            if (unlocked)
                return;
            
            if (Ctx.Deps.GameControllers != null)
                Ctx.Deps.GameButtons.ShowResearch(GetResearchItem(UnlockedBy.First()));
        }

        private bool IsResearched(ResearchController.Research researchItem)
        {
            // With a threshold, the researched value must reach it. Example: ResearchedValue 2 and
            // a current value of 1 returns false; a value of 2 or more returns true.
            if ((ResearchedValue != null) &&
                (Ctx.Deps.ResearchController.ResearchedValue(researchItem) < (int) ResearchedValue))
                return false;

            if ((ResearchedValue == null) && 
                !Ctx.Deps.ResearchController.HasResearched(researchItem))
                return false;
            return true;
        }

        private ResearchController.ResearchItem GetResearchItem(ResearchController.Research research)
        {
            // With a threshold, the item for that value is looked up, so tooltips and the research
            // view name that specific item.
            if (ResearchedValue != null)
                return Ctx.Deps.ResearchController.GetResearchItem(research, (int) ResearchedValue);
            else
                return Ctx.Deps.ResearchController.GetResearchItem(research);
        }
    }
}
