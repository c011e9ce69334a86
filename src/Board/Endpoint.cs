/*
 * Represents one board grid position: at most one rail point object, exposed through typed views,
 * plus the list of track connections that end there.
 */
using System.Collections.Generic;
using Game.Railroad;
using UnityEngine;

namespace Game.Board {
    public class Endpoint {
        private Point point;
        public Point Point { get => point; set => point = value; }
        /// <summary>
        /// Each typed view casts Point and yields null when no point is set or the point is of
        /// another type.
        /// </summary>
        public Semaphore Semaphore => Point as Semaphore;
        public SinkEntry SinkEntry => Point as SinkEntry;
        public TunnelPortal TunnelPortal => Point as TunnelPortal;
        public Switch Switch => Point as Switch;
        public TrackEnd TrackEnd => Point as TrackEnd;
        public TrackAccessoryContainer TrackAccessoryContainer => Point as TrackAccessoryContainer;
        public bool IsOccupied => Point != null;
        public readonly List<Connection> Tracks = new List<Connection>();

        public override string ToString() {
            return "Endpoint with " + typeof(Point).Name;
        }
    }
}
