// Stand-in for the Unity engine: a pinhole camera (vertical field of view, pixels from the bottom left)
// and ray casts against box colliders. Nothing is drawn.
using System;
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        public static Camera main =>
            Engine.Find<Camera>(false).FirstOrDefault(camera => camera.enabled && camera.gameObject.tag == "MainCamera");

        private float focalPixels => Screen.height / 2f / Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 view = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(
                Screen.width / 2f + view.x / view.z * focalPixels,
                Screen.height / 2f + view.y / view.z * focalPixels,
                view.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 view = new Vector3(position.x - Screen.width / 2f, position.y - Screen.height / 2f, focalPixels);
            return new Ray(transform.position, transform.rotation * view);
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        // 射线与启用的 BoxCollider 求交，返回最近的一个
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            // Only enabled BoxColliders on active objects are tested, with no layer mask or
            // distance limit. A box containing the ray origin counts as hit at distance 0. Unity
            // tests every collider type and does not report a collider that the ray starts inside.
            hitInfo = default;
            float nearest = float.MaxValue;
            foreach (BoxCollider box in Engine.Find<BoxCollider>(false))
            {
                if (!box.enabled) continue;
                Vector3 origin = box.transform.InverseTransformPoint(ray.origin) - box.center;
                Vector3 direction = box.transform.InverseTransformPoint(ray.origin + ray.direction) - box.center - origin;
                float enter = 0f;
                float exit = float.MaxValue;
                for (int axis = 0; axis < 3 && enter <= exit; axis++)
                {
                    float half = box.size[axis] / 2f;
                    if (Math.Abs(direction[axis]) < 1e-9f)
                    {
                        if (Math.Abs(origin[axis]) > half) exit = -1f;
                        continue;
                    }
                    float t0 = (-half - origin[axis]) / direction[axis];
                    float t1 = (half - origin[axis]) / direction[axis];
                    enter = Math.Max(enter, Math.Min(t0, t1));
                    exit = Math.Min(exit, Math.Max(t0, t1));
                }
                if (enter <= exit && enter < nearest)
                {
                    nearest = enter;
                    hitInfo = new RaycastHit { collider = box };
                }
            }
            return nearest < float.MaxValue;
        }
    }
}
