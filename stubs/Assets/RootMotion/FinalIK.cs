// Stand-in for the RootMotion Final IK asset: the IK components hold the weights, targets and settings that the
// character scripts set; no IK is solved.
using UnityEngine;

namespace RootMotion
{
	public class SolverManager : MonoBehaviour
	{
	}
}

namespace RootMotion.FinalIK
{
	public class IKSolver
	{
		public float IKPositionWeight = 1f;
		public int iterations = 4;
	}

	public class IKSolverLookAt : IKSolver
	{
		public Transform target;
	}

	public class LookAtIK : SolverManager
	{
		public IKSolverLookAt solver = new IKSolverLookAt();
	}

	public class FullBodyBipedIK : SolverManager
	{
		public IKSolver solver = new IKSolver();
	}

	public class Grounding
	{
		public enum Quality
		{
			Fastest,
			Simple,
			Best
		}

		public Quality quality = Quality.Best;
	}

	public class GrounderFBBIK : MonoBehaviour
	{
		public float weight = 1f;
		public Grounding solver = new Grounding();
	}

	public class GrounderQuadruped : MonoBehaviour
	{
		public float weight = 1f;
	}
}
