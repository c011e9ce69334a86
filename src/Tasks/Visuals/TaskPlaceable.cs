/*
 * Board placeable that loads the task icon prefab and, once that object is loaded, hands the
 * stored sub-task to its TaskBoardIcon with 0f as the second argument.
 */
using Game.Placeables.Items;
using Game.Tasks.SubTasks;
using UnityEngine;

namespace Game.Tasks.Visuals
{
    public class TaskPlaceable : AddressablePlaceable
    {
        private SubTask subTask;

        public TaskPlaceable(SubTask task) : base("Placeables/Task Icon.prefab")
        {
            subTask = task;
        }


        protected override void OnBoardObjectLoaded(BoardPlaceable boardPlaceable)
        {
            base.OnBoardObjectLoaded(boardPlaceable);
            GetBoardObject<TaskBoardIcon>().SetTask(subTask, 0f);
        }
    }
}
