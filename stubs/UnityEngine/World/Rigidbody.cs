// Part of the engine stand-in: Rigidbody. It keeps its state, forces change the velocity, position is the
// transform's position, and Physics moves a non-kinematic one that has a velocity at the fixed time step.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public Vector3 centerOfMass { get; set; }
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic)
            {
                return;
            }
            velocity = velocity + (mode == ForceMode.Impulse ? force / mass : force * (Time.fixedDeltaTime / mass));
        }

        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }
    }
}
