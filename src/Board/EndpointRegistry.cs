/*
 * Maps board grid positions to Endpoint objects and creates each endpoint on first use, so every
 * track and auto block ending at one position shares one endpoint and its connection list. The
 * point register methods fill the endpoint's single point slot and throw ArgumentException when
 * their check finds it already taken. Tracks and auto blocks are only appended.
 */
using System.Collections.Generic;
using Game.Railroad;
using UnityEngine;

namespace Game.Board {
    public class EndpointRegistry {
        /// <summary>
        /// Keyed by Vector2 equality, so callers must pass identical grid coordinates for the same
        /// position.
        /// </summary>
        private readonly Dictionary<Vector2, Endpoint> endpoints = new Dictionary<Vector2, Endpoint>();

        /// <summary>
        /// No duplicate check: registering the same track twice at one end lists it twice.
        /// </summary>
        public void RegisterTrack(Vector2 end, Track track) {
            GetOrCreateEndpoint(end).Tracks.Add(track);
        }

        public void RegisterAutoBlock(Vector2 end, AutoBlock autoBlock) {
            GetOrCreateEndpoint(end).Tracks.Add(autoBlock);
        }

        public void RegisterSemaphore(Vector2 point, Semaphore semaphore) {
            Endpoint endpoint = GetOrCreateEndpoint(point);
            // Only an existing semaphore blocks this; any other point type already stored is
            // replaced by the semaphore.
            if (endpoint.Semaphore != null) {
                throw new System.ArgumentException("semaphore already set at point: " + point);
            } else {
                endpoint.Point = semaphore;
            }
        }

        public void RegisterTrackAccessoryContainer(Vector2 point, TrackAccessoryContainer trackAccessoryContainer) {
            Endpoint endpoint = GetOrCreateEndpoint(point);
            if (endpoint.Semaphore != null) {
                throw new System.ArgumentException("semaphore already set at point: " + point);
            } else {
                endpoint.Point = trackAccessoryContainer;
            }
        }

        public void RegisterSwitch(Vector2 point, Switch swich) {
            Endpoint endpoint = GetOrCreateEndpoint(point);
            if (endpoint.Switch != null) {
                throw new System.ArgumentException("switch already set there at point: " + point);
            } else {
                endpoint.Point = swich;
            }
        }

        public void RegisterTrackEnd(Vector2 point, TrackEnd trackEnd) {
            Endpoint endpoint = GetOrCreateEndpoint(point);
            if (endpoint.TrackEnd != null) {
                throw new System.ArgumentException("trackEnd already set at point:" + point);
            } else {
                endpoint.Point = trackEnd;
            }
        }

        public Endpoint GetOrCreateEndpoint(Vector2 point) {
            if (!endpoints.ContainsKey(point)) {
                endpoints[point] = new Endpoint();
            }

            return endpoints[point];
        }

        /// <summary>
        /// Drops every endpoint; Endpoint objects handed out earlier keep their data but can no
        /// longer be found by position.
        /// </summary>
        public void Clear() {
            endpoints.Clear();
        }

        /// <summary>
        /// Any point already present, of whatever type, causes the exception here, unlike the typed
        /// register methods.
        /// </summary>
        public void RegisterPoint(Vector2 gridPoint, Point railPoint) {
            Endpoint endpoint = GetOrCreateEndpoint(gridPoint);
            if (endpoint.Point != null) {
                throw new System.ArgumentException("point already set there at point: " + gridPoint);
            } else {
                endpoint.Point = railPoint;
            }
        }
    }
}
