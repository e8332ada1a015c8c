// Stand-in for the A* Pathfinding Project's AstarPath: the scene's pathfinding object; graph updates are recorded, not computed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public class AstarPath : MonoBehaviour
    {
        public static AstarPath active;

        // Every area passed to UpdateGraphs, in order.
        [NonSerialized] public List<Bounds> graphUpdates = new List<Bounds>();

        static AstarPath()
        {
            EngineLoop.onReset += () => active = null;
        }

        void Awake()
        {
            active = this;
        }

        void OnDestroy()
        {
            if (active == this) active = null;
        }

        public void UpdateGraphs(Bounds bounds)
        {
            graphUpdates.Add(bounds);
        }
    }
}
