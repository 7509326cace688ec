/*
 * Caches the pet's child Animator and exposes it read-only. It switches off the quadruped grounder
 * when no stage instance exists, so the pet works in previews that lack a game stage.
 */
using UnityEngine;
using RootMotion.FinalIK;

public class CharacterPet : MonoBehaviour
{
	private Animator anim;
	public Animator Animator { get { return anim; } }
	public GameObject CollarSocket;
	public GameObject TagSocket;

	[Header("Head Size Parameters")]
	public GameObject Head;

	public GameObject CollarScale;

	private GrounderQuadruped grounder;

    private void Awake()
    {
        anim = GetComponentInChildren<Animator>();
		grounder = GetComponentInChildren<GrounderQuadruped>();
		if (grounder != null && !BaseStageScript.HasInstance)
		{
			// only use grounder when in a game, player preview doesn't support it
			grounder.gameObject.SetActive(false);
		}
    }
}
