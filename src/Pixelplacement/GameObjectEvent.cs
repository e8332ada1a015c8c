/*
 * A serializable UnityEvent that passes a single GameObject to its listeners.
 */
using System;
using UnityEngine.Events;

namespace Pixelplacement
{
    [Serializable]
    public class GameObjectEvent : UnityEvent<UnityEngine.GameObject> { }
}
