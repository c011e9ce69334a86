/*
 * Declares the global input facade: controls are disabled and enabled, pointer positions are read
 * in screen and world space, modifier keys and UI hover are queried, and the active
 * IBoardInputController is read or replaced.
 */
using Game.Board;
using Game.Railroad;
using Game.Train;
using UnityEngine;

namespace InputControl
{
    public interface IInputController
    {
        void DisableControls(bool keepUiControls = false);
        void EnableControls();
        void StationSignClicked(Station station);
        void TrainClicked(Game.Train.Train train, MonoBehaviour source);
        /// <summary>
        /// Two position getters return world-space Vector3 values, one for pinch-to-zoom, while
        /// GetInteractionPosition returns a Vector2.
        /// </summary>
        public Vector3 GetInteractionPositionInWorldPoint();
        public Vector3 GetPinchToZoomInteractionPositionInWorldPoint();
        public Vector2 GetInteractionPosition();
        public IBoardInputController GetActiveController();
        public void SetActiveController(IBoardInputController newActiveController);
        public bool IsMouseOverUI();
        public bool SecondaryModifKeyPressed();
        public bool PerpetualKeyPressed();
        public bool PrecessionKeyPressed();
    }
}
