/*
 * Draws an auto-block connection on the board as a row of evenly spaced track pieces between two
 * grid points, one piece per block. InitAutoBlock stores the two points, moves the object to the
 * first one, puts the tag panel above the midpoint and creates the pieces. It has to run before
 * Refresh, GetBounds, LengthVector or the piece lookups, since they all read GridPoints or tracks.
 * Refresh raises or lowers the whole object by visual state, then colours each piece from the
 * matching entry in the block's train list. Pointer enter and exit keep a hover flag and repaint.
 */
using System.Collections.Generic;
using Game.Hud;
using Game.Railroad;
using UnityEngine;
using UnityEngine.EventSystems;
using Track = Game.Railroad.Track;

/**
    Used for rendering the railroad segment - it consists of two grid points - the editor places another kind of track
    in-between which is not on the grid.
*/
namespace Game.Board
{
    public class BoardAutoBlock : BoardConnection
    {
        public TitlePanel TagTitlePanel;
        public AutoBlockTrack AutoBlockTrack;
        public Tooltip Tooltip;

        public AutoBlock AutoBlock { get; set; }
        public Vector2[] GridPoints { get; private set; }

        public override Tag Tag => TagTitlePanel;

        private List<Vector3> trackPoints;
        private AutoBlockTrack[] tracks;
        private bool mouseOver;
        /// <summary>
        /// Horizontal space between neighbouring pieces; each piece gets half of it on both sides,
        /// so the two outer pieces also sit half a gap in from the end margins.
        /// </summary>
        private const int GapSize = 20; // how much space is between auto block segments
        
        /**
            Used by editor
        */
        public void InitAutoBlock(
            Vector2 gridStartPoint,
            Vector2 gridEndPoint,
            int blocks
        )
        {
            GridPoints = new Vector2[2];
            GridPoints[0] = gridStartPoint;
            GridPoints[1] = gridEndPoint;

            // The object sits at the start point; the tag panel and the pieces are then placed in
            // local space relative to it.
            transform.position = GameBoard.ScalePoint(GridPoints[0], 0);

            Vector3 lengthVector = LengthVector;
            Vector3 middle = Vector3.Lerp(Vector3.zero, lengthVector, 0.5f);
            // The tag floats 48 units above the midpoint of the run.
            TagTitlePanel.transform.localPosition = new Vector3(middle.x, middle.y + 48f, middle.z);

            // Only the x length is used, so the layout is a horizontal row: a 48-unit margin at
            // each end, the rest split evenly per block, minus one gap per piece. Example: length
            // 496 and 2 blocks give (496 - 96) / 2 - 20 = 180. With zero blocks no pieces are
            // created.
            float trackWidth = (lengthVector.x - 96f) / blocks - GapSize;
            Vector3 trackVector = new Vector3(trackWidth, 0, 0);
            Vector3 firstBlockOffset = new Vector3(48f, 0, 0);
            Vector3 gapOffset = new Vector3(GapSize, 0, 0);
            tracks = new AutoBlockTrack[blocks];
            
            for (var i = 0; i < blocks; i++)
            {
                // Parented with worldPositionStays false, so the localPosition set below is
                // measured from this object.
                AutoBlockTrack newTrack = Instantiate(AutoBlockTrack, transform, false);
                newTrack.BoardAutoBlock = this;
                // Simplifies to 48 + gap/2 + i * (trackWidth + gap). With the 180-wide example,
                // piece 0 is at 58 and piece 1 at 258; piece 1 ends at 438, and half a gap plus
                // the 48 margin reach 496.
                newTrack.transform.localPosition = firstBlockOffset + trackVector * i + gapOffset/2 * (i+1) + gapOffset/2 * i;
                tracks[i] = newTrack;
            }
        }

        public override Node GetNodeForVisualState()
        {
            return AutoBlock;
        }

        public Vector3 LengthVector => GameBoard.ScalePoint(GridPoints[1], 0) - transform.localPosition;
        
        protected override Connection Connection => AutoBlock;
        
