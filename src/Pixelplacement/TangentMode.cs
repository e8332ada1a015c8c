/*
 * Three tangent modes, Mirrored, Aligned and Free, with implicit values 0 to 2.
 */
using UnityEngine;

namespace Pixelplacement
{
    public enum TangentMode
    {
        Mirrored,
        Aligned,
        Free
    }
}
