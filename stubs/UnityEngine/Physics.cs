// Stand-in for the game engine's physics and camera (UnityEngine): axis-aligned box colliders,
// rays, trigger messages, named layers, and a fixed top-down camera over the board.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// A box at the object's position plus center, of the given size.
    /// </summary>
    public class Collider : Component
    {
        public bool isTrigger;
        public bool enabled = true;
        internal Vector3 mCenter;
        internal Vector3 mSize = new Vector3(1f, 1f, 1f);

        /// <summary>
        /// The box ignores the transform's rotation and scale, which a Unity box collider follows;
        /// only position and center move it.
        /// </summary>
        internal Vector3 Min { get { return transform.position + mCenter - mSize * 0.5f; } }
        internal Vector3 Max { get { return transform.position + mCenter + mSize * 0.5f; } }
    }

    public struct Ray
    {
        internal Vector3 mOrigin;
        internal Vector3 mDirection;

        public Ray(Vector3 origin, Vector3 direction)
        {
            mOrigin = origin;
            mDirection = direction;
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
        internal float mDistance;
    }

    public static class LayerMask
    {
        private static readonly string[] mNames = { "Default", "Objects", "Triggers", "Dillo", "StartingTiles", "ScoringTile" };

        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(mNames, layerName);
        }
    }

    public static class Physics
    {
        internal static readonly HashSet<(Collider, Collider)> mOverlaps = new HashSet<(Collider, Collider)>();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
        {
            return Raycast(ray.mOrigin, ray.mDirection, out hitInfo, distance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
        {
            hitInfo = RaycastAll(origin, direction, distance, layerMask).FirstOrDefault();
            return hitInfo.collider != null;
        }

        /// <summary>
        /// Enabled boxes of active objects on the mask's layers, nearest first; a box that holds the
        /// ray's origin is never hit.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider box in Boxes().Where(b => (layerMask & (1 << b.gameObject.layer)) != 0))
            {
                float[] o = { origin.x, origin.y, origin.z }, d = { direction.x, direction.y, direction.z };
                float[] min = { box.Min.x, box.Min.y, box.Min.z }, max = { box.Max.x, box.Max.y, box.Max.z };
                float near = 0f, far = distance;
                bool inside = true;
                for (int axis = 0; axis < 3; axis++)
                {
                    inside &= o[axis] >= min[axis] && o[axis] <= max[axis];
                    if (d[axis] == 0f)
                    {
                        far = o[axis] < min[axis] || o[axis] > max[axis] ? -1f : far;
                        continue;
                    }
                    float t1 = (min[axis] - o[axis]) / d[axis], t2 = (max[axis] - o[axis]) / d[axis];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (!inside && near <= far)
                {
                    hits.Add(new RaycastHit { collider = box, mDistance = near });
                }
            }
            return hits.OrderBy(h => h.mDistance).ToArray();
        }

        private static IEnumerable<Collider> Boxes()
        {
            return Player.Live().SelectMany(o => o.GetComponents<Collider>()).Where(c => c.enabled);
        }

        private static bool Overlap(Collider a, Collider b)
        {
            return a.Min.x < b.Max.x && b.Min.x < a.Max.x && a.Min.y < b.Max.y && b.Min.y < a.Max.y
                && a.Min.z < b.Max.z && b.Min.z < a.Max.z;
        }

        /// <summary>
        /// Sends OnTriggerEnter and OnTriggerExit to both objects when a solid box starts or stops
        /// overlapping a trigger box; a pair with a box gone, disabled or inactive is dropped silently.
        /// </summary>
        internal static void CheckTriggers()
        {
            // Unlike Unity, which needs a Rigidbody on one of the two objects, this stub sends
            // trigger messages for any overlapping pair.
            Collider[] boxes = Boxes().ToArray();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>(
                from solid in boxes where !solid.isTrigger
                from trigger in boxes where trigger.isTrigger && trigger.gameObject != solid.gameObject && Overlap(solid, trigger)
                select (solid, trigger));
            foreach ((Collider solid, Collider trigger) in now.Except(mOverlaps).ToArray())
            {
                solid.gameObject.SendMessage("OnTriggerEnter", trigger);
                trigger.gameObject.SendMessage("OnTriggerEnter", solid);
            }
            foreach ((Collider solid, Collider trigger) in mOverlaps.Except(now).Where(p => boxes.Contains(p.Item1) && boxes.Contains(p.Item2)).ToArray())
            {
                solid.gameObject.SendMessage("OnTriggerExit", trigger);
                trigger.gameObject.SendMessage("OnTriggerExit", solid);
            }
            mOverlaps.Clear();
            mOverlaps.UnionWith(now);
        }
    }

    /// <summary>
    /// A fixed view straight down on the board: world (x, z) shows at screen (512 + 64 z, 384 + 64 x).
    /// </summary>
    public class Camera : Component
    {
        public RenderTexture targetTexture;

        public static Camera main
        {
            get { return Player.Live().Where(o => o.tag == "MainCamera").Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null); }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            // Unity gives z as the distance from the camera; this stub always gives 0 and ignores
            // the camera's transform.
            return new Vector3(512f + 64f * position.z, 384f + 64f * position.x, 0f);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            // The ray always starts 50 units up and points straight down, whatever the camera's
            // transform or projection, unlike Unity.
            return new Ray(new Vector3((position.y - 384f) / 64f, 50f, (position.x - 512f) / 64f), -Vector3.up);
        }

        /// <summary>
        /// Empty here, so nothing is drawn into targetTexture, unlike Unity, which renders the
        /// camera's view.
        /// </summary>
        public void Render()
        {
        }
    }
}
