/*
 * Drives a tutorial task that is fulfilled when a platform is bought at a given station, and fails
 * when the player opens a different station first. Create queues four subtasks for earning money,
 * opening the shop, buying the platform and finding a contract. The constructor subscribes to
 * PlatformBought, so tasks built by Create and by Load both listen until OnDestroy. The nested
 * state saves the station as a SavedStationReference.
 */
using System.Linq;
using Game.Context;
using Game.Railroad;
using Game.Tasks.SubTasks;
using Utils;

namespace Game.Tasks
{
    public class UnlockNewStationTask : Task
    {
        private readonly Railroad.Station stationToUnlock;

        public static UnlockNewStationTask Create(Railroad.Station stationToUnlock, int moneyToGet)
        {
            var task = new UnlockNewStationTask(stationToUnlock);

            task.AddSubTask(new GetMoneySubTask(moneyToGet, "get_money", true, false, false));
            task.AddSubTask(new ClickShopButtonSubTask(stationToUnlock, "open_shop", true, true, true));
            task.AddSubTask(new ClickBuyPlatformButtonSubTask(stationToUnlock));
            task.AddSubTask(new FindContractSubTask(stationToUnlock));

            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);

            return task;
        }

        private UnlockNewStationTask(Railroad.Station stationToUnlock, string uuid = null) : base(uuid)
        {
            var descr = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
                "task_unlock_new_station");
            SetDescription(descr);

            this.stationToUnlock = stationToUnlock;

            Ctx.Deps.EventManager.PlatformBought += OnPlatformBought;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.PlatformBought -= OnPlatformBought;
        }

        private void OnPlatformBought(Track platform)
        {
            // this task stops to make sense if you build a new track in a different station
            // check for this case and make this task failed
            var station = Ctx.Deps.StationRepository.GetStationByName(stationToUnlock.Name);
            // Example: target A is still inactive and the player buys the only active track at
            // station B, so B has one active track and is not A, and the task fails. A second
            // platform at B gives a count of 2 and changes nothing.
            if (
                station.Active == false
                && platform.Station.Tracks.Values.Count(track => track.Active) == 1
                && !Equals(platform.Station, stationToUnlock)
            )
            {
                OnPrincipalGoalFailed();
                return;
            }

            // main goal achieved
            if (platform.Station.Equals(stationToUnlock))
                OnPrincipalGoalFulfilled();
        }

        public override SavedTaskState GetSavedState()
        {
            return new UnlockNewStationTaskState(this);
        }

        [System.Serializable]
        public class UnlockNewStationTaskState : SavedTaskState
        {
            private SavedStationReference stationToUnlock;

            private UnlockNewStationTaskState()
            {
            }

            public UnlockNewStationTaskState(UnlockNewStationTask item) : base(item)
            {
                stationToUnlock = new SavedStationReference(item.stationToUnlock);
            }

            public override Task Load()
            {
                // A missing reference yields a null station through the null-conditional Load.
                var task = new UnlockNewStationTask(stationToUnlock?.Load(), uuid);
                LoadBase(task);
                return task;
            }
        }
    }
}
