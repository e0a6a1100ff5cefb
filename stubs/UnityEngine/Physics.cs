// Stand-in for Unity's physics queries: colliders, and Physics.Raycast against the scene's box colliders.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public static class Physics
    {
        // The nearest enabled box collider on an active object that the ray enters within maxDistance.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            float best = maxDistance;
            bool found = false;
            foreach (var root in Lifecycle.Roots())
            {
                foreach (var box in root.GetComponentsInChildren<BoxCollider>())
                {
                    float d;
                    if (box.enabled && Hit(box, ray, out d) && d <= best)
                    {
                        best = d;
                        found = true;
                        hitInfo = new RaycastHit { collider = box, distance = d, point = ray.GetPoint(d) };
                    }
                }
            }
            return found;
        }

        // Slab test in the box's local space; the ray's parameter is the same there as in the world.
        static bool Hit(BoxCollider box, Ray ray, out float distance)
        {
            distance = 0f;
            Transform t = box.transform;
            Vector3 o = t.InverseTransformPoint(ray.origin);
            Vector3 d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
            Vector3 min = box.center - box.size * 0.5f, max = box.center + box.size * 0.5f;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, mins = { min.x, min.y, min.z }, maxs = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(ds[i]) < 1e-9f)
                {
                    if (os[i] < mins[i] || os[i] > maxs[i]) return false;
                    continue;
                }
                float t1 = (mins[i] - os[i]) / ds[i], t2 = (maxs[i] - os[i]) / ds[i];
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
                if (t1 > near) near = t1;
                if (t2 < far) far = t2;
                if (near > far || far < 0f) return false;
            }
            distance = near < 0f ? 0f : near;
            return true;
        }
    }
}
