// Stand-in for the A* Pathfinding Project's ProceduralGridMover: keeps the grid centred on a target; here it records the centre.
using System;
using UnityEngine;

namespace Pathfinding
{
    public class ProceduralGridMover : MonoBehaviour
    {
        public Transform target;

        // Where the grid was last centred by UpdateGraph, and how many times.
        [NonSerialized] public Vector3 graphCenter;
        [NonSerialized] public int graphUpdateCount;

        public void UpdateGraph()
        {
            if (target != null) graphCenter = target.position;
            graphUpdateCount++;
        }
    }
}
