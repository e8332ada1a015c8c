// Stand-in for Pixelplacement's Spline: a path through anchor transforms (straight segments), with its followers' percentages.
using System;
using UnityEngine;

namespace Pixelplacement
{
    public class Spline : MonoBehaviour
    {
        // The path's points in order; a closed loop repeats the first anchor at the end.
        public Transform[] anchors = new Transform[0];
        public SplineFollower[] followers = new SplineFollower[0];

        // The world point at a percentage (0..1) of the path's length.
        public Vector3 GetPosition(float percentage)
        {
            if (anchors.Length == 0) return transform.position;
            float total = 0f;
            for (int i = 1; i < anchors.Length; i++)
                total += Vector3.Distance(anchors[i - 1].position, anchors[i].position);
            float remaining = Mathf.Clamp01(percentage) * total;
            for (int i = 1; i < anchors.Length; i++)
            {
                Vector3 a = anchors[i - 1].position, b = anchors[i].position;
                float length = Vector3.Distance(a, b);
                if (remaining <= length && length > 0f) return Vector3.Lerp(a, b, remaining / length);
                remaining -= length;
            }
            return anchors[anchors.Length - 1].position;
        }
    }

    [Serializable]
    public class SplineFollower
    {
        public float percentage;
    }
}
