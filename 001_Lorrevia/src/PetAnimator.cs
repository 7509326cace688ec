using Lorrevia.Utils;
using RootMotion.FinalIK;
using System.Collections;
using UnityEngine;

/// <summary>
/// Drives a pet's animator, look-at IK, quadruped grounding and breathing volume from PetScript
/// state. Without a stage instance it plays a simple idle loop instead.
/// </summary>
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
            // All the helper components are looked up from the CharacterPet parent of the new
            // animator. Assigning a different animator makes a fresh look-at target object, and
            // any earlier one stays behind as a child.
            this.anim = value;
            CharacterPet componentInParent = this.anim.GetComponentInParent<CharacterPet>();
            bool flag = componentInParent != null;
            if (flag)
            {
                this.breathingLoop = componentInParent.GetComponentInChildren<AudioLoopHelper>();
                bool flag2 = this.breathingLoop != null;
                if (flag2)
                {
                    // The initial volume is the baseline that the animator's breathing curve
                    // scales each frame.
                    this.startBreathVolume = this.breathingLoop.Audio.volume;
                }
                this.lookAt = componentInParent.GetComponentInChildren<LookAtIK>();
                bool flag3 = this.lookAt != null;
                if (flag3)
                {
                    this.lookAtTarget = new GameObject("LookAtTarget");
                    this.lookAtTarget.transform.parent = base.transform;
                    this.lookAt.solver.target = this.lookAtTarget.transform;
                }
                this.grounderQuad = componentInParent.GetComponentInChildren<GrounderQuadruped>();
            }
        }
    }

    private void Start()
    {
        bool flag = !BaseStageScript.HasInstance;
        if (flag)
        {
            // Outside a stage, such as on a customization screen, there is no PetScript or
            // physics, so only the timed animation loop runs.
            this.StartCoroutine(this.customizeBehaviour());
        }
        else
        {
            this.pet = base.GetComponent<PetScript>();
            bool flag2 = this.pet != null;
            if (flag2)
            {
                this.pet.OnRespawn += this.Pet_OnRespawn;
            }
            this.rb = base.GetComponent<Rigidbody>();
            bool flag3 = this.rb != null;
            if (flag3)
            {
                // This branch runs only when HasInstance is true, so the body always ends up
                // non-kinematic with gravity on.
                this.rb.isKinematic = !BaseStageScript.HasInstance;
                this.rb.useGravity = !this.rb.isKinematic;
            }
        }
    }

    private IEnumerator customizeBehaviour()
    {
        while (true)
        {
            bool flag = this.anim != null;
            if (flag)
            {
                this.anim.SetInteger(CharacterAnimator.STATE_HASH, 0);
            }
            // Stays in state 0 for a random 6 to 20 seconds, then plays state 2 for about 2.67
            // seconds, and repeats forever.
            yield return new WaitForSeconds(Mathf.Lerp(6f, 20f, UnityEngine.Random.value));
            bool flag2 = this.anim != null;
            if (flag2)
            {
                this.anim.SetInteger(CharacterAnimator.STATE_HASH, 2);
            }
            yield return new WaitForSeconds(2.6666667f);
        }
    }

    private void Pet_OnRespawn(Vector3 origin, Vector3 target)
    {
        bool flag = this.TeleportFX != null;
        if (flag)
        {
            bool flag2 = CharacterAnimatorFX.isCloseToLocalPlayer(origin);
            if (flag2)
            {
                UnityEngine.Object.Instantiate<GameObject>(this.TeleportFX, origin, Quaternion.identity);
            }
            // The arrival effect is skipped when a local player's pet lands inside the house.
            bool flag3 = !this.pet.Player.IsInHouse || this.pet.Player.IsRemote;
            if (flag3)
            {
                bool flag4 = CharacterAnimatorFX.isCloseToLocalPlayer(target);
                if (flag4)
                {
                    UnityEngine.Object.Instantiate<GameObject>(this.TeleportFX, target, Quaternion.identity);
                }
            }
        }
    }

    public void Update()
    {
        // Update relies on rb and pet, which Start assigns only when a stage instance exists.
        bool flag = !BaseStageScript.HasInstance;
        if (!flag)
        {
            bool flag2 = this.anim == null;
            if (!flag2)
            {
                bool flag3 = !this.anim.gameObject.activeInHierarchy;
                if (!flag3)
                {
                    // Horizontal speed is divided by the x scale, so bigger pets don't play the
                    // walk animation faster at the same world speed.
                    this.anim.SetFloat(CharacterAnimator.SPEED_HASH, GameMath._XZ(this.rb.velocity).magnitude * (1f / base.transform.localScale.x));
                    this.anim.SetInteger(CharacterAnimator.STATE_HASH, (int)this.pet.State);
                    bool flag4 = this.lookAt != null;
                    if (flag4)
                    {
                        // The gaze aims 0.7 units above the owner's feet, and the target is
                        // smoothed so the head doesn't snap.
                        Vector3 b = this.pet.Player.transform.position + new Vector3(0f, 0.7f, 0f);
                        this.lookAtTarget.transform.position = Vector3.Lerp(this.lookAtTarget.transform.position, b, Time.deltaTime * 8f);
                        float num = 0f;
                        bool flag5 = !this.pet.Player.IsCurrentGestureSlotted && this.pet.State != PetScript.PetState.Jump;
                        if (flag5)
                        {
                            // Weight follows how far the owner is in front of the pet. A dot
                            // product of 1/3 or more gives full weight, and anything behind gives
                            // zero.
                            num = Vector2.Dot(GameMath._XZ(base.transform.forward), GameMath._XZ(this.pet.Player.transform.position - base.transform.position).normalized);
                            num = Mathf.Clamp01(num * 3f);
                        }
                        // The animator's LOOKAT curve, and whether the pet can see the player,
                        // gate the result. Gestures and jumps force the weight to zero.
                        num *= Mathf.Clamp01(this.anim.GetFloat(CharacterAnimator.LOOKAT_HASH));
                        num *= (this.pet.CanSeePlayer ? 1f : 0f);
                        this.lookAt.solver.IKPositionWeight = Mathf.Lerp(this.lookAt.solver.IKPositionWeight, num, Time.deltaTime * 8f);
                    }
                    bool flag13 = this.breathingLoop != null;
                    if (flag13)
                    {
                        float @float = this.anim.GetFloat(CharacterAnimator.BREATHING_HASH);
                        this.breathingLoop.Volume = this.startBreathVolume * @float;
                    }
                    bool flag14 = this.grounderQuad != null;
                    if (flag14)
                    {
                        // Ground alignment fades out during jumps, so the feet are not pinned to
                        // terrain in midair.
                        this.grounderQuad.weight = Mathf.Lerp(this.grounderQuad.weight, (float)((this.pet.State == PetScript.PetState.Jump) ? 0 : 1), Time.deltaTime * 8f);
                    }
                }
            }
        }
    }
}
