/*
 * Shows a train's current and maximum speed plus an icon for whether it is speeding up or slowing
 * down. The number labels are rewritten only when their value has changed.
 */
using TMPro;
using UnityEngine;
using Train = Game.Train.Train;

namespace Game.Hud.Detail
{
    public class TrainSpeed : MonoBehaviour
    {
        public const string SpeedIconUp = "\uF106";
        public const string SpeedIconDown = "\uF107";

        public TextMeshProUGUI CurrentSpeed;
        public TextMeshProUGUI MaxSpeed;
        public TextMeshProUGUI Unit;
        public TextMeshProUGUI Icon;

        /// <summary>
        /// -1 differs from any non-negative speed, so the first ShowSpeed call writes both labels.
        /// </summary>
        private int previousMaxSpeed = -1;
        private int previousCurrentSpeed = -1;

        public void ShowSpeed(Train.Train train)
        {
            if (previousCurrentSpeed != train.CurrentSpeedKmph)
            {
                previousCurrentSpeed = train.CurrentSpeedKmph;
                CurrentSpeed.text = Utils.StringUtils.GetCachedNumber(previousCurrentSpeed);
            }

            if (previousMaxSpeed != train.MaxSpeedKmph)
            {
                previousMaxSpeed = train.MaxSpeedKmph;
                MaxSpeed.text = Utils.StringUtils.GetCachedNumber(previousMaxSpeed);
            }

            // The icon compares TargetSpeed with CurrentSpeed and is set on every call; equal
            // speeds clear it.
            if (train.TargetSpeed > train.CurrentSpeed)
            {
                Icon.text = SpeedIconUp;
            }
            else if (train.TargetSpeed < train.CurrentSpeed)
            {
                Icon.text = SpeedIconDown;
            }
            else
            {
                Icon.text = "";
            }
        }
    }
}
