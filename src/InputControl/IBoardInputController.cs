/*
 * Declares the handlers a board input mode supplies, one per kind of board element and mouse
 * button, plus handlers for clicks on empty space and ClearSelection. Left, right and middle
 * clicks are separate methods, and not every element kind has all three. TrackLeftClicked is the
 * only handler that returns a value, and AutoBlockLeftClicked is the only one that also receives
 * the RaycastHit2D of the click. Station signs have a single handler with no button split.
 */
using Game.Board;
using Game.Railroad;
using Game.Train;
using UnityEngine;

namespace InputControl
{
    public interface IBoardInputController
    {
        /// <summary>
        /// Unlike the right and middle train handlers, this one takes the Train model and the
        /// MonoBehaviour the click came from, not a BoardTrain. The type is fully qualified because
        /// Game.Train is also a namespace.
        /// </summary>
        public void TrainLeftClicked(Game.Train.Train train, MonoBehaviour source);
        public bool TrackLeftClicked(BoardTrack boardTrack);
        public void SemaphoreLeftClicked(BoardSemaphore boardSemaphore);
        public void TunnelPortalLeftClicked(BoardTunnelPortal boardTunnelPortal);
        public void TunnelPortalRightClicked(BoardTunnelPortal boardTunnelPortal);
        public void AutoBlockLeftClicked(BoardAutoBlock boardAutoBlock, RaycastHit2D hit);
        public void SemaphoreRightClicked(BoardSemaphore boardSemaphore);
        public void TrainRightClicked(BoardTrain boardTrain);
        public void SemaphoreMiddleClicked(BoardSemaphore boardSemaphore);
        public void TrackMiddleClicked (BoardTrack boardTrack);
        public void AutoBlockMiddleClicked(BoardAutoBlock boardAutoBlock);
        public void TrainMiddleClicked(BoardTrain boardTrain);
        public void SinkLeftClicked(BoardSinkEntry boardSinkEntry);
        /// <summary>
        /// Empty-space clicks have left and right variants only, with no middle variant.
        /// </summary>
        public void NothingLeftClicked();
        public void NothingRightClicked();
        public void StationSignClicked(Station station);
        public void TrackAccessoryRightClicked (TrackAccessory trackAccessory);
        public void TrackAccessoryLeftClicked (TrackAccessory trackAccessory);
        public void TrackRightClicked(BoardTrack boardTrack);
        public void AutoBlockRightClicked(BoardAutoBlock boardAutoBlock);
        public void FreightPlatformEntryLeftClicked(BoardFreightPlatformEntry boardFreightPlatformEntry);
        public void FreightPlatformEntryRightClicked(BoardFreightPlatformEntry boardFreightPlatformEntry);
        public void CoachYardEntryLeftClicked(BoardCoachYardEntry boardCoachYardEntry);
        public void CoachYardEntryRightClicked(BoardCoachYardEntry boardCoachYardEntry);
        public void ClearSelection();
   }
}
