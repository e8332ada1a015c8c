/*
 * One grid cell of a structure: integer x, y, z coordinates, an isSet flag, flags for support,
 * floor, descender, X and Z walls and an inner piece, plus that piece's facing.
 */
using UnityEngine;

namespace TormeTec
{
    public struct StructureSpaceDefinition
    {
        public bool isSet;
        public int x,
            y,
            z;
        public bool isSupport;
        public bool hasFloor;
        public bool hasDescender;
        public bool hasXWall;
        public bool hasZWall;
        public bool hasInner;
        public Direction innerDirection;

        /// <summary>
        /// Horizontal members take 0, 90, 180 and 270; Downwards and None are negative, so they
        /// never clash with those.
        /// </summary>
        public enum Direction
        {
            Downwards = -2,
            None = -1,
            ZWards = 0,
            XWards = 90,
            NegZWards = 180,
            NegXWards = 270,
        }

        public enum SpaceSpot
        {
            XWall,
            ZWall,
            Floor,
            Inner,
        }
    }
}