        public override void Refresh()
        {
            switch (State)
            {
                case VisualState.HighlightedForRouteConstruction:
                case VisualState.HighlightedForRouteRemoval:
                case VisualState.ConstructionLocked:
                case VisualState.RemovalLocked:
                case VisualState.HighlightedForRouteDestination:
                case VisualState.HighlightedForRouteOrigin:
                case VisualState.DerailmentLocked:
                    // Highlighted and locked states lift the block to elevation 2 so it draws
                    // above ordinary track.
                    SetElevation(2.0f);
                    break;

                default:
                    if (!AutoBlock.Active)
                    {
                        SetElevation(-0.1f); // disabled
                    }
                    else
                    {
                        SetElevation(0.0f); // enabled
                    }

                    break;
            }

            // Entry i of the train list colours piece i. tracks is indexed the same way, so the
            // list must not be longer than the number of pieces.
            for (var i = 0; i < AutoBlock.TrainInBlock.Count; i++)
            {
                Color newColor;

                Connection.Direction direction = Connection.Direction.None;
                Game.Train.Train train = AutoBlock.TrainInBlock[i];
                if (train != null && AutoBlock.TrainDirections.ContainsKey(train))
                {
                    direction = AutoBlock.TrainDirections[train];
                    // A highlight, possible or speed colour is kept on an occupied piece; any
                    // other colour becomes the occupied colour.
                    bool colorIsYellow = CurrentColor == Colors.HighlightedColor || CurrentColor == Colors.PossibleColor || CurrentColor == GetBySpeedColor();
                    newColor = colorIsYellow ? CurrentColor : Colors.OccupiedColor;
                }
                else
                {
                    // A piece without a train that has a known direction keeps its direction as
                    // None, and an occupied colour inherited from the block becomes the allocated
                    // colour.
                    newColor = CurrentColor == Colors.OccupiedColor ? Colors.AllocatedColor : CurrentColor;
                }
                
                tracks[i].Refresh(newColor, direction);
            }

            // The tooltip is on only while the block is inactive.
            Tooltip.enabled = !AutoBlock.Active;
        }

        public int GetTrackIndex(AutoBlockTrack autoBlockTrack)
        {
            for (var i = 0; i < tracks.Length; ++i)
            {
                if (tracks[i] == autoBlockTrack)
                {
                    return i;
                }
            }

            // Also returns 0 when the piece is not found, which looks the same as the first piece.
            return 0;
        }

        public AutoBlockTrack GetBlock(int index)
        {
            return tracks[index];
        }

        private void SetElevation(float elevation)
        {
            Vector3 pos = transform.position;
            // Elevation is stored as negative z; x and y stay as they are.
            pos.z = -elevation;
            transform.position = pos;
        }

        public override Vector3 GetPosition()
        {
            // World-space midpoint between the start point and the start point plus the length
            // vector.
            return Vector3.Lerp(transform.position, transform.position + LengthVector, 0.5f);
        }

        public override void Clear()
        {
            Destroy(gameObject);
        }

        public override Bounds GetBounds()
        {
            Bounds bounds = new Bounds();

            for (var i = 0; i < tracks.Length; i++)
            {
                Bounds trackBounds = tracks[i].Track.GetBounds();
                // Default Bounds has zero extents, so the first piece seeds the box and the world
                // origin is not pulled in. With no pieces, the empty box at the origin is
                // returned.
                if (bounds.extents == Vector3.zero)
                {
                    bounds = new Bounds(trackBounds.center, trackBounds.size);
                }
                else
                {
                    bounds.Encapsulate(trackBounds);
                }
            }

            return bounds;
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            // The hover flag is set only from Normal, so exit repaints only when enter did.
            if (State == VisualState.Normal)
            {
                mouseOver = true;
                Refresh();
            }

            base.OnPointerEnter(eventData);
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            if (mouseOver)
            {
                mouseOver = false;
                Refresh();
            }

            base.OnPointerExit(eventData);
        }

        public override Vector2 GetGridPoint()
        {
            // Grid-space midpoint of the two ends.
            return Vector2.Lerp(GridPoints[0], GridPoints[1], 0.5f);
        }
    }
}
