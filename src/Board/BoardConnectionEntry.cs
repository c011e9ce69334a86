/*
 * Generic board point for a connection's entry. It places itself at a grid point, swaps its sprite
 * with the board camera's level of detail and tints the sprite with the current colour on refresh.
 * It subscribes to level changes on enable, removes the handler on disable, and applies the
 * current level at once, so a freshly enabled entry does not wait for the next change.
 */
using Game.Railroad;
using UnityEngine;
using Math = System.Math;

namespace Game.Board
{
    public class BoardConnectionEntry<T> : BoardPoint where T : Point
    {
        public T ConnectionEntry;
        public SpriteRenderer SpriteRenderer;
        public Sprite[] Sprites;
        public Vector2 GridPoint;

        protected void InitConnectionEntry(Vector2 point)
        {
            GridPoint = point;
            // Passes 0.15 where connection stubs pass 0.
            transform.position = GameBoard.ScalePoint(point, 0.15f);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Context.Ctx.Deps.EventManager.LodChanged += LodChanged;
            LodChanged(MainControllerHolder.Current.GetBoardCamera().LodLevel);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Context.Ctx.Deps.EventManager.LodChanged -= LodChanged;
        }

        void LodChanged(int newLevel)
        {
            int sizeIdx = newLevel;
            // Levels beyond the last sprite use the last one: level 4 with 3 sprites gives index
            // 2.
            sizeIdx = Math.Min(sizeIdx, Sprites.Length - 1);
            SpriteRenderer.sprite = Sprites[sizeIdx];
        }

        public override void Refresh()
        {
            base.Refresh();
            SpriteRenderer.color = CurrentColor;
        }

        public override Vector3 GetPosition()
        {
            return transform.position;
        }

        public override Bounds GetBounds()
        {
            return SpriteRenderer.bounds;
        }

        public override Node GetNodeForVisualState()
        {
            return ConnectionEntry;
        }
    }
}
