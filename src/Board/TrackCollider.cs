/*
 * Builds box colliders along a board track's polyline. Each segment between consecutive track
 * points gets a thin solid collider, used to detect crossings, and a wide trigger collider, used
 * for mouse picking. When a new thin segment overlaps a segment of another track that shares no
 * end point with it, both tracks record each other as conflicting. Awake must run before
 * CreateColliders so that the owning BoardTrack and the Tracks layer are known.
 */
namespace Game.Board {
    using System.Collections.Generic;
    using System.Linq;
    using Game.Railroad;
    using UnityEngine;

    public partial class TrackCollider : MonoBehaviour
    {
        /// <summary>
        /// Thin solid colliders placed under this object, one per segment; while this list is
        /// non-empty, CreateColliders returns at once.
        /// </summary>
        private readonly List<BoxCollider2D> colliders = new List<BoxCollider2D>();
        /// <summary>
        /// Wide trigger colliders for pointer hits, parented to the BoardTrack's transform rather
        /// than to this one.
        /// </summary>
        public readonly List<BoxCollider2D> MouseColliders = new List<BoxCollider2D>();
        private BoardTrack boardTrack;
        private int tracksLayer;
        /// <summary>
        /// Resolves the owning BoardTrack, which the conflict check compares against, and the
        /// Tracks layer index given to every collider object.
        /// </summary>
        private void Awake() {
            this.boardTrack = GetComponentInParent<BoardTrack>();
            this.tracksLayer = LayerMask.NameToLayer("Tracks");
        }

        public void CreateColliders(BoardTrack boardTrack) {
            // Segments join consecutive points, so 5 points give 4 segments, each with a thin and
            // a wide collider; fewer than two points give none.
            if (this.colliders.Count > 0 || boardTrack.TrackPoints.Count <= 1) {
                return;
            }

            List<Collider2D> results = new List<Collider2D>();
            ContactFilter2D filter = new ContactFilter2D();
            filter.layerMask = LayerMask.NameToLayer("Tracks");
            for (var i = 0; i < boardTrack.TrackPoints.Count - 1; i++) {
                var gameObject = new GameObject("trackCollider:" + boardTrack.Track.Name + ":" + i);
                var next = boardTrack.TrackPoints[i + 1];
                var current = boardTrack.TrackPoints[i];
                gameObject.transform.parent = transform;
                gameObject.layer = this.tracksLayer;
                gameObject.isStatic = true;
                // Width 8 with trigger off; this is the collider used in the overlap test below.
                var collider = CreateBoxCollider(current, next, 8, gameObject, false);
                this.colliders.Add(collider);

                results.Clear();
                // Each new segment is tested against colliders already in the scene. A crossing is
                // therefore found when the later of the two tracks builds its colliders, and it is
                // recorded on both tracks.
                collider.OverlapCollider(filter, results);
                foreach (var r in results) {
                    CheckConflictingTrack(r);
                }

                var mouseGameObject = new GameObject("mouseTrackCollider:" + boardTrack.Track.Name + ":" + i);
                mouseGameObject.transform.parent = boardTrack.transform;
                mouseGameObject.layer = this.tracksLayer;
                mouseGameObject.isStatic = true;
                // Width 96, with the default trigger flag left on, so the pointer has a wide
                // target.
                collider = CreateBoxCollider(current, next, 96, mouseGameObject);
                MouseColliders.Add(collider);
            }
        }

        /// <summary>
        /// A segment of another track that overlaps this one without sharing an end point with it
        /// crosses it, so each track is marked as conflicting with the other.
        /// </summary>
        private void CheckConflictingTrack(Collider2D other) {
            var otherBoardTrack = other.GetComponentInParent<BoardTrack>();
            // This track's own segments are skipped because they resolve to the same BoardTrack.
            if (this.boardTrack == null || otherBoardTrack == null || otherBoardTrack == this.boardTrack) {
                return;
            }

            var track = this.boardTrack.Track;
            var otherTrack = otherBoardTrack.Track;
            if (track == null || otherTrack == null ||
                track.EndPointGridPoints.Any(point => otherTrack.EndPointGridPoints.Contains(point))) {
                return;
            }

            track.ConflictingTracks.Add(otherTrack);
            otherTrack.ConflictingTracks.Add(track);
        }

        /// <summary>
        /// Centres the object at the segment midpoint, sizes the box to segment length by width,
        /// and turns local left onto the segment direction. For example, (0,0) to (100,0) with
        /// width 8 gives a 100 by 8 box centred at (50,0).
        /// </summary>
        public static BoxCollider2D CreateBoxCollider(
            Vector3 current, Vector3 next, float width, GameObject gameObject, bool trigger = true) {
            var boxCollider2D = gameObject.AddComponent<BoxCollider2D>();
            gameObject.transform.position = Vector3.Lerp(current, next, 0.5f);
            boxCollider2D.size = (new Vector3(Vector3.Distance(current, next), width));
            boxCollider2D.isTrigger = trigger;
            Vector3 diff = next- current;
            boxCollider2D.transform.rotation = Quaternion.FromToRotation(Vector3.left, diff);
            return boxCollider2D;
        }

        public void ClearColliders() {
            foreach (var boxCollider2D in this.colliders) {
                // Destroys the whole child object holding each thin collider; MouseColliders are
                // not touched.
                DestroyImmediate(boxCollider2D.gameObject);
            }

            // Emptying the list lets a later CreateColliders call build the thin colliders again.
            this.colliders.Clear();
        }
    }
}
