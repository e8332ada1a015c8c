/*
 * Two-value direction for spline use: Forward, which is 0, or Backwards.
 */
using UnityEngine;

namespace Pixelplacement
{
    public enum SplineDirection
    {
        Forward,
        Backwards
    }
}
