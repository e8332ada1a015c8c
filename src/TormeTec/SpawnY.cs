/*
 * Drops an object onto the terrain on Start. It casts a ray down from 8 units above
 * Terraformer.elevationHeight and places the object at the hit point, capped in height. It can
 * then reparent the object to the location or terrain it hit and give it a random uniform scale.
 */
using UnityEngine;

namespace TormeTec
{
    public class SpawnY : MonoBehaviour
    {
        public bool setTerrainParent;

        public float maxY = 1;

        public float minScale = 1;
        public float maxScale = 1;

        void Start()
        {
            // The object's own colliders stay off while it is moved and are re-enabled at the end.
            Collider[] colliders = transform.GetComponentsInChildren<Collider>();
            foreach (Collider col in colliders)
            {
                col.enabled = false;
            }
            int layerMask = LayerMask.GetMask("Terrain");
            var position = transform.position;
            // The ray starts 8 above elevationHeight and is 20 long, so it finds only ground
            // between elevationHeight + 8 and elevationHeight - 12. With no hit, the object keeps
            // its position.
            position.y = Terraformer.elevationHeight + 8f;
            var direction = Vector3.down;
            RaycastHit hitInfo;
            Ray ray = new Ray(position, direction);

            if (Physics.Raycast(ray, out hitInfo, 20f, layerMask))
            {
                float locationHeight = Terraformer.elevationHeight;
                // Ground below elevationHeight uses 0 as its base. Example: with elevationHeight 5
                // and maxY 1, a hit at y 7 gives min(6, 7) = 6, and a hit at y 3 gives min(1, 3) =
                // 1.
                if (hitInfo.point.y < locationHeight)
                {
                    locationHeight = 0;
                }
                transform.position = new Vector3(hitInfo.point.x, Mathf.Min(locationHeight + maxY, hitInfo.point.y), hitInfo.point.z);
                if (setTerrainParent)
                {
                    // A location parent is preferred, and the terrain parent is used only when
                    // none is found. World position is kept when reparenting.
                    Transform loc = DsGameHelper.FindLocationParent(hitInfo.transform);
                    if (loc == null)
                    {
                        loc = DsGameHelper.FindTerrainParent(hitInfo.transform);
                    }
                    transform.SetParent(loc, true);
                }
            }

            // Randomised unless both bounds are 1, so min 1 with max 2 still varies the scale.
            if (minScale != 1 || maxScale != 1)
            {
                float scale = UnityEngine.Random.Range(minScale, maxScale);
                transform.localScale = new Vector3(scale, scale, scale);
            }
            foreach (Collider col in colliders)
            {
                col.enabled = true;
            }
        }
    }
}
