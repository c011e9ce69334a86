/*
 * Lists the subtasks of the assigned Task as SubTaskPanelItem rows, with automatic layout.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Hud;
using Game.Tasks.SubTasks;
using UnityEngine;

namespace Game.Tasks.Visuals
{
    public class SubTaskPanel : AbstractListPanel<SubTask, SubTaskPanelItem>
    {
        public SubTaskPanelItem SubTaskPanelItem;
        public Task Task;

        protected override bool ManualLayout => false;

        List<SubTask> emptyList = new List<SubTask>();

        protected override IList<SubTask> GetItems()
        {
            // With no Task set, the panel gets the shared empty list and shows no rows.
            if (Task == null)
            {
                return emptyList;
            }

            // ToList copies the sequence, so the panel works on a snapshot of SubTasks.
            return Task.SubTasks.ToList();
        }

        protected override SubTaskPanelItem GetItemPrefab()
        {
            return SubTaskPanelItem;
        }
        
    }
}
