/*
 * Board entry point of a freight platform. It exposes its platform as the station-bound connection
 * and places itself through the shared entry setup, and it inherits sprite swapping and tinting
 * from that setup.
 */
using Game.Railroad;
using UnityEngine;

namespace Game.Board
{
    public class BoardFreightPlatformEntry : BoardConnectionEntry<FreightPlatformEntry>, IBoardConnectionBoundToStation
    {
        public FreightPlatformEntry FreightPlatformEntry
        {
            get => ConnectionEntry;
            set => ConnectionEntry = value;
        }

        public IConnectionBoundToStation ConnectionBoundToStation => FreightPlatformEntry.FreightPlatform;

        public void InitFreightPlatform(
            Vector2 point
        )
        {
            InitConnectionEntry(point);
        }
    }
}
