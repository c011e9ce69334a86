/*
 * Shared, mutable static values for drawing trains: elevation, piece length, label offset and
 * scale, direction icons, and alert thresholds in minutes.
 */
using DG.Tweening;

using UnityEngine;

using UnityEngine.Events;

namespace Game.Board
{
    public static class TrainMetrics
    {
        public static float Elevation = -2f;
        public static float PieceLength = 40f;
        /// <summary>
        /// Copied from PieceLength once at initialization; later changes to PieceLength do not
        /// update it.
        /// </summary>
        public static float SafetyMargin = PieceLength;
        public static Vector3 Elevator = new Vector3(0, 0, Elevation);
        public static Vector3 TextOffset = new Vector3(-5f, 0);
        public static Vector3 NonHighlightTextScale = new Vector3(0.5f, 0.5f, 0.5f);
        public static string DirectionEastIcon = "\uF0DA";
        public static string DirectionWestIcon = "\uF0D9";
        public static int MinutesToAlert = 5;
        public static int MinutesToHardAlert = 1;

    }
}
