/*
 * Turns animation footstep events into sounds, particle bursts and gamepad rumble, driven by a
 * CharacterFootstepDefinition asset. Start takes speed from a parent MilkThirdPersonController or
 * Rigidbody, creates one particle instance per distinct effect prefab, maps material hash codes to
 * footstep list indices, finds the foot bones and adds a 3D AudioSource. Footstep filters by
 * camera distance and a 0.15 s rate limit; footstepDelayed then raycasts down from the foot and
 * raises OnOverrideFootstep or calls PerformFootstep, which resolves the material to a
 * FootstepData entry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Lorrevia.Utils;
using Lorrevia.Input;

/// <summary>
/// This components creates audio and graphic footsteps for the character animation.
/// It sends footstep messages depending on the character animation and the current terrain.
/// </summary>
public class CharacterFootsteps : MonoBehaviour {	
    public LayerMask FloorMask;
    public CharacterFootstepDefinition FootstepDefinition;
    public bool EnableParticles = true;
    private MilkThirdPersonController tpc;
    private Rigidbody rb;
    /// <summary>
    /// Walking steps start at half volume and pitch 1, sprinting at full volume and pitch 1.1,
    /// before speed and random scaling.
    /// </summary>
    const float WalkingVolume = 0.5f, RunningVolume = 1f, WalkingPitch = 1f, RunningPitch = 1.1f;
    private Dictionary<GameObject, ParticleSystem> particleList;
    /// <summary>
    /// Maps PhysicMaterial.GetHashCode to a FootstepList index; filled in Start and grown lazily in
    /// PerformFootstep.
    /// </summary>
    protected Dictionary<int, int> materialHash;

    [Header("Bone Properties")]
    public string LeftFootName = "LegLeft_foot_toe";
    public string RightFootName = "LegRight_foot_toe";
    protected GameObject leftFoot, rightFoot;
    protected AudioSource _audio;

	/// <summary>
	/// -1 means no override, otherwise an index into FootstepDefinition.OverrideList.
	/// </summary>
	private int activeOverride = -1;

    bool enableVibration;
    public bool EnableVibration { get { return enableVibration; } set { enableVibration = value; } }

    public event System.Action<Collider, Vector3> OnOverrideFootstep;

	public void SetActiveOverride(string overrideId) {
		activeOverride = -1;
		// There is no break, so the last entry with a matching id wins; an unknown id leaves -1.
		for (int i = 0; i < FootstepDefinition.OverrideList.Length; i++) {
			var ov = FootstepDefinition.OverrideList[i];
			if (ov.ID == overrideId) {
				activeOverride = i;
			}		
		}
	}
	
    protected virtual void Start() {
        tpc = GetComponentInParent<MilkThirdPersonController>();
		if (tpc == null) { // Using audio with third person controller right now.
			// Rigidbody velocity is used for speed only when no controller is found.
			rb = GetComponentInParent<Rigidbody>();	
		}
		
        particleList = new Dictionary<GameObject, ParticleSystem>();
        materialHash = new Dictionary<int, int>();

        if (FootstepDefinition == null) {
            return;
        }
        
        for (int i = 0; i < FootstepDefinition.FootstepList.Length; i++) {
            var fsData = FootstepDefinition.FootstepList[i];
            // Each list entry needs a distinct material, since Add throws on a repeated key.
            materialHash.Add(fsData.Material.GetHashCode(), i);

            if (fsData.EffectPrefabs != null && fsData.EffectPrefabs.Count > 0) {
                foreach (var ep in FootstepDefinition.FootstepList[i].EffectPrefabs) {
                    // One instance per prefab even when several entries list it, so they share one
                    // particle system moved to each step.
                    if (ep != null && !particleList.ContainsKey(ep)) {
                        var particleGo = Instantiate(ep) as GameObject;
                        particleGo.name = ep.name;
                        particleGo.transform.parent = gameObject.transform;
                        particleGo.transform.Reset();
                        var particle = particleGo.GetComponent<ParticleSystem>();
                        particleList.Add(ep, particle);
                    }
                }
            }
        }

        // Feet reference.
        var anim = GetComponentInChildren<Animator>();
        if (anim == null && transform.parent != null) {
            anim = transform.parent.GetComponentInChildren<Animator>();
        }
        if (anim != null) {
            // Bones are looked up only when an Animator is found; if either is missing, steps use
            // this transform's position.
            leftFoot = SceneUtils.GetChild(gameObject, LeftFootName, true, false);
            rightFoot = SceneUtils.GetChild(gameObject, RightFootName, true, false);
        }

        // Audio source
        _audio = gameObject.AddComponent<AudioSource>();
        _audio.outputAudioMixerGroup = FootstepDefinition.MixerGroup;
        _audio.spatialBlend = 1f;
        _audio.rolloffMode = AudioRolloffMode.Linear;
        _audio.minDistance = FootstepDefinition.MinDistance;
        _audio.maxDistance = FootstepDefinition.MaxDistance;
        // On Unity's 0 to 256 scale higher means less important, so footsteps give up voices
        // first.
        _audio.priority = 200;
    }

    float lastStepTime = 0f;
    public void Footstep(int footIndex) {
        if (enabled == false) // Only if enabled.
            return;
        
        if (Camera.main != null) {
            Vector3 p = transform.position - Camera.main.transform.position;
            // With maxDistance 15, steps more than 15 units (225 squared) from the main camera are
            // dropped.
            if (p.sqrMagnitude > _audio.maxDistance * _audio.maxDistance) {
                // Too far.
                return;
            }
        }

        // Steps under 0.15 s apart, such as overlapping animation events, collapse into one.
        if (Time.time - lastStepTime < 0.15f) {
            // Too soon.
            return;
        }

        lastStepTime = Time.time;
        StartCoroutine(footstepDelayed(footIndex));
    }
    
    IEnumerator footstepDelayed(int footIndex) {
        // Bone positions are read after this frame's animation has been applied.
        yield return new WaitForEndOfFrame();

        Vector3 pos = transform.position;
        if (leftFoot != null && rightFoot != null) {
            // Even indices use the left foot, odd the right; indices above 1 also make the step
            // ignore speed.
            if (footIndex % 2 == 0)
                pos = leftFoot.transform.position;
            else
                pos = rightFoot.transform.position;
        }

        RaycastHit hit = new RaycastHit();
        // Casts 2 units down from 1 unit above the foot, finding ground up to 1 unit below it.
        if (Physics.Raycast(pos + Vector3.up, -Vector3.up, out hit, 2f, FloorMask)) {
			// Any subscriber replaces the default footstep entirely.
			if (OnOverrideFootstep != null) {
				OnOverrideFootstep (hit.collider, hit.point);
			}
			else {
				// Forward follows the character while up follows the surface normal.
				this.PerformFootstep(hit.collider.sharedMaterial, hit.point, Quaternion.LookRotation(transform.forward, hit.normal), footIndex, footIndex > 1);	
			}
        }
    }
    
    public void PerformFootstep(PhysicMaterial material, Vector3 pos, Quaternion rotation, int effectIndex = 0, bool ignoreSpeed = false) {
        if (FootstepDefinition == null || FootstepDefinition.FootstepList.Length <= 0) 
            return;

		int index = 0;
		if (activeOverride >= 0) {
			material = FootstepDefinition.OverrideList[activeOverride].GetOverride(material);
		}
        if (material != null) {
            // An unknown material gets index 0, or the first later entry whose material name
            // contains its name; hit material "Grass" would match an entry named "WetGrass". The
            // result is cached, so the name scan runs once per material.
            if (!materialHash.ContainsKey(material.GetHashCode())) {
                materialHash.Add(material.GetHashCode(), 0);

                for (int i = 1; i < FootstepDefinition.FootstepList.Length; i++) {
                    if (FootstepDefinition.FootstepList[i].Material.name.Contains(material.name)) {
                        materialHash[material.GetHashCode()] = i;
                        break;
                    }
                }
            }

            index = materialHash[material.GetHashCode()];
        }

        // The clamp keeps any cached index inside the list.
        FootstepData fstep = FootstepDefinition.FootstepList[Mathf.Clamp(index, 0, FootstepDefinition.FootstepList.Length - 1)];

        float speed = 1f;
        if (tpc != null) {
            speed = Mathf.Clamp01(tpc.Speed);
        }
		
		// A Rigidbody overrides controller speed; horizontal speed of 1 unit/s or more counts as
		// full.
		if (rb != null) {
			speed = Mathf.Clamp01( Lorrevia.Utils.GameMath._XZ(rb.velocity).magnitude );
		}

        if (fstep.Sounds != null && fstep.Sounds.HasClips) {
            float pitch = 1f;
            float volume = 1f;
            if (tpc != null) {
                volume = tpc.IsSprinting ? RunningVolume : WalkingVolume;
                pitch = tpc.IsSprinting ? RunningPitch : WalkingPitch;
            }
            // Walking at speed 0.6 gives 0.5 × 0.6 = 0.3, then the random factor makes 0.195 to
            // 0.3 before the definition's Volume.
            if(!ignoreSpeed)
                volume *= speed;
            volume *= UnityEngine.Random.Range(0.65f, 1f);
            fstep.Sounds.Play(_audio, pitch, volume * FootstepDefinition.Volume);
        }

        if (EnableParticles) {
            if (speed > 0.3f || ignoreSpeed) {
                var particle = (ParticleSystem)null;
                GameObject prefab = null;

                // Particles are found through the definition's exact material lookup, not
                // materialHash, so a name-matched material shows none; a null material uses entry
                // 0.
                var fstepData = FootstepDefinition[material];
                if (fstepData != null) {
                    prefab = fstepData.GetEffectPrefab(effectIndex);
                }

                if (prefab != null && particleList.TryGetValue(prefab, out particle)) {
                    particle.transform.position = pos;
                    particle.Play();
                }
            }
        }

        // Rumble needs a controller and EnableVibration, with the same 0.3 speed threshold as
        // particles.
        if (tpc != null && enableVibration) {
            if (speed > 0.3f || ignoreSpeed) {
                if (tpc.IsSprinting)
                    Lorrevia.Input.Gamepad.VibrateFor(InputManager.PlayerIndices, FootstepDefinition.RunLeftVibration, FootstepDefinition.RunRightVibration, FootstepDefinition.RunVibrationLength);
                else
                    Lorrevia.Input.Gamepad.VibrateFor(InputManager.PlayerIndices, FootstepDefinition.WalkLeftVibration, FootstepDefinition.WalkRightVibration, FootstepDefinition.WalkVibrationLength);
            }
        }
    }
        
    /// <summary>
    /// Clears all pooled particle systems; does nothing before Start.
    /// </summary>
    public void Reset() {
        if (particleList == null)
            return;
        foreach (var particle in particleList.Values) {
            particle.Clear();
        }
    }
}
