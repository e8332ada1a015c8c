using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps copies of prefabs for reuse. Despawned copies stay inactive where they are, neither
/// moved in the hierarchy nor destroyed, until Spawn hands them out again at a new position.
/// </summary>
public static class SimplePool
{
    /// <summary>
    /// Inactive copies waiting for reuse, per prefab.
    /// </summary>
    private static Dictionary<GameObject, Stack<PoolMember>> pools = new Dictionary<GameObject, Stack<PoolMember>>();

    /// <summary>
    /// Marks a copy made by the pool. Its fields are not serialized, so an Instantiate of a pooled
    /// copy gives an object the pool did not make.
    /// </summary>
    public class PoolMember : MonoBehaviour
    {
        internal Stack<PoolMember> pool;
        internal bool inPool;
        /// <summary>
        /// False until the copy is first handed out, so a preloaded copy still counts as a new
        /// spawn then.
        /// </summary>
        internal bool handedOut;
    }

    /// <summary>
    /// Makes copies up front until the pool holds at least count inactive copies of the prefab.
    /// </summary>
    public static void Preload(GameObject prefab, int count)
    {
        var pool = GetPool(prefab);
        while (pool.Count < count)
        {
            var member = Make(prefab, pool, prefab.transform.position, prefab.transform.rotation);
            member.gameObject.SetActive(false);
            member.inPool = true;
            pool.Push(member);
        }
    }

    /// <summary>
    /// Returns an active copy at the position and rotation. newSpawn is true when the copy has
    /// never been handed out before, so the caller runs its one-time setup.
    /// </summary>
    public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation, out bool newSpawn)
    {
        var pool = GetPool(prefab);
        PoolMember member = null;
        // Copies destroyed while pooled, for example with their parent, are dropped.
        while (member == null && pool.Count > 0)
        {
            member = pool.Pop();
        }

        if (member == null)
        {
            member = Make(prefab, pool, position, rotation);
        }
        else
        {
            member.transform.SetPositionAndRotation(position, rotation);
            member.gameObject.SetActive(true);
        }

        member.inPool = false;
        newSpawn = !member.handedOut;
        member.handedOut = true;
        return member.gameObject;
    }

    /// <summary>
    /// Deactivates a pooled copy for reuse, leaving it where it is in the hierarchy. An object the
    /// pool did not make is destroyed instead.
    /// </summary>
    public static void Despawn(GameObject obj)
    {
        var member = obj.GetComponent<PoolMember>();
        if (member == null || member.pool == null)
        {
            Object.Destroy(obj);
            return;
        }

        // Despawning a copy twice keeps a single entry in its pool.
        if (member.inPool)
        {
            return;
        }

        obj.SetActive(false);
        member.inPool = true;
        member.pool.Push(member);
    }

    /// <summary>
    /// Forgets every pool, for example when a new game starts and the old copies are gone.
    /// </summary>
    public static void Reset()
    {
        pools.Clear();
    }

    private static Stack<PoolMember> GetPool(GameObject prefab)
    {
        Stack<PoolMember> pool;
        if (!pools.TryGetValue(prefab, out pool))
        {
            pool = new Stack<PoolMember>();
            pools.Add(prefab, pool);
        }
        return pool;
    }

    private static PoolMember Make(GameObject prefab, Stack<PoolMember> pool, Vector3 position, Quaternion rotation)
    {
        var obj = Object.Instantiate(prefab, position, rotation);
        var member = obj.GetComponent<PoolMember>();
        if (member == null)
        {
            member = obj.AddComponent<PoolMember>();
        }
        member.pool = pool;
        return member;
    }
}
