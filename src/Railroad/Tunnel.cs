/*
 * Connection between two tunnel portals. Its length is a build length that may differ from the
 * geometric length measured on the board tunnel. When the two differ, setting the build length
 * re-initialises the board tunnel from the end points. The tunnel counts as a discontinuity, and
 * its name uses the end points ordered the same way as track names, with a fixed last argument of
 * 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using UnityEngine;
using Utils;

namespace Game.Railroad
{
    public class Tunnel : Connection
    {
        public static readonly char EncodeFrom = '̐';
        public static readonly char EncodeTo = '͟';

        private readonly Vector2[] endPointGridPoints;
        private int buildLength;

        /// <summary>
        /// Each endpoint is cast to TunnelPortal; a null slot casts to null, but any other point
        /// type throws.
        /// </summary>
        public IEnumerable<TunnelPortal> TunnelPortals => EndPoints.Select(endpoint => (TunnelPortal) endpoint);
        public override Vector2[] EndPointGridPoints => endPointGridPoints;

        public BoardTunnel BoardTunnel { get; }

        public override BoardConnection BoardConnection => BoardTunnel;

        public override float Length => BuildLength;

        public override bool Discontinuity => true;

        public int BuildLength
        {
            get { return buildLength; }
            set
            {
                // The new value is stored first because LengthOverriden compares against
                // BuildLength.
                buildLength = value;
                if (LengthOverriden)
                {
                    BoardTunnel.InitTunnel(EndPointGridPoints.ToList());
                }
            }
        }

        public bool LengthOverriden => GeometricLength() != BuildLength;

        public int TunnelId { get; }

        public Tunnel(BoardTunnel boardTunnel, int tunnelId, Vector2[] endPointGridPoints, int? length = null)
        {
            TunnelId = tunnelId;
            BoardTunnel = boardTunnel;
            if (boardTunnel != null)
            {
                boardTunnel.Tunnel = this;
            }

            this.endPointGridPoints = endPointGridPoints;
            // With no explicit length, the geometric length is used, so LengthOverriden is false
            // and the board tunnel is not re-initialised.
            BuildLength = length ?? GeometricLength();

            // Naming comes after endPointGridPoints is set because CreateName reads it.
            CreateName();
        }

        private int GeometricLength()
        {
            return BoardTunnel.GeometricLength(BoardTunnel.GridPoints);
        }

        public Vector2 FreeEndGridPoint
        {
            get
            {
                // Endpoint slot 0 pairs with grid point 0 and slot 1 with grid point 1; a tunnel
                // with both ends connected throws.
                if (EndPoints[0] == null)
                {
                    return endPointGridPoints[0];
                }

                if (EndPoints[1] == null)
                {
                    return endPointGridPoints[1];
                }

                throw new InvalidOperationException("No free end");
            }
        }

        private void CreateName()
        {
            var p0 = endPointGridPoints[0];
            var pn = endPointGridPoints[1];

            Vector2 pFrom;
            Vector2 pTo;
            // The end with the smaller x, then the smaller y, becomes pFrom, so the name does not
            // depend on the order of the end points.
            if (p0.x < pn.x)
            {
                pFrom = p0;
                pTo = pn;
            }
            else if (p0.x > pn.x)
            {
                pFrom = pn;
                pTo = p0;
            }
            else if (p0.y < pn.y)
            {
                pFrom = p0;
                pTo = pn;
            }
            else
            {
                pFrom = pn;
                pTo = p0;
            }

            SetName(pFrom.x, pFrom.y, pTo.x, pTo.y, 0);
        }

        public override string GetNamePrefix() { return "Tunnel"; }
    }
}
