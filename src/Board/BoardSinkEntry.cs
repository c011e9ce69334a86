/*
 * Board-side view of a sink entry. It is placed at its scaled point, then shifted once by
 * AdjustPosition to sit beside its first non-sink neighbour; Refresh tints the sprite.
 */
using System.Linq;
using Game.Railroad;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Board
{
    public class BoardSinkEntry : BoardPoint
    {
        private const int PositionOffsetX = 45;
        private const int PositionOffsetY = 2;

        public SpriteRenderer SpriteRenderer;
        public SinkEntry SinkEntry;
        private bool adjusted;

        public override Node GetNodeForVisualState() => SinkEntry;

        public void InitSinkEntry(Vector2 point)
        {
            transform.position = GameBoard.ScalePoint(point, 0f);
        }

        [UsedImplicitly]
        public void AdjustPosition()
        {
            // The offset is relative to the current position, so the flag blocks reapplying it;
            // returning early on a missing neighbour or board node leaves a later retry possible.
            if (adjusted || SinkEntry == null) return;
            var singleValueOrDefault = SinkEntry.GetNeighbours()
                .FirstOrDefault(node1 => node1 is not Sink);
            if (singleValueOrDefault == null) return;
            BoardNode firstValueOrDefault = singleValueOrDefault.GetBoardNode();
            if (firstValueOrDefault == null) return;
            var transform1 = transform;
            var position = this.transform.position;
            // A neighbour to the right moves the entry 45 units left, otherwise 45 right and
            // flipped; both raise it 2, e.g. x=100 with a neighbour at 300 ends at 55.
            if (firstValueOrDefault.GetPosition().x > this.transform.position.x)
            {
                transform1.position = new Vector3(position.x - PositionOffsetX, position.y + PositionOffsetY, position.z);
                SpriteRenderer.flipX = false;
            }
            else
            {
                transform1.position = new Vector3(position.x + PositionOffsetX, position.y + PositionOffsetY, position.z);
                SpriteRenderer.flipX = true;
            }

            adjusted = true;
        }

        public override void Refresh()
        {
            SpriteRenderer.color = CurrentColor;
        }

        public override Vector3 GetPosition() => transform.position;

        public override Bounds GetBounds() => SpriteRenderer.bounds;
    }
}
