/*
 * Drives a pet's animator and IK from its PetScript and physics body while a stage exists; outside
 * a stage it cycles the animator between two states on a timer. Assigning Animator finds breathing
 * audio, look-at IK and a quadruped grounder under the owning CharacterPet. Update then sets speed
 * and state, steers the head towards the player, scales breathing volume and fades grounding
 * during jumps. Respawns spawn teleport effects near the local player.
 */
using Lorrevia.Utils;
using RootMotion.FinalIK;
using System.Collections;
using UnityEngine;

public class PetAnimator : MonoBehaviour
{
    public GameObject TeleportFX;

    private Animator anim;

    private Rigidbody rb;

    private LookAtIK lookAt;

    private GameObject lookAtTarget;

    private GrounderQuadruped grounderQuad;

    private PetScript pet;

    private AudioLoopHelper breathingLoop;

    private float startBreathVolume;

    public Animator Animator
    {
        get
        {
            return this.anim;
        }
        set
        {
            this.anim = value;
            // Each lookup is optional: with no CharacterPet above the animator none are set, and
            // Update skips whatever is missing. A new child LookAtTarget object is made each time
            // a LookAtIK is found.
            CharacterPet characterPet = this.anim.GetComponentInParent<CharacterPet>();
            if (characterPet != null)
            {
                this.breathingLoop = characterPet.GetComponentInChildren<AudioLoopHelper>();
                if (this.breathingLoop != null)
                {
                    this.startBreathVolume = this.breathingLoop.Audio.volume;
                }
                this.lookAt = characterPet.GetComponentInChildren<LookAtIK>();
                if (this.lookAt != null)
                {
                    this.lookAtTarget = new GameObject("LookAtTarget");
                    this.lookAtTarget.transform.parent = base.transform;
                    this.lookAt.solver.target = this.lookAtTarget.transform;
                }
                this.grounderQuad = characterPet.GetComponentInChildren<GrounderQuadruped>();
            }
        }
    }

    private void Start()
    {
        if (!BaseStageScript.HasInstance)
        {
            this.StartCoroutine(this.customizeBehaviour());
        }
        else
        {
            this.pet = base.GetComponent<PetScript>();
            if (this.pet != null)
            {
                this.pet.OnRespawn += this.Pet_OnRespawn;
            }
            this.rb = base.GetComponent<Rigidbody>();
            if (this.rb != null)
            {
                // This branch only runs with a stage, so the body ends up non-kinematic with
                // gravity on.
                this.rb.isKinematic = !BaseStageScript.HasInstance;
                this.rb.useGravity = !this.rb.isKinematic;
            }
        }
    }

    private IEnumerator customizeBehaviour()
    {
        while (true)
        {
            if (this.anim != null)
            {
                this.anim.SetInteger(CharacterAnimator.STATE_HASH, 0);
            }
            // Holds state 0 for a random 6 to 20 seconds, then state 2 for about 2.67 seconds, and
            // repeats forever.
            yield return new WaitForSeconds(Mathf.Lerp(6f, 20f, UnityEngine.Random.value));
            if (this.anim != null)
            {
                this.anim.SetInteger(CharacterAnimator.STATE_HASH, 2);
            }
            yield return new WaitForSeconds(2.6666667f);
        }
    }

    private void Pet_OnRespawn(Vector3 origin, Vector3 target)
    {
        if (this.TeleportFX != null)
        {
            if (CharacterAnimatorFX.isCloseToLocalPlayer(origin))
            {
                UnityEngine.Object.Instantiate<GameObject>(this.TeleportFX, origin, Quaternion.identity);
            }
            // The arrival effect is skipped for a non-remote player's pet inside the house. Both
            // effects also need to be near the local player.
            if (!this.pet.Player.IsInHouse || this.pet.Player.IsRemote)
            {
                if (CharacterAnimatorFX.isCloseToLocalPlayer(target))
                {
                    UnityEngine.Object.Instantiate<GameObject>(this.TeleportFX, target, Quaternion.identity);
                }
            }
        }
    }

    public void Update()
    {
        if (BaseStageScript.HasInstance)
        {
            if (this.anim != null)
            {
                if (this.anim.gameObject.activeInHierarchy)
                {
                    // Speed is horizontal velocity divided by x scale: a pet scaled 2 moving at 4
                    // units per second reports 2.
                    this.anim.SetFloat(CharacterAnimator.SPEED_HASH, GameMath._XZ(this.rb.velocity).magnitude * (1f / base.transform.localScale.x));
                    this.anim.SetInteger(CharacterAnimator.STATE_HASH, (int)this.pet.State);
                    if (this.lookAt != null)
                    {
                        Vector3 lookPoint = this.pet.Player.transform.position + new Vector3(0f, 0.7f, 0f);
                        this.lookAtTarget.transform.position = Vector3.Lerp(this.lookAtTarget.transform.position, lookPoint, Time.deltaTime * 8f);
                        float lookWeight = 0f;
                        if (!this.pet.Player.IsCurrentGestureSlotted && this.pet.State != PetScript.PetState.Jump)
                        {
                            // The weight is full when the player is within about 70 degrees of the
                            // pet's flat facing (dot at least 1/3), and zero when beside or
                            // behind. At 80 degrees the dot is 0.17, giving 0.52.
                            lookWeight = Vector2.Dot(GameMath._XZ(base.transform.forward), GameMath._XZ(this.pet.Player.transform.position - base.transform.position).normalized);
                            lookWeight = Mathf.Clamp01(lookWeight * 3f);
                        }
                        // The weight is then scaled by the animator's look-at parameter and zeroed
                        // when the pet cannot see the player, before easing at rate 8.
                        lookWeight *= Mathf.Clamp01(this.anim.GetFloat(CharacterAnimator.LOOKAT_HASH));
                        lookWeight *= (this.pet.CanSeePlayer ? 1f : 0f);
                        this.lookAt.solver.IKPositionWeight = Mathf.Lerp(this.lookAt.solver.IKPositionWeight, lookWeight, Time.deltaTime * 8f);
                    }
                    if (this.breathingLoop != null)
                    {
                        this.breathingLoop.Volume = this.startBreathVolume * this.anim.GetFloat(CharacterAnimator.BREATHING_HASH);
                    }
                    if (this.grounderQuad != null)
                    {
                        // Grounding eases to 0 while jumping and back to 1 otherwise.
                        this.grounderQuad.weight = Mathf.Lerp(this.grounderQuad.weight, (float)((this.pet.State == PetScript.PetState.Jump) ? 0 : 1), Time.deltaTime * 8f);
                    }
                }
            }
        }
    }
}
