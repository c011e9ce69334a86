/*
 * Animates a glowing particle trail along a route. Decorate tints the trail, jumps the object to
 * the start semaphore and queues the board points of every track in the route. Update then moves
 * to each queued point in turn. Once the queue is empty after decoration has started, the
 * particles stop, the light turns off and the object is destroyed half a second later.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Railroad;
using Game.Context;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Game.Board {
    public class PathDecoration : MonoBehaviour {
        public ParticleSystem ParticleSystem;
        public Light2D Light2D;

        private readonly Queue<Vector3> positions = new Queue<Vector3>();
        private Vector3 nextPosition = Vector3.zero;
        private bool decorationStarted;

        private void OnEnable() {
            Light2D.enabled = PlayerSettings.Get2dLights();
        }

        void Update() {
            if (Vector3.Distance(transform.position, nextPosition) > 0.1) {
                // The step of 80 units is per frame and not scaled by time, so any gap under 80
                // units is crossed in a single frame.
                transform.position = Vector3.MoveTowards(transform.position, nextPosition, 80);
            } else {
                if (positions.Count > 0) {
                    nextPosition = positions.Dequeue();
                } else {
                    if (decorationStarted) {
                        ParticleSystem.Stop();
                        Light2D.enabled = false;
                        Destroy(gameObject, 0.5f);
                    }
                }
            }
        }

        public void Decorate(Semaphore start, IEnumerable<Node> nodes, Color color) {
            var trailModule = ParticleSystem.colorOverLifetime;
            // The trail fades from half opacity to fully transparent in the route colour.
            Color animationColor = new Color(color.r, color.g, color.b, 0.5f);
            Color animationColorEnd = new Color(color.r, color.g, color.b, 0);

            trailModule.color = new ParticleSystem.MinMaxGradient(animationColor, animationColorEnd);

            // nextPosition equals the start, so Update dequeues the first queued point before it
            // moves anywhere.
            Vector3 currentPosition = nextPosition = transform.position = start.BoardSemaphore.GetPosition();
            positions.Clear();

            foreach (var node in nodes) {
                if (node is Track track) {
                    // Nodes that are not tracks, and tracks without a board track, add no points.
                    if (track.BoardTrack != null) {
                        List<Vector3> points = new List<Vector3>(track.BoardTrack.TrackPoints);
                        // A track's stored points may run either way; they are reversed when the
                        // far end is nearer, so the queued path stays continuous.
                        if (Vector3.Distance(currentPosition, points.First()) > Vector3.Distance(currentPosition, points.Last())) {
                            points.Reverse();
                        }

                        points.ForEach(
                            point => {
                                positions.Enqueue(point);
                            }
                        );
                        currentPosition = points.Last();
                    }
                }
            }

            decorationStarted = true;
        }
    }
}
