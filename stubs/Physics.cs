// A stand-in for the Unity engine: rigid bodies, sphere colliders, ray casts, the camera and
// the few rendering types this project sets. No collisions and no rendering. It is not Unity.
namespace UnityEngine
{
    public enum ForceMode { Impulse, Acceleration }

    public class Rigidbody : Component
    {
        public bool useGravity = true, isKinematic;
        public float linearDamping, sleepThreshold = 0.005f;
        public Vector3 linearVelocity, angularVelocity;
        Vector3 pendingVelocity;

        public Vector3 position => transform.position;

        // The mass is 1, so an impulse is a change of velocity.
        public void AddForce(Vector3 force, ForceMode mode) =>
            pendingVelocity += mode == ForceMode.Impulse ? force : force * Time.fixedDeltaTime;

        // Bodies never sleep here.
        public void WakeUp() { }

        internal void Step(float dt)
        {
            if (!isKinematic)
            {
                // useGravity is ignored: no gravity is ever added here, while Unity accelerates
                // non-kinematic bodies that have useGravity set downward on every step.
                linearVelocity = (linearVelocity + pendingVelocity) * (1f / (1f + linearDamping * dt));
                transform.position += linearVelocity * dt;
            }
            pendingVelocity = Vector3.zero;
        }
    }

    public class Collider : Component { }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Collider collider;
    }

    public static class Physics
    {
        // The nearest live sphere collider on the ray.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default;
            float nearest = float.MaxValue;
            foreach (SphereCollider sphere in Object.FindObjectsByType<SphereCollider>(FindObjectsSortMode.None))
            {
                Vector3 toCentre = sphere.transform.position - ray.origin;
                float along = Vector3.Dot(toCentre, ray.direction);
                float missSqr = toCentre.sqrMagnitude - along * along;
                if (missSqr > sphere.radius * sphere.radius) continue;
                float distance = along - Mathf.Sqrt(sphere.radius * sphere.radius - missSqr);
                if (distance >= 0f && distance < nearest) { nearest = distance; hitInfo.collider = sphere; }
            }
            return hitInfo.collider != null;
        }

        internal static void Step(float dt)
        {
            foreach (Rigidbody rb in Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None)) rb.Step(dt);
        }
    }

    public static class Screen
    {
        public static int width = 1280, height = 720;
    }

    public class Camera : Component
    {
        public float fieldOfView = 60f;

        /// <summary>
        /// Returns any live camera, with no tag check; Unity's Camera.main gives the first enabled
        /// camera tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindAnyObjectByType<Camera>();

        // A perspective camera looking along its forward; pixels count from the bottom left.
        public Ray ScreenPointToRay(Vector2 pixel)
        {
            float halfHeight = System.MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2f), halfWidth = halfHeight * Screen.width / Screen.height;
            Vector3 direction = transform.forward
                + transform.right * ((pixel.x / Screen.width * 2f - 1f) * halfWidth)
                + transform.up * ((pixel.y / Screen.height * 2f - 1f) * halfHeight);
            return new Ray(transform.position, direction);
        }
    }

    public class Material : Object { }

    public class TrailRenderer : Component
    {
        public float startWidth, endWidth, time;
        public Material material;
    }

    public class HeaderAttribute : System.Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }
}
