// Stand-in for Unity's Rigidbody and Animator, not the engine: a body moves by its velocity each physics step,
// with its drag; there are no collisions. The host sets an Animator's root motion.
namespace UnityEngine
{
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public enum RigidbodyConstraints { None = 0, FreezeRotation = 112, FreezeAll = 126 }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public float drag;
        public RigidbodyInterpolation interpolation;
        public RigidbodyConstraints constraints;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        /// <summary>A continuous force over one physics step.</summary>
        public void AddForce(Vector3 force) => velocity += force / mass * Time.fixedDeltaTime;

        public void MovePosition(Vector3 target) => position = target;

        public void MoveRotation(Quaternion target) => rotation = target;

        internal void Integrate(float dt)
        {
            velocity *= 1f / (1f + drag * dt);
            position += velocity * dt;
        }
    }

    public class Animator : Behaviour
    {
        /// <summary>The root motion of the current frame, set by the host.</summary>
        public Vector3 deltaPosition { get; set; }
    }
}
