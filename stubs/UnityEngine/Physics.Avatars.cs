// Stand-in for Unity's physics, rendering and cameras as the avatar code uses them: colliders, Rigidbody,
// CharacterController, renderer bounds, Camera. Plain: they keep what is set through them; MovePosition moves
// the object at once. Nothing is simulated or drawn.
namespace UnityEngine
{
    public partial struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
    }

    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public partial class CapsuleCollider : Collider
    {
        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
    }

    public partial class CharacterController : Collider { }

    public partial class Rigidbody : Component
    {
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        /// <summary>
        /// Moves the transform at once; Unity updates the transform only after the next physics
        /// step.
        /// </summary>
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public void MovePosition(Vector3 position) => transform.position = position;
    }

    public partial class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Bounds bounds { get; set; }
    }

    public partial class SkinnedMeshRenderer : Renderer { }

    public enum StereoTargetEyeMask { None, Left, Right, Both }

    public partial class Camera : Behaviour
    {
        public StereoTargetEyeMask stereoTargetEye { get; set; } = StereoTargetEyeMask.Both;
    }
}
