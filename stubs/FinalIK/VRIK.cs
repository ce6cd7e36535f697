// Stand-in for Final IK's VRIK (RootMotion.FinalIK): the component and its solver settings. Nothing is solved.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public partial class IKSolverVR
    {
        public partial class Spine { public float minHeadHeight = 0.8f; }
        public Spine spine = new Spine();
    }

    public partial class VRIK : MonoBehaviour
    {
        public IKSolverVR solver = new IKSolverVR();
    }
}
