/*
 * A level script that spawns three free locomotives at fixed station tracks and remembers their
 * reporting numbers. Three event listeners then react to the player. Viewing one of those
 * locomotives, or a reversal whose train could be routed toward one of them, sets a dialog flag. A
 * routing exit then hides the board dialog and clears the flag. The first two listeners remove
 * themselves after they fire once. Save and Load carry the flag and the numbers across a save.
 */
namespace Game.Level {
    using System.Collections.Generic;
    using System.Linq;

    public class Prague : Level {
        public Prague() {
            LevelScript = new PragueScript();
        }

        public class PragueScript : LevelScript {
            readonly HashSet<string> freeLocomotiveNumbers = new HashSet<string>();
            bool dialogUp = false;

            protected override void Start() {
                Context.Ctx.Deps.GameBoard.ActivateAll();
                freeLocomotiveNumbers.Clear();
                // The given track keys must exist at each named station, or the lookup throws.
                freeLocomotiveNumbers.Add(Context.Ctx.Deps.GameControllers.TrainSpawnController.SpawnFreeLocomotive(Context.Ctx.Deps.StationRepository.GetStationByName("Liben").Tracks[4], Railroad.RailroadDirection.West).ReportingNumber);
                freeLocomotiveNumbers.Add(Context.Ctx.Deps.GameControllers.TrainSpawnController.SpawnFreeLocomotive(Context.Ctx.Deps.StationRepository.GetStationByName("Wilson Station").Tracks[4], Railroad.RailroadDirection.East).ReportingNumber);
                freeLocomotiveNumbers.Add(Context.Ctx.Deps.GameControllers.TrainSpawnController.SpawnFreeLocomotive(Context.Ctx.Deps.StationRepository.GetStationByName("Vrsovice").Tracks[3], Railroad.RailroadDirection.East).ReportingNumber);
                Context.Ctx.Deps.EventManager.StartListening(Context.Ctx.Deps.EventManager.TrainDetailShown, TrainInfoShown, true);
                Context.Ctx.Deps.EventManager.StartListening(Context.Ctx.Deps.EventManager.RoutingExited, RightClicked, true);
                Context.Ctx.Deps.EventManager.StartListening(Context.Ctx.Deps.EventManager.TrainDirectionChanged, TrainDirectionChanged, true);
            }

            void TrainInfoShown(object[] attributes) {
                Train.Train train = (Train.Train)attributes[0];
                // The cast throws for an argument that is not a train; only a null one returns
                // here.
                if (train == null) return;
                if (!freeLocomotiveNumbers.Contains(train.ReportingNumber)) return;
                dialogUp = true;
                // Stops listening after the first matching locomotive, so later views of any train
                // are ignored.
                Context.Ctx.Deps.EventManager.StopListening(Context.Ctx.Deps.EventManager.TrainDetailShown, TrainInfoShown);
            }

            void RightClicked(object[] attributes) {
                if (dialogUp) {
                    Context.Ctx.Deps.GameController.HideBoardDialog();
                    dialogUp = false;
                }
            }

            void TrainDirectionChanged(object[] attributes) {
                Train.Train train = (Train.Train)attributes[0];
                // Skips trains whose first vehicle has a control post; only the others are
                // checked.
                if (train.Vehicles.First().HasControlPost) return;
                Railroad.Track track = train.Head as Railroad.Track;
                if (track == null) return;
                // Takes the endpoint in the train's direction of travel: index 1 for East and
                // index 0 otherwise. It goes on only if that endpoint is a semaphore.
                Railroad.Semaphore semaphore = (train.BoardTrain.Direction == Railroad.RailroadDirection.East ? track.EndPoints[1] : track.EndPoints[0]) as Railroad.Semaphore;
                if (semaphore == null) return;
                // From the tracks the interlocking lists as destinations for that semaphore, takes
                // the first one holding one of the free locomotives. If there is none, the train
                // is left alone.
                Railroad.Track possibleStation = Context.Ctx.Deps.GameControllers.Interlocking.GetPossibleDestinations(semaphore, true, false, false).OfType<Railroad.Track>().FirstOrDefault(t => t.Trains.Any(tr => freeLocomotiveNumbers.Contains(tr.ReportingNumber)));
                if (possibleStation == null) return;
                dialogUp = true;
                // Reverses the train and removes this listener, so the redirect happens once.
                train.ReverseAsap();
                Context.Ctx.Deps.EventManager.StopListening(Context.Ctx.Deps.EventManager.TrainDirectionChanged, TrainDirectionChanged);
            }

            public override LevelState Save() {
                // The state stores a reference to the script's own set, not a copy, so later
                // changes to the set also appear in it.
                return new PragueState(dialogUp, freeLocomotiveNumbers);
            }

            public override void Load(LevelState state) {
                // Expects a PragueState; any other LevelState type throws at the cast.
                PragueState pragueState = (PragueState)state;
                dialogUp = pragueState.dialogUp;
                // Clears the set before refilling it, so the numbers from Start are replaced
                // rather than merged with the saved ones.
                freeLocomotiveNumbers.Clear();
                pragueState.freeLocomotivesNumbers.ForEach(freeLocomotiveNumber => freeLocomotiveNumbers.Add(freeLocomotiveNumber));
            }
        
            public class PragueState : LevelState {
                public readonly bool dialogUp;
                public readonly HashSet<string> freeLocomotivesNumbers;

                public PragueState(bool dialogUp, HashSet<string> freeLocomotivesNumbers) {
                    this.dialogUp = dialogUp;
                    this.freeLocomotivesNumbers = freeLocomotivesNumbers;
                }
            }
        }
    }
}
