/*
 * A do-nothing IBoardInputController that can be attached as a component. Every handler has an
 * empty body, and the only one with a result, TrackLeftClicked, returns false. It has no
 * raycasting or input subscriptions of its own, so it reacts only when something calls these
 * methods, and then it does nothing.
 */
using Game.Board;
using UnityEngine;

namespace InputControl
{
    public class EmptyInputController : MonoBehaviour, IBoardInputController
    {
        /// <summary>
        /// No default is declared for source here, so calls made through this concrete type must
        /// pass it explicitly.
        /// </summary>
        public void TrainLeftClicked(Game.Train.Train train, MonoBehaviour source)
        {
        }

        /// <summary>
        /// Returns false where BuildInputController returns true, so a caller can tell from the
        /// result that this controller took no action.
        /// </summary>
        public bool TrackLeftClicked(BoardTrack boardTrack)
        {
            return false;
        }

        public void SemaphoreLeftClicked(BoardSemaphore boardSemaphore)
        {
        }

        public void TunnelPortalLeftClicked(BoardTunnelPortal boardTunnelPortal)
        {
        }

        public void TunnelPortalRightClicked(BoardTunnelPortal boardTunnelPortal)
        {
        }

        public void AutoBlockLeftClicked(BoardAutoBlock boardAutoBlock, RaycastHit2D hit)
        {
        }

        public void SemaphoreRightClicked(BoardSemaphore boardSemaphore)
        {
        }

        public void TrainRightClicked(BoardTrain boardTrain)
        {
        }

        public void SemaphoreMiddleClicked(BoardSemaphore boardSemaphore)
        {
        }

        public void TrackMiddleClicked(BoardTrack boardTrack)
        {
        }

        public void AutoBlockMiddleClicked(BoardAutoBlock boardAutoBlock)
        {
        }

        public void TrainMiddleClicked(BoardTrain boardTrain)
        {
        }

        public void SinkLeftClicked(BoardSinkEntry boardSinkEntry)
        {
        }

        public void NothingLeftClicked()
        {
        }

        public void NothingRightClicked()
        {
        }

        public void StationSignClicked(Game.Railroad.Station station)
        {
        }

        public void TrackAccessoryRightClicked(Game.Railroad.TrackAccessory trackAccessory)
        {
        }

        public void TrackAccessoryLeftClicked(Game.Railroad.TrackAccessory trackAccessory)
        {
        }

        public void TrackRightClicked(BoardTrack boardTrack)
        {
        }

        public void AutoBlockRightClicked(BoardAutoBlock boardAutoBlock)
        {
        }

        public void FreightPlatformEntryLeftClicked(BoardFreightPlatformEntry boardFreightPlatformEntry)
        {
        }

        public void FreightPlatformEntryRightClicked(BoardFreightPlatformEntry boardFreightPlatformEntry)
        {
        }

        public void CoachYardEntryLeftClicked(BoardCoachYardEntry boardCoachYardEntry)
        {
        }

        public void CoachYardEntryRightClicked(BoardCoachYardEntry boardCoachYardEntry)
        {
        }

        /// <summary>
        /// Empty like the other handlers, so clearing the selection through this controller has no
        /// effect.
        /// </summary>
        public void ClearSelection()
        {
        }
    }
}
