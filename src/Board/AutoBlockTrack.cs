/*
 * Board segment of an automatic block. When the pointer enters, it asks the owning block which
 * train occupies this segment and marks that train highlighted until the pointer leaves. Refresh
 * sends a colour to the drawn track line.
 */
using Game.Train;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Board
{
    public class AutoBlockTrack : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public BoardTrackLine Track;
        public BoardAutoBlock BoardAutoBlock { get; set; } 
        
        public BoardTrain HighlightedBoardTrain { get; private set; }

        private void SetColor(Color blockColor)
        {
            Track.SetColor(blockColor);
        }

        /// <summary>
        /// The direction argument is ignored; only the colour reaches the track line.
        /// </summary>
        public void Refresh(Color color, Railroad.Connection.Direction direction)
        {
            SetColor(color);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Hovering does nothing until both the block and its logic are assigned.
            if (BoardAutoBlock == null || BoardAutoBlock.AutoBlock == null) return;
            
            Train.Train trainInTrack = BoardAutoBlock.AutoBlock.GetTrainInTrack(this);

            if (trainInTrack == null || trainInTrack.BoardTrain == null)
            {
                return;
            }
            
            // The train is stored so OnPointerExit un-highlights this same train, even if the
            // block's occupancy has changed since.
            HighlightedBoardTrain = trainInTrack.BoardTrain;
            HighlightedBoardTrain.IsHighlighted = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (HighlightedBoardTrain != null)
            {
                HighlightedBoardTrain.IsHighlighted = false;
            }

            HighlightedBoardTrain = null;
        }
    }
}
