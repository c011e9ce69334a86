/*
 * Holds the text meshes of a train label and applies text, sorting order, direction icon, colour
 * and blinking to them on TrainLabel's behalf. SetColor leaves the direction icon's colour alone
 * while its blinker is active, so the blink colour is not overwritten.
 */
using Game.Railroad;
using UnityEngine;

namespace Game.Board {
    public class TrainLabelPart : MonoBehaviour {
        public TMPro.TextMeshPro Text;
        public TMPro.TextMeshPro TimeText;
        public TMPro.TextMeshPro DirectionIcon;
        public SpriteRenderer SpriteRenderer;
        
        public UIElements.Blinker TrainDirectionIconBlinker;
        
        public void SetText(string text)
        {
            Text.text = text;
        }

        public void SetOrder(int order)
        {
            // TimeText and SpriteRenderer keep whatever sorting order they already have.
            Text.sortingOrder = order;
            DirectionIcon.sortingOrder = order;
        }

        public void SetDirection(RailroadDirection direction)
        {
            // Any direction other than East gets the west icon.
            if (direction == RailroadDirection.East)
            {
                DirectionIcon.text = TrainMetrics.DirectionEastIcon;
            }
            else
            {
                DirectionIcon.text = TrainMetrics.DirectionWestIcon;
            }
        }
        
        public void SetColor(Color color)
        {
            Text.color = color;
            if (!TrainDirectionIconBlinker.IsBlinking) {
                DirectionIcon.color = color;
            }
        }
        
        public void EnsureBlinking(Color color) {
            TrainDirectionIconBlinker.EnsureBlinking(color);
        }

        public void EnsureNotBlinking() {
            TrainDirectionIconBlinker.EnsureNotBlinking();
        }
    }
}
