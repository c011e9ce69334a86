/*
 * Handles the player's route-setting on the rail board. The player selects either a signal or a
 * train waiting to spawn, and the code computes and animates the reachable destinations, previews
 * a candidate path to a preselected connection, and then creates, queues or deletes paths through
 * the interlocking. Selection state is shared by all methods: the selected semaphore or train, the
 * preselected connection, the alternative paths and the candidate path. ClearSelection undoes the
 * highlights and resets that state, and each new selection calls it first. FixedUpdate keeps the
 * destinations and candidate highlight current while a selection exists, and tries to realise the
 * head of every Auto semaphore's route queue. Event listeners and the cycle input are attached in
 * OnEnable and detached in OnDisable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Core.Internal;
using DG.Tweening;
using FMODUnity;
using Game.Railroad;
using Game.Train;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Game
{
	public class RoutingController : Controller.AbstractController, IRoutingController
	{
		public Semaphore SelectedSemaphore => selectedSemaphore;
		public Train.Train TrainSelectedToSpawn => trainSelectedToSpawn;

		private Semaphore selectedSemaphore;
		private Train.Train trainSelectedToSpawn;

		/// <summary>
		/// Destination chosen before committing the route; it drives possiblePaths and the
		/// candidate highlight, and null means none is chosen.
		/// </summary>
		private Connection preselectedConnection;
		/// <summary>
		/// Replaced at runtime by each refresh and set to null by ClearSelection, so every reader
		/// treats null as empty.
		/// </summary>
		[SerializeField] private List<Connection> possibleDestinations;

		/// <summary>
		/// Alternative routes from selectedSemaphore to preselectedConnection, recomputed on every
		/// candidate refresh.
		/// </summary>
		private List<Path> possiblePaths = new List<Path>();
		private Path candidatePath;
		/// <summary>
		/// Set to true once the player cycles paths, so later refreshes keep that choice instead of
		/// snapping back to the default path.
		/// </summary>
		private bool candidatePathSetManually;


		/// <summary>
		/// Staggered destination animation; its OnKill callback resets this field to null.
		/// </summary>
		private Sequence highlightPossibleDestinationsSequence;

		/// <summary>
		/// Passed as allowNonFreeNodes, so occupied destinations become selectable and are queued
		/// instead of being refused.
		/// </summary>
		public bool QueuingAllowed => Deps.ResearchController.HasResearched(ResearchController.Research.AutoRoutingQueue);

		public bool IsConnectionPreselected => preselectedConnection != null;

		#region MonoBehaviour

		private void OnEnable()
		{
			Deps.EventManager.StartListening(Deps.EventManager.TrainDirectionChanged, DeallocatePath);
			Deps.EventManager.StartListening(Deps.EventManager.TrainSpawned, OnTrainSpawned);

			Deps.InputActions.GameControls.Cycle.performed += CyclePossiblePaths;
		}

		private void OnDisable()
		{
			Deps.EventManager.StopListening(Deps.EventManager.TrainDirectionChanged, DeallocatePath);
			Deps.EventManager.StopListening(Deps.EventManager.TrainSpawned, OnTrainSpawned);

			Deps.InputActions.GameControls.Cycle.performed -= CyclePossiblePaths;
		}


		private void OnDestroy()
		{
			highlightPossibleDestinationsSequence?.Kill();
			highlightPossibleDestinationsSequence = null;
		}

		protected override void FixedUpdate()
		{
			base.FixedUpdate();

			// Refreshed every physics step because occupancy, and the shunting modifier key, can
			// change the reachable set while a selection is held.
			if (selectedSemaphore != null || trainSelectedToSpawn != null)
			{
				UpdatePossibleDestinations();
			}

			if (selectedSemaphore != null && preselectedConnection != null)
			{
				UpdateCandidatePathHighlight();
			}

			foreach (var semaphore in Deps.NodeRepository.GetSemaphores())
			{
				Path path = null;
				// Only the head of each Auto semaphore's queue is tried, which keeps queued
				// destinations in the order they were entered.
				if (semaphore.Type == Semaphore.SemaphoreType.Auto && semaphore.AutoRouteQueue != null)
				{
					var destination = semaphore.AutoRouteQueue.First;
					if (destination != null)
					{
						path = Deps.GameControllers.Interlocking.GetPath(semaphore, destination.Value, false);
					}
				}

				if (path != null)
				{
					// When a path is returned, it is created from its origin and destination, then
					// reported done to the origin via AutoRouteDone so the queue can advance, then
					// decorated and announced.
					Deps.GameControllers.Interlocking.CreatePath(path.Origin, path.Destination, false);
					path.Origin.AutoRouteDone(path.Destination);

					Deps.GameBoard.CreatePathDecoration(path.Origin, path.Route);
					Deps.EventManager.TriggerEvent(Deps.EventManager.PathCreated, path);
				}
			}
		}

		#endregion


		public void TrainSelectedForSpawn(Train.Train trainToSpawn)
		{
			// A train selection and a semaphore selection are exclusive, so the old one is cleared
			// before UpdatePossibleDestinations takes its train branch.
			ClearSelection();
			trainSelectedToSpawn = trainToSpawn;

			UpdatePossibleDestinations();
		}

		public void NodeSelectedForRoute([CanBeNull] Semaphore newSelectedSemaphore)
		{
			if (!newSelectedSemaphore.Active)
			{
				return;
			}

			if (!newSelectedSemaphore.IsActing)
			{
				return;
			}

			// Reselecting the same semaphore returns early, so its highlight animation is not
			// restarted.
			if (selectedSemaphore == newSelectedSemaphore)
			{
				return;
			}

			ClearSelection();

			selectedSemaphore = newSelectedSemaphore;
			UpdatePossibleDestinations();

			// select semaphore
			selectedSemaphore?.BoardSemaphore?.Select();
		}

		public void ConnectionPreselectedForRoute(Connection connection)
		{
			if (selectedSemaphore == null)
			{
				return;
			}

			// A null connection is accepted and clears the preselection;
			// UpdateCandidatePathHighlight then empties possiblePaths and removes the old
			// candidate highlight.
			if (connection != null && !possibleDestinations.Contains(connection))
			{
				return;
			}

			preselectedConnection = connection;

			UpdateCandidatePathHighlight();
		}

		private void UpdateCandidatePathHighlight()
		{
			// The first path flagged IsDefault, otherwise the first path, otherwise null when the
			// list is empty.
			Path DefaultPath() => possiblePaths.FirstOrDefault(path => path.IsDefault) ?? possiblePaths.FirstOrDefault();

			if (preselectedConnection == null)
			{
				possiblePaths.Clear();
			}
			else
			{
				// The shunting modifier is read on each call, so pressing or releasing it changes
				// the alternatives on the next FixedUpdate.
				possiblePaths = Deps.GameControllers.Interlocking.GetPossiblePaths(selectedSemaphore, preselectedConnection, ShuntingModifKeyPressed(), false, false).ToList();
			}

			Path updatedCandidatePath;
			// Example: if the player cycled to the second of three paths and it is still offered,
			// it is kept; if it vanished, the default is taken and the manual flag is reset.
			if (candidatePath == null || !possiblePaths.Contains(candidatePath))
			{
				updatedCandidatePath = DefaultPath();
				candidatePathSetManually = false;
			}
			else
			{
				updatedCandidatePath = candidatePathSetManually
					? candidatePath
					: DefaultPath();
			}

			// An unchanged candidate is not repainted, which avoids flicker from the per-step
			// refresh.
			if (Equals(updatedCandidatePath, candidatePath))
			{
				if (candidatePath == null)
				{
					return;
				}

				var nodeState = candidatePath.Destination.GetBoardNode().State;
				return;
			}

			// The old highlight must be removed before assigning, because
			// RemoveCandidatePathHighlight also sets candidatePath to null.
			RemoveCandidatePathHighlight(candidatePath);
			candidatePath = updatedCandidatePath;
			HighlightCandidatePath(candidatePath);
		}

		/// <summary>
		/// Deselects the board nodes inside the route. The first node is always skipped, and the
		/// last is skipped unless previewPath is set. For route A,B,C,D it deselects B and C, or B,
		/// C and D in preview mode. Outside preview mode it also drops the candidate state.
		/// </summary>
		public void RemoveCandidatePathHighlight(Path hightlightedPath, bool previewPath = false)
		{
			if (hightlightedPath == null)
			{
				return;
			}

			foreach (var node in hightlightedPath.Route)
			{
				if (node == hightlightedPath.Route.First())
				{
					continue;
				}

				if (!previewPath && node == hightlightedPath.Route.Last())
				{
					break;
				}

				var boardNode = node.GetBoardNode();
				if (boardNode != null)
				{
					boardNode.Deselect();
				}
			}

			if (!previewPath)
			{
				candidatePath = null;
				candidatePathSetManually = false;
			}
		}

		/// <summary>
		/// Mirrors RemoveCandidatePathHighlight with the same node range, marking nodes as
		/// routed-through instead of deselecting them.
		/// </summary>
		public void HighlightCandidatePath(Path pathToHighlight, bool previewPath = false)
		{
			if (pathToHighlight == null)
			{
				return;
			}

			foreach (var node in pathToHighlight.Route)
			{
				if (node == pathToHighlight.Route.First())
				{
					continue;
				}

				if (!previewPath && node == pathToHighlight.Route.Last())
				{
					break;
				}

				var boardNode = node.GetBoardNode();
				if (boardNode != null)
				{
					boardNode.HighlightForRouteThrough();
				}
			}
		}

		/// <summary>
		/// Completes the current selection with a clicked connection. With a semaphore selected it
		/// builds or queues a route; with a train selected it tries to spawn the train there.
		/// Returns true when the click was consumed.
		/// </summary>
		public bool NodeSelectedForRoute(Connection connection)
		{
			if (selectedSemaphore != null)
			{
				Semaphore semaphore = selectedSemaphore;
				if (possibleDestinations?.Contains(connection) != true)
				{
					return false;
				}

				// The shunting and perpetual keys are read at click time, so they decide the kind
				// of path created.
				var path = CreatePath(semaphore, connection, ShuntingModifKeyPressed(), PerpetualKeyPressed());

				// Cleared before chaining, so the next semaphore is selected from a clean state.
				ClearSelection();

				if (Deps.ResearchController.HasResearched(ResearchController.Research.AutomaticChaining) // Feature may have been disabled
				    && path != null
				    && path.NextSemaphore is
					    {
						    Type: not Semaphore.SemaphoreType.None,
						    // Do not automatically start a path if a perpetual path already exists
						    PerpetualAutoRouteTo: null
					    } nextSemaphore)
				{
					// Selecting the path's end signal lets the player keep routing. The call still
					// passes the Active and IsActing checks of the semaphore overload.
					NodeSelectedForRoute(nextSemaphore);
				}

				return true;
			}

			// Check if manual train reservation finished
			if (trainSelectedToSpawn != null)
			{
				// Make sure both nodes are free before reserving the train
				var track = connection as Railroad.Track;
				if (track == null)
				{
					return false;
				}

				if (track.AllocationState != Node.State.Free)
				{
					return false;
				}

				if (!track.Active)
				{
					return false;
				}

				// Reuse-type trains spawn in the coach yard reached through the clicked track's
				// CoachYardEntry end point, not at a platform.
				if (trainSelectedToSpawn.IsReuseType)
				{
					var coachYardEntry = track.EndPoints.OfType<CoachYardEntry>().SingleOrDefault();
					if (coachYardEntry == null)
					{
						return false;
					}

					var coachYard = coachYardEntry.CoachYard;
					if (coachYard == null)
					{
						return false;
					}

					Deps.GameControllers.TrainSpawnController.SpawnTrainInCoachYard(trainSelectedToSpawn, coachYard, Deps.InputController.SecondaryModifKeyPressed());
				}
				else
				{
					// Other trains need a platform track with a sink at the station of their first
					// scheduled stop.
					if (track.Station == null)
					{
						return false;
					}

					if (track.Station != trainSelectedToSpawn.FirstScheduled.Station)
					{
						return false;
					}

					if (!track.HasSink)
					{
						return false;
					}

					Deps.GameControllers.TrainSpawnController.SpawnManuallyAcceptedTrainInStation(trainSelectedToSpawn, track.StationNumber);
				}
				// OnTrainSpawned would also clear this selection, but the selection is cleared
				// here in any case once the spawn call is made.
				ClearSelection();

				return true;
			}

			return false;
		}

		public Path CreatePath(Semaphore semaphore, Connection connection, bool shunting, bool perpetual = false)
		{
			if (semaphore == null || connection == null)
			{
				return null;
			}

			if (!connection.Active)
			{
				return null;
			}

			// Destinations are checked again with the given shunting flag and QueuingAllowed,
			// since callers other than the click handler use this method.
			if (!Deps.GameControllers.Interlocking.GetPossibleDestinations(semaphore, shunting, QueuingAllowed, false).Contains(connection))
			{
				return null;
			}

			Path path;
			// A semaphore that already has queued routes gets no direct path; the new destination
			// goes to the back of its queue to keep the order.
			if (semaphore.AutoRouteQueue.Count == 0)
			{
				if (candidatePath != null && candidatePath.Origin == semaphore && candidatePath.Destination == connection)
				{
					// A copy is kept because RemoveCandidatePathHighlight sets candidatePath to
					// null before the interlocking receives it.
					var candidatePathCopy = candidatePath;
					RemoveCandidatePathHighlight(candidatePath);
					path = Deps.GameControllers.Interlocking.CreatePath(candidatePathCopy, shunting);
				}
				else
				{
					path = Deps.GameControllers.Interlocking.CreatePath(semaphore, connection, shunting);
				}
			}
			else
			{
				path = null;
			}

			Path queuedPath = null;
			// A refused or deferred path is enqueued, its planned route is decorated when one
			// exists, and PathNotCreated lets listeners give feedback.
			if (path == null)
			{
				semaphore.EnqueueAutoRoute(connection);
				queuedPath = Deps.GameControllers.Interlocking.GetPath(semaphore, connection, false, true);
				if (queuedPath != null)
				{
					Deps.GameBoard.CreatePathDecoration(queuedPath.Origin, queuedPath.Route);
				}

				Deps.EventManager.TriggerEvent(Deps.EventManager.PathNotCreated, semaphore, connection);
			}

			if (perpetual && Deps.ResearchController.HasResearched(ResearchController.Research.AutoRoutingQueue))
			{
				semaphore.PerpetualAutoRouteTo = connection;
			}

			var route = path?.Route;
			if (route == null)
			{
				// A queued destination returns its planned path, so callers such as TwoSignalsSensor
				// count it as routed; it is not refreshed or announced as created.
				return queuedPath;
			}

			// Each board node on the new route is refreshed so it shows its allocated state before
			// the decoration is drawn.
			route
				.Select(n => n.GetBoardNode())
				.Where(Utils.ObjectUtils.NotNull)
				.ForEach(boardNode => { boardNode.Refresh(); });

			Deps.GameBoard.CreatePathDecoration(path.Origin, path.Route);
			Deps.EventManager.TriggerEvent(Deps.EventManager.PathCreated, path);

			return path;
		}

		public void ClearSelection(bool notify = false, [CanBeNull] Path previewPath = null)
		{
			// The animation is completed first, which runs its pending callbacks now, so none of
			// them re-highlights a connection after the deselection below.
			if (highlightPossibleDestinationsSequence != null && highlightPossibleDestinationsSequence.IsPlaying())
			{
				highlightPossibleDestinationsSequence.Complete();
			}

			// With a preview path only that path's nodes are deselected, its destination included,
			// and candidatePath is not touched.
			if (previewPath != null)
			{
				RemoveCandidatePathHighlight(previewPath, previewPath: true);
			}
			else
			{
				RemoveCandidatePathHighlight(candidatePath);
			}

			RemovePossibleDestinationHighlight();

			// deselect semaphore
			if (selectedSemaphore != null && selectedSemaphore.BoardSemaphore != null)
			{
				selectedSemaphore.BoardSemaphore.Deselect();
			}

			if (notify)
			{
				Deps.EventManager.TriggerEvent(Deps.EventManager.RoutingExited);
			}

			// Reset after the visuals are undone, because the removal steps above read these
			// fields.
			selectedSemaphore = null;
			possibleDestinations = null;
			preselectedConnection = null;
			possiblePaths?.Clear();
			trainSelectedToSpawn = null;
		}

		public void Clear()
		{
			ClearSelection();
		}

		private void UpdatePossibleDestinations()
		{
			var newPossibleDestinations = new List<Connection>();
			if (selectedSemaphore != null)
			{
				newPossibleDestinations = Deps.GameControllers.Interlocking.GetPossibleDestinations(selectedSemaphore, shunting: ShuntingModifKeyPressed(), allowNonFreeNodes: QueuingAllowed, allowInactiveNodes: false).ToList();
			}
			else if (trainSelectedToSpawn != null)
			{
				// Reuse-type trains may target the tracks joined to their station's coach-yard
				// entry. Other trains may target sink tracks of their first scheduled station, in
				// reverse order, which also sets the animation order.
				var tracks = trainSelectedToSpawn.IsReuseType
					? trainSelectedToSpawn.FirstScheduled.Station.CoachYard.EndPoints.OfType<CoachYardEntry>().Single().Connections.OfType<Railroad.Track>()
					: trainSelectedToSpawn.FirstScheduled.Station.Tracks.Values.Where(track => track.HasSink).Reverse();

				foreach (var track in tracks)
				{
					if (track.AllocationState == Node.State.Free)
					{
						newPossibleDestinations.Add(track.Connection);
					}
				}
			}

			// No need to refresh if the possible destinations have not changed since the last check
			if (!possibleDestinations.IsNullOrEmpty() && possibleDestinations.Count == newPossibleDestinations.Count && possibleDestinations.All(newPossibleDestinations.Contains))
			{
				return;
			}

			RemovePossibleDestinationHighlight();
			possibleDestinations = newPossibleDestinations;
			AnimatedHighlightPossibleDestinations();
		}

		/// <summary>
		/// Builds a staggered highlight in which each connection flashes HighlightForRouteTo, then
		/// settles to PossibleToRouteTo. Join starts each flash together with the previous settle,
		/// so three connections flash at 0.05, 0.10 and 0.15 s and settle at 0.09, 0.14 and 0.19 s.
		/// The true argument makes the delays ignore the time scale, so they also run while the
		/// game is paused.
		/// </summary>
		private void AnimatedHighlightPossibleDestinations()
		{
			if (possibleDestinations.IsNullOrEmpty())
			{
				return;
			}

			highlightPossibleDestinationsSequence = DOTween.Sequence();
			possibleDestinations.ForEach(connection =>
			{
				// In train mode occupied connections stay unlit, which matters for lists added
				// through AddPossibleDestinations.
				if (trainSelectedToSpawn != null && connection.AllocationState != Node.State.Free)
				{
					return;
				}

				highlightPossibleDestinationsSequence.Join(DOVirtual.DelayedCall(0.05f,
					                                               () => { connection.BoardConnection?.HighlightForRouteTo(); }
					                                               , true))
				                                     .Append(DOVirtual.DelayedCall(0.04f,
					                                             () => { connection.BoardConnection?.PossibleToRouteTo(); }
					                                             , true));
			});
			highlightPossibleDestinationsSequence.OnKill(() =>
			{
				highlightPossibleDestinationsSequence = null;
			}).Play();
		}

		private bool ShuntingModifKeyPressed()
		{
			return Deps.InputController.SecondaryModifKeyPressed();
		}

		/// <summary>
		/// Appends without removing duplicates, then replays the animation over the whole list
		/// rather than only the new entries.
		/// </summary>
		public void AddPossibleDestinations(Semaphore semaphore, bool allowNonFreeNodes = false)
		{
			var toAdd = Deps.GameControllers.Interlocking.GetPossibleDestinations(semaphore, ShuntingModifKeyPressed(), allowNonFreeNodes, false).ToList();
			if (possibleDestinations.IsNullOrEmpty())
			{
				possibleDestinations = toAdd;
			}
			else
			{
				possibleDestinations.AddRange(toAdd);
			}

			AnimatedHighlightPossibleDestinations();
		}

		public void AddPossibleDestinations(Station station, bool allowNonFreeNodes = false)
		{
			// Every station track is added as a Connection, with no check of sink or occupancy.
			var toAdd = station.Tracks.Values.OfType<Connection>().ToList();
			if (possibleDestinations.IsNullOrEmpty())
			{
				possibleDestinations = toAdd;
			}
			else
			{
				possibleDestinations.AddRange(toAdd);
			}

			AnimatedHighlightPossibleDestinations();
		}

		private void RemovePossibleDestinationHighlight()
		{
			if (possibleDestinations.IsNullOrEmpty())
			{
				return;
			}

			// Completing the animation first stops its pending callbacks from re-highlighting
			// nodes after they are deselected.
			if (highlightPossibleDestinationsSequence != null && highlightPossibleDestinationsSequence.IsPlaying())
			{
				highlightPossibleDestinationsSequence.Complete();
			}

			possibleDestinations
				.Select(node => node.GetBoardNode())
				.Where(Utils.ObjectUtils.NotNull)
				.ForEach(node => node.Deselect());
		}

		/// <summary>
		/// This method deletes the path starting from the Semaphore before it reaches its destination
		/// It is possible to explicitly specify the semaphore () in order to choose which path is deleted between the 2 outputs of switches
		/// </summary>
		/// <param name="semaphore">Chosen semaphore, because nodes have multiple semaphores (3 for switches)</param>
		/// <param name="actionSource">Used to inform the event listener about the source of the action, to display specific feedback</param>
		public void DeletePathFromSemaphore(Semaphore semaphore, string actionSource)
		{
			// Any selection is dropped first, so no stale highlight remains on the route being
			// freed.
			ClearSelection();
			// Disable the perpetual auto routing
			if (semaphore.PerpetualAutoRouteTo != null)
			{
				semaphore.PerpetualAutoRouteTo = null;
			}

			// Liberates the path entirely
			var deletedPath = Deps.GameControllers.Interlocking.DeallocatePath(semaphore);
			Deps.EventManager.TriggerEvent(Deps.EventManager.PathDeleted, deletedPath, actionSource);
		}

		#region Manually cycling possible paths

		private void CyclePossiblePaths(InputAction.CallbackContext ctx)
		{
			// The axis value is truncated to an int, so only values of magnitude 1 or more cycle;
			// their sign gives the direction. Input over UI is ignored.
			var input = ctx.ReadValue<float>();

			if (Deps.InputController.IsMouseOverUI())
			{
				return;
			}

			CyclePossiblePaths((int)input);
		}

		public void CyclePossiblePaths(int input)
		{
			if (preselectedConnection == null)
			{
				return;
			}

			if (possiblePaths.Count < 2)
			{
				return;
			}

			if (input == 0)
			{
				return;
			}

			// Wraps around. With three paths, index 2 forward becomes 0, and index 0 backward
			// becomes 2. A candidate missing from the list gives -1, so forward selects 0 and
			// backward selects the last path.
			int index = possiblePaths.IndexOf(candidatePath);

			if (input > 0)
			{
				index++;
				if (index >= possiblePaths.Count)
				{
					index = 0;
				}
			}

			if (input < 0)
			{
				index--;
				if (index < 0)
				{
					index = possiblePaths.Count - 1;
				}
			}

			RemoveCandidatePathHighlight(candidatePath);
			candidatePath = possiblePaths[index];
			candidatePathSetManually = true;
			HighlightCandidatePath(candidatePath);
		}

		#endregion


		public bool PerpetualKeyPressed()
		{
			return Deps.InputController.PerpetualKeyPressed();
		}

		/// <summary>
		/// Returns a copy, so callers cannot change the controller's list.
		/// </summary>
		public List<Node> GetPossibleDestinations()
		{
			if (possibleDestinations == null)
			{
				return new List<Node>();
			}

			return new List<Node>(possibleDestinations);
		}

		public bool IsPossibleDestination(Connection connection)
		{
			return possibleDestinations != null && possibleDestinations.Contains(connection);
		}

		#region Events

		/// <summary>
		/// Expects the connection at args[1] and the point at args[2], and ignores the event if
		/// either is missing or of another type.
		/// </summary>
		private void DeallocatePath(object[] args)
		{
			var connection = args[1] as Connection;
			if (connection == null)
			{
				return;
			}

			var point = args[2] as Point;
			if (point == null)
			{
				return;
			}

			Deps.GameControllers.Interlocking.DeallocateFromConnection(connection, point);
		}

		private void OnTrainSpawned(object[] args)
		{
			if (trainSelectedToSpawn == null)
			{
				return;
			}

			// Clears the selection only when the spawned train is the selected one, whichever code
			// path spawned it.
			var spawnedTrain = (Train.Train)args[0];
			if (trainSelectedToSpawn == spawnedTrain)
			{
				ClearSelection();
			}
		}

		#endregion
	}
}
