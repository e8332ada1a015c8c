// Stand-in for the A* Pathfinding Project's GraphUpdateObject: an area of a graph to update, held as given.
using UnityEngine;

namespace Pathfinding
{
    public class GraphUpdateObject
    {
        public Bounds bounds;
        public bool updatePhysics;

        public GraphUpdateObject(Bounds bounds)
        {
            this.bounds = bounds;
        }
    }
}
