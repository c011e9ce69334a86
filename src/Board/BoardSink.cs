/*
 * Board-side view of a sink. InitSink stores the unscaled grid point for GetGridPoint and moves
 * the transform to its scaled position, which GetPosition returns. Bounds are a fixed one-unit box
 * there, and Refresh changes nothing.
 */
using Game.Hud;
using Game.Railroad;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Board
{
    public class BoardSink : BoardConnection
    {
        public Sink Sink;
        public Vector2 GridPoint;
        public override Tag Tag => null;
        protected override Connection Connection => Sink;

        public void InitSink(Vector2 point)
        {
            GridPoint = point;
            transform.position = GameBoard.ScalePoint(point, 0f);
        }
        
        public override Node GetNodeForVisualState() => Sink;

        public override void Refresh()
        {
            
        }

        public override Vector3 GetPosition() => transform.position;

        public override Bounds GetBounds() => new Bounds(transform.position, Vector3.one);

        public override Vector2 GetGridPoint() => GridPoint;

    }
}
