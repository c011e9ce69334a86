/*
 * Models a track junction that works out which pairs of its attached tracks can be joined and
 * which pair is currently set. Each change to the attached connections recomputes the candidate
 * links from the tracks' azimuths, keeping the current link if it still exists and otherwise
 * preferring a straight one. The current link drives Connected, path following and the lower speed
 * limit on a diverging branch. Links can be cycled only while the switch is free, and a train
 * entering from an unset branch forces the switch over. SavedSwitchState saves the set pair by
 * connection names and reapplies it through SetConnected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Train;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Game.Railroad
{
    public class Switch : Point
    {
        /// <summary>
        /// Pairs a track with its azimuth from the switch so tracks can be sorted by direction.
        /// </summary>
        private class AngledTrack
        {
            public readonly float angle;
            public readonly Track track;

            public AngledTrack(float angle, Track track)
            {
                this.angle = angle;
                this.track = track;
            }
        }

        /// <summary>
        /// An unordered pair of tracks plus the smaller angle between them; 180 means straight
        /// through.
        /// </summary>
        private class Link
        {
            public readonly Track[] LinkedConnections;

            public readonly float Angle;

            public Link(Track connection1, Track connection2, float angle)
            {
                LinkedConnections = new Track[2];
                LinkedConnections[0] = connection1;
                LinkedConnections[1] = connection2;
                Angle = angle;
            }

            /// <summary>
            /// Returns the first member that is not from; null only if both members equal from.
            /// </summary>
            public Connection OppositeConnection(Connection from)
            {
                foreach (Track connection in LinkedConnections)
                {
                    if (connection != from)
                    {
                        return connection;
                    }
                }

                return null;
            }

            /// <summary>
            /// Order-independent, so (a, b) equals (b, a). GetHashCode multiplies the two hashes,
            /// which is also symmetric, so Distinct collapses both orderings into one link.
            /// </summary>
            protected bool Equals(Link other)
            {
                return Equals(LinkedConnections[0], other.LinkedConnections[0]) && Equals(LinkedConnections[1], other.LinkedConnections[1])
                       || Equals(LinkedConnections[0], other.LinkedConnections[1]) && Equals(LinkedConnections[1], other.LinkedConnections[0]);
            }

            public override bool Equals(object obj)
            {
                if (obj is null) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != GetType()) return false;
                return Equals((Link) obj);
            }

            public override int GetHashCode()
            {
                return (LinkedConnections[0] != null ? LinkedConnections[0].GetHashCode() : 1) * (LinkedConnections[1] != null ? LinkedConnections[1].GetHashCode() : 1);
            }
        }

        /// <summary>
        /// Straight passes keep the base limit; the diverging limit depends on whether SwitchSpeed
        /// research is done.
        /// </summary>
        public override float MaxSpeed
        {
            get
            {
                if (!setToDivergingBranch)
                {
                    return base.MaxSpeed;
                }
                return !Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.SwitchSpeed) ?
                           MaxSpeedToBranchTrackDefault :
                           MaxSpeedToBranchTrackUpgraded;

            }
        }


        private List<Link> possibleLinks;
        private bool setToDivergingBranch;

        private Link linkedInternal;

        /// <summary>
        /// Setting a link also rewrites Connected and the diverging flag; setting null leaves both
        /// at their previous values.
        /// </summary>
        private Link linked
        {
            get => linkedInternal;
            set
            {
                linkedInternal = value;
                if (value == null)
                {
                    return;
                }

                Connected = new[] {value.LinkedConnections[0], value.LinkedConnections[1]};
                setToDivergingBranch = Math.Abs(value.Angle) != 180f;
            }
        }

        private const float MaxSpeedToBranchTrackDefault = 22.222223f; // 80 km/h
        private const float MaxSpeedToBranchTrackUpgraded = 33.333336f; // 120 km/h

        public Connection[] Connected = new Connection[2];

        public BoardSwitch BoardSwitch;

        private Vector2 gridPoint;
        /// <summary>
        /// Trivial means a plain joint of two tracks with a single way through.
        /// </summary>
        public bool Trivial => Connections.Count == 2 && possibleLinks.Count == 1;

        public bool Incomplete => possibleLinks.Count == 0;

        /// <summary>
        /// A crossing has exactly two links that share no track. For example, four tracks at 0, 90,
        /// 180 and 270 degrees give links 0–180 and 90–270, since the 90-degree pairs are filtered
        /// out.
        /// </summary>
        public bool Crossing =>
            possibleLinks.Count == 2
            && possibleLinks[0].LinkedConnections[0] != possibleLinks[1].LinkedConnections[0]
            && possibleLinks[0].LinkedConnections[0] != possibleLinks[1].LinkedConnections[1]
            && possibleLinks[0].LinkedConnections[1] != possibleLinks[1].LinkedConnections[0]
            && possibleLinks[0].LinkedConnections[1] != possibleLinks[1].LinkedConnections[1];

        public override Vector2 GridPoint => gridPoint;

        public override float Length => 0f;

        /// <summary>
        /// Registers itself on the board switch before asking it to update its connections.
        /// </summary>
        public Switch(BoardSwitch boardSwitch, Vector2 point)
        {
            BoardSwitch = boardSwitch;
            gridPoint = point;
            if (boardSwitch is not null)
            {
                boardSwitch.Switch = this;
                boardSwitch.UpdateConnections();
            }
        }

        /// <summary>
        /// Yields the far track of every link containing from, so a diverging entry may yield
        /// several directions.
        /// </summary>
        public override IEnumerable<Connection> GetDirections(Connection from)
        {
            foreach (Link link in possibleLinks)
            {
                if (link.LinkedConnections.Contains(from))
                {
                    yield return link.OppositeConnection(from);
                }
            }
        }

        public override BoardNode GetBoardNode() => BoardSwitch;
        public override string GetNamePrefix() => "Switch";

        public float Angle(Connection from, Connection to)
        {
            // Single throws when from and to are not joined by any link.
            return possibleLinks.Single(link => link.LinkedConnections.Contains(from) && link.LinkedConnections.Contains(to)).Angle;
        }

        public bool HasConnection(Connection connection)
        {
            return connection != null && Connections.Contains(connection);
        }

        /// <summary>
        /// A crossing has only one way on from each track. Otherwise the set link is followed when
        /// from belongs to it. Coming from a track outside it, the link with the largest angle,
        /// i.e. the straightest, is chosen, and null is returned when no link contains from.
        /// </summary>
        public override Connection GetNextInPath(Connection from)
        {
            if (Crossing)
            {
                return GetDirections(from).Single();
            }

            if (linked.LinkedConnections[0] == from)
            {
                return linked.LinkedConnections[1];
            }
            if (linked.LinkedConnections[1] == from)
            {
                return linked.LinkedConnections[0];
            }

            Link biggestAngleLink = null;
            foreach (Link link in possibleLinks)
            {
                if (link.LinkedConnections.Contains(from))
                {
                    if (biggestAngleLink is null || link.Angle > biggestAngleLink.Angle)
                    {
                        biggestAngleLink = link;
                    }
                }
            }

            return biggestAngleLink?.OppositeConnection(from);
        }

        /// <summary>
        /// A train arriving from a track that belongs to no link has nowhere to go, so it stops as
        /// at a track end.
        /// </summary>
        public override StopReason ShallTrainStopHere(Train.Train train, Node previousNode)
        {
            foreach (Link link in possibleLinks)
            {
                if (link.LinkedConnections[0] == previousNode || link.LinkedConnections[1] == previousNode)
                {
                    return StopReason.NoStop;
                }
            }
            return StopReason.TrackEnd;
        }

        /// <summary>
        /// Uses the train's first occupied node as the entry track. When that entry and the
        /// computed exit match the set link in either order, nothing happens. Otherwise a
        /// RunThrough event fires and the switch is reset to the pair the train takes.
        /// </summary>
        public void HandleRunThrough(Train.Train train)
        {
            if (Crossing)
            {
                return;
            }
            Connection from = train.OccupiedNodes.First() as Connection;

            Connection to = GetNextInPath(from);
            if (linked.LinkedConnections[0] == from && linked.LinkedConnections[1] == to)
            {
                return;
            }

            if (linked.LinkedConnections[1] == from && linked.LinkedConnections[0] == to)
            {
                return;
            }

            Debug.Log($"Switch {this} run-through!");
            Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.RunThrough, this, train);
            SetConnected(from, to);
        }

        public void SetConnected(Connection connection1, Connection connection2)
        {
            if (connection1 is null || connection2 is null)
            {
                return;
            }
            var _ = Connections;
            // SingleOrDefault yields null when no link joins the pair, which clears linked.
            Link newLinked = possibleLinks.SingleOrDefault(l => l.LinkedConnections.Contains(connection1) && l.LinkedConnections.Contains(connection2));
            linked = newLinked;
            BoardSwitch?.UpdateConnections();
            BoardSwitch?.Refresh();
        }

        /// <summary>
        /// With one connection nothing can be joined, so the links and the current link are
        /// cleared.
        /// </summary>
        private void UpdateLinks()
        {
            if (Connections.Count == 1)
            {
                possibleLinks?.Clear();
                linked = null;
                return;
            }

            possibleLinks = PossibleLinks(Connections);

            // Contains uses the order-independent Link equality, so the current pair survives a
            // recompute as long as the same two tracks are still linked.
            if (!possibleLinks.Contains(linked))
            {
                linked = null;
            }

            // Fallback order: the existing link, then the first straight 180-degree link, then the
            // first link of any angle.
            if (linked is null)
            {
                linked = possibleLinks.FirstOrDefault(link => 180f == link.Angle); // Set first straight
            }

            if (linked is null)
            {
                linked = possibleLinks.FirstOrDefault(); // Set first
            }

            BoardSwitch?.UpdateConnections();
            GetBoardNode()?.Refresh();
        }

        private List<Link> PossibleLinks(IEnumerable<Connection> connections)
        {
            // Sorting by azimuth fixes the order that ChangeConnectionForward and
            // ChangeConnectionBackward cycle through.
            var angledTracks = connections.OfType<Track>()
                                          .Select((Track track) => new AngledTrack(track.AzimuthFrom(this), track))
                                          .OrderBy((angledTrack) => angledTrack.angle)
                                          .ToList();

            // Every ordered pair is tried. Pairing a track with itself gives angle 0, and any pair
            // at 90 degrees or less is dropped, so only obtuse or straight links remain. Example:
            // azimuths 0, 150 and 180 keep 0–150 (150) and 0–180 (180) but drop 150–180 (30).
            var possibleLinks = angledTracks.SelectMany(source => angledTracks.Select(destination
                                                                                          => new Link(source.track, destination.track,
                                                                                                      SmallerAngleDifference(source.angle, destination.angle)))
                                                                                       .Where(link => link.Angle > 90f))
                                            .Distinct()
                                            .ToList();
            return possibleLinks;
        }

        /// <summary>
        /// Returns the angle the short way round, e.g. 10 and 350 give min(340, 20) = 20.
        /// </summary>
        private static float SmallerAngleDifference(float a1, float a2)
        {
            if (a1 > a2)
            {
                (a1, a2) = (a2, a1);
            }
            var angleDifference = a2 - a1;
            return Math.Min(angleDifference, 360f - angleDifference);
        }

        /// <summary>
        /// Add, remove and replace each defer to the base class and then rebuild the links.
        /// </summary>
        public override void AddConnection(Connection connection)
        {
            base.AddConnection(connection);
            UpdateLinks();
        }

        public override void RemoveConnection(Connection connection)
        {
            base.RemoveConnection(connection);
            UpdateLinks();
        }

        public override void ReplaceConnection(Connection oldConnection, Connection newConnection)
        {
            base.ReplaceConnection(oldConnection, newConnection);
            UpdateLinks();
        }

        public bool ChangeConnectionForward()
        {
            if (AllocationState != State.Free)
            {
                return false;
            }
            // IndexOf gives -1 when linked is not in the list, so moving forward then lands on the
            // first link.
            var index = possibleLinks.IndexOf(linked) + 1;
            index %= possibleLinks.Count;
            Link newLinked = possibleLinks[index];
            SetConnected(newLinked.LinkedConnections[0], newLinked.LinkedConnections[1]);
            return true;
        }

        public bool ChangeConnectionBackward()
        {
            if (AllocationState != State.Free)
            {
                return false;
            }
            // Adding Count keeps the index non-negative before the modulo, e.g. index 0 of 3 links
            // wraps to 2.
            var index = possibleLinks.IndexOf(linked) - 1 + possibleLinks.Count;
            index %= possibleLinks.Count;
            Link newLinked = possibleLinks[index];
            SetConnected(newLinked.LinkedConnections[0], newLinked.LinkedConnections[1]);
            return true;
        }

        public override ISavedNodeState GetSavedState()
        {
            return new SavedSwitchState(this);
        }

        /// <summary>
        /// Recomputes links for the remaining connections without changing the switch, and reports
        /// whether at least one would be left.
        /// </summary>
        public bool CompleteAfterDeletion(HashSet<Connection> deletedConnections)
        {
            var newConnections = Connections.Where(connection => !deletedConnections.Contains(connection));
            List<Link> computedPossibleLinks = PossibleLinks(newConnections);
            return computedPossibleLinks.Count > 0;
        }

        /// <summary>
        /// True only when exactly one link would remain and its two tracks differ in
        /// BuiltFromInventory.
        /// </summary>
        public bool InventoryMismatchAfterDeletion(HashSet<Connection> deletedConnections)
        {
            var newConnections = Connections.Where(connection => !deletedConnections.Contains(connection));
            List<Link> computedPossibleLinks = PossibleLinks(newConnections);
            if (computedPossibleLinks.Count != 1)
            {
                return false;
            }

            Link joiningLink = computedPossibleLinks.First();
            return joiningLink.LinkedConnections[0].BuiltFromInventory != joiningLink.LinkedConnections[1].BuiltFromInventory;
        }
    }

    [System.Serializable]
    public class SavedSwitchState : SavedNodeState
    {
        public readonly string[] Connected;

        private SavedSwitchState()
        {
        }

        /// <summary>
        /// Names are stored only when both connected ends are set; otherwise Connected stays null
        /// and Load restores no setting.
        /// </summary>
        public SavedSwitchState(Switch svič) : base(svič)
        {
            Connection[] connected = svič.Connected;
            if (connected[0] != null && connected[1] != null)
            {
                Connected = new string[2];
                Connected[0] = connected[0].Name;
                Connected[1] = connected[1].Name;
            }
        }

        public override void Load(Node newNode, INodeRepository nodeRepository)
        {
            base.Load(newNode, nodeRepository);
            if (newNode is not Switch svič || Connected == null)
            {
                return;
            }
            // Names are resolved through the repository; if either does not resolve to a
            // Connection, SetConnected returns without change.
            svič.SetConnected(nodeRepository.GetNodeByName(Connected[0]) as Connection, nodeRepository.GetNodeByName(Connected[1]) as Connection);
        }
    }
}
