/*
 * Exists only so saved data of this type can still be read. Loading it produces a
 * SelectBuildingItemSubTask for the first track item whose TrackSpeedIdx is 0, with "select_track"
 * as the narration key.
 */
using System;
using System.Linq;
using Game.Building.Track;
using Game.Context;
using Object = UnityEngine.Object;

namespace Game.Tasks.SubTasks
{
    [Obsolete]
    public class SelectBuildTrackSubTask
    {
        [Serializable]
        public class SelectBuildTrackSubTaskState : SubTask.SavedSubTaskState
        {
            public override SubTask Load()
            {
                // First throws InvalidOperationException if the repository has no track item with
                // TrackSpeedIdx 0.
                SelectBuildingItemSubTask subTask =
                    new SelectBuildingItemSubTask(Ctx.Deps.BuildingItemRepository.GetItems<TrackItem>().First(trackItem => trackItem.TrackSpeedIdx == 0),
                        "select_track");
                LoadBase(subTask);
                return subTask;
            }

            private SelectBuildTrackSubTaskState()
            {
            }

            public SelectBuildTrackSubTaskState(SubTask item) : base(item)
            {
            }
        }
    }
}
