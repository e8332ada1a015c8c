/*
 * Static helpers that find an enclosing airship, terrain or location among a transform's
 * ancestors, and that run an action after a delay using a coroutine started on a behaviour the
 * caller supplies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TormeTec{

public static class DsGameHelper{

    // Find the parent airship we are in
    public static Transform FindAirshipParent(Transform transform)
    {
        // Only the hierarchy root is tested: it is returned if it is tagged Airship, and tags on
        // intermediate ancestors are ignored.
        if(transform.parent == null)
        {
            if(transform.CompareTag("Airship"))
            {
                return transform;
            }
            return null;
        }
        return FindAirshipParent(transform.parent);
    }
    
    // Find the parent terrain we are in
    public static Transform FindTerrainParent(Transform transform)
    {
        if(transform.CompareTag("Terrain"))
        {
            return transform;
        }
        if(transform.parent != null)
        {
            return FindTerrainParent(transform.parent);
        }
        return null;
    }
    
    // Find the parent location we are in
    public static Transform FindLocationParent(Transform transform)
    {
        LocationLoader location = transform.GetComponentInParent<LocationLoader>();
        if(location != null)
        {
            return location.transform;
        }
        return null;
    }
    
    public static void WaitThenDo(MonoBehaviour source, float waitTime, Action action)
    {
        source.StartCoroutine(DoWaitThenDo(waitTime, action));
    }

    private static IEnumerator DoWaitThenDo(float waitTime, Action action)
    {
        // WaitForSeconds uses scaled time, so the action is held back while the game is paused
        // with a time scale of 0.
        yield return new WaitForSeconds(waitTime);
        action();
    }

}

}
