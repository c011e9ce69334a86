/*
 * Tracks research. Items are listed, looked up by research alone or with a value, and filtered by
 * category, and each can be checked for completion and value. Research can be completed, reset or
 * applied all at once. Availability can be limited through a settable UnlockingConstraint function
 * and through per-item overrides of the initial locked state.
 */
using System;
using System.Collections.Generic;

namespace Game
{
    public interface IResearchController
    {
        ResearchController.ResearchItem GetResearchItem(ResearchController.Research research);
        ResearchController.ResearchItem GetResearchItem(ResearchController.Research research, int researchValue);
        List<ResearchController.ResearchItem> ResearchItems { get; }
        
        bool HasResearched(ResearchController.Research research);
        int ResearchedValue(ResearchController.Research research);
        
        void CompleteResearch(ResearchController.Research research);
        bool IsAvailable(ResearchController.ResearchItem item);
        void Reset();
        
        /// <summary>
        /// Both parameters are optional and default to null.
        /// </summary>
        void ResearchAll(
            string compatibleWithVersion = null, 
            ISet<ResearchController.ResearchItem> excluding = null
        );
        
        bool CanResearch(ResearchController.Research research);
        bool CanResearch(ResearchController.ResearchItem item);
        
        IEnumerable<ResearchController.ResearchItem> GetResearchItemsByCategory(ResearchController.ResearchCategory category);

        void OverrideInitialResearchState(ResearchController.ResearchItem item, bool locked, bool unlockedOnStart);
        Func<ResearchController.ResearchItem, bool> UnlockingConstraint { get; set; }
    }
}
