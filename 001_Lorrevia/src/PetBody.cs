using Lorrevia.Utils;
using UnityEngine;

/// <summary>
/// Builds a pet from body, collar and tag prefabs, reusing existing instances when their
/// definitions have not changed.
/// </summary>
public class PetBody : MonoBehaviour {

	public void SetPet(PetSelection selection, bool useCycleOffset = true) {

		// Scale everything.
		float scale = 1f;
		switch (selection.Body.BodyType) {
			case PetBodyTypes.Cat:
				// Scale 0..1 maps cats to 0.7..0.9 and other bodies to 0.9..1.1; for example 0.5
				// gives 0.8 or 1.0.
				scale = Mathf.Lerp(0.7f, 0.9f, Mathf.Clamp01(selection.Scale));
				break;

			default:
				scale = Mathf.Lerp(0.9f, 1.1f, Mathf.Clamp01(selection.Scale));
				break;
		}

		// Apply the scale.
		transform.localScale = new Vector3(scale, scale, scale);

		// Query to see if we have existing data.
		bool bodyModified = bodyDef == null || bodyDef != selection.Body;
		// A new body destroys its sockets, so collar and tag must be rebuilt whenever the body
		// changes.
		bool collarModified = bodyModified || collarDef == null || collarDef != selection.Collar;
		bool tagModified = bodyModified || tagDef == null || tagDef != selection.Tag;

		// Tag
		if(tagModified) {
			// Children are destroyed before the body that holds their sockets.
			Destroy(tagInstance);
			tagDef = null;
			tagInstance = null;
		}

		// Collar
		if(collarModified) {
			Destroy(collarInstance);
			collarDef = null;
			collarInstance = null;
		}

		// Body
		if(bodyModified) {
			Destroy(bodyInstance);
			bodyDef = null;
			bodyInstance = null;
		}

		// Fetch our body script.
		CharacterPet body = null;

		// Body
		if(bodyModified) {
			bodyDef = selection.Body;

			ResourcePrefabDefinition prefabDef = PetManager.GetResources<ResourcePrefabDefinition>(bodyDef);
			// GetResources returns null for a null definition, so the result is checked before
			// reading Prefab.
			if(prefabDef != null && prefabDef.Prefab != null) {

				bodyInstance = Instantiate(prefabDef.Prefab);
				bodyInstance.transform.parent = transform;
				bodyInstance.transform.Reset();

				// Fetch our body script.
				body = bodyInstance.GetComponent<CharacterPet>();

				// Find the eyes material.
				Renderer[] renderers = bodyInstance.GetComponentsInChildren<Renderer>();
				for(int i = 0; i < renderers.Length; ++i) {
					 // Every renderer whose name contains "Eyes" is visited, and the last match
					 // wins.
					 if(renderers[i].name.Contains("Eyes")) {
						 eyesMaterial = renderers[i].material;
					 }
				}

				// In the main menu, we want our pets to go on their own cycle so they don't just go synchronized back and forth together.
				Animator anim = bodyInstance.GetComponentInChildren<Animator>();
				if(useCycleOffset) {
					CharacterAnimator.InitCycleOffset(anim);
				}

				// Hook up the animator to our main loop.
				PetAnimator test = GetComponent<PetAnimator>();
				if (test != null) {
					test.Animator = anim;
				}
			}
		}

		// Body wasn't loaded properly.
		if(bodyInstance == null) {
			return;
		}

		// Try and fetch the body if we haven't yet.
		if(body == null) {
			body = bodyInstance.GetComponent<CharacterPet>();
		}

		// Apply the scale to the head to adjust colliders.
		if(body != null && body.Head != null && body.CollarScale != null) {
			// The head and collar scale the other way from the body: a larger selection gives a
			// smaller head, from 1.1 down to 0.9.
			float partScale = Mathf.Lerp(1.1f, 0.9f, Mathf.Clamp01(selection.Scale));
			body.Head.transform.localScale = new Vector3(partScale, partScale, partScale);

			partScale = Mathf.Lerp(1.02f, 0.95f, Mathf.Clamp01(selection.Scale));
			body.CollarScale.transform.localScale = new Vector3(partScale, partScale, partScale);

			// apply the inverse to the tag instead of scaling it / making it blur.
			partScale = 1f / (partScale * body.CollarScale.transform.parent.localScale.x);
			// Takes whichever of multiplying or dividing by the body scale gives more, so the tag
			// result is never below the inverse.
			partScale = Mathf.Max(partScale * scale, partScale / scale);
			// Only Head and CollarScale are checked above, so TagSocket must also be assigned on
			// the pet prefab.
			body.TagSocket.transform.localScale = new Vector3(partScale, partScale, partScale);
		}

		// Collar
		if(collarModified && body != null && body.CollarSocket != null) {
			collarDef = selection.Collar;
			ResourcePrefabDefinition prefabDef = PetManager.GetResources<ResourcePrefabDefinition>(collarDef);
			if(prefabDef != null && prefabDef.Prefab != null) {

				collarInstance = Instantiate(prefabDef.Prefab);
				collarInstance.transform.parent = body.CollarSocket.transform;
				collarInstance.transform.Reset();

				Renderer renderer = collarInstance.GetComponentInChildren<Renderer>();
				collarMaterial = renderer.material;

				Texture emissionTex = null;
				bool hasEmission = collarMaterial.HasProperty("_EmissionMap");
				if(hasEmission) {
					emissionTex = collarMaterial.GetTexture("_EmissionMap");
				}

				// Emission is tinted by colour only when the material has no emission texture to
				// provide it.
				tintCollarEmission = !hasEmission || emissionTex == null;
			}
		}

		// Tag
		if(tagModified && body != null && body.TagSocket != null) {
			tagDef = selection.Tag;
			ResourcePrefabDefinition prefabDef = PetManager.GetResources<ResourcePrefabDefinition>(tagDef);
			if(prefabDef != null && prefabDef.Prefab != null) {

				tagInstance = Instantiate(prefabDef.Prefab);
				tagInstance.transform.parent = body.TagSocket.transform;
				tagInstance.transform.Reset();

				Renderer renderer = tagInstance.GetComponentInChildren<Renderer>();
				tagMaterial = renderer.material;
			}
		}

		// Query the new colors.
		eyeColor = selection.EyeColor;
		collarColor = selection.CollarColor;
		detailColor = selection.DetailColor;

		// The collar lookups go unused below; the collar colours are read from VehicleManager.
		ColorTintDefinition eyeDef = PetManager.GetEyeColor(eyeColor);
		ColorTintDefinition collarTintDef = PetManager.GetCollarColor(collarColor);
		ColorTintDefinition detailDef = PetManager.GetCollarColor(detailColor);

		if(collarMaterial != null) {
			Color collarA = VehicleManager.GetColor(collarColor).ColorA;
			Color collarB = VehicleManager.GetColor(detailColor).ColorA;
			ColorTintDefinition.Apply(collarMaterial, collarA, collarB);

			if(tintCollarEmission) {
				Color emissionColor = collarB;
				float emisHue;
				float emisSaturation;
				float emisValue;
				Color.RGBToHSV(emissionColor, out emisHue, out emisSaturation, out emisValue);
				// Colours with noticeable saturation are boosted to 0.8; near-greys are left
				// alone.
				if(emisSaturation > 0.15f) {
					emisSaturation = 0.8f;
					emissionColor = Color.HSVToRGB(emisHue, emisSaturation, emisValue);
				}
				// Raises each channel to the power 2.2 and doubles it for emission; for example
				// 0.5 gives about 0.218 × 2 ≈ 0.435.
				emissionColor.r = Mathf.Pow(emissionColor.r, 2.2f) * 2;
				emissionColor.g = Mathf.Pow(emissionColor.g, 2.2f) * 2;
				emissionColor.b = Mathf.Pow(emissionColor.b, 2.2f) * 2;
				emissionColor.a = 1.0f;
				collarMaterial.SetColor("_EmissionColor", emissionColor);
			}

			// Apply a white ramp to the tag, with the secondary color as a custom tint for the number.
			if(tagMaterial != null) {
				ColorTintDefinition.Apply(tagMaterial, Color.white, collarB);
			}
		}

		// Apply the eye color.
		if(eyesMaterial != null) {
			// Uses the clamped lookup from GetEyeColor.
			ResourceTextureDefinition eyeRamp = CharacterManager.GetResources<ResourceTextureDefinition>(eyeDef);
			if(eyeRamp != null) {
				eyeRamp.ApplyRamp(eyesMaterial);
			}
		}

		// Move dynamic bone disabling distance to 30m
		if (BaseStageScript.HasInstance) {
			DynamicBone[] bones = bodyInstance.GetComponentsInChildren<DynamicBone>();
			Camera cam = Camera.main;
			foreach (var bone in bones) {
				// Bones keep their current settings when there is no main camera.
				if (cam != null) {
					bone.m_DistantDisable = true;
					bone.m_DistanceToObject = 30f;
					bone.m_ReferenceObject = Camera.main.transform;
				}
			}
		}

		// Apply the pitch to all the audio.

		AudioLoopHelper audio = bodyInstance.GetComponentInChildren<AudioLoopHelper>();
		if (audio != null) {
			// This Lerp clamps its input, so the pitch runs from 1.1 for the smallest pet to 1.0
			// for the largest.
			audio.Audio.pitch = Mathf.Lerp(1.1f,1f,selection.Scale);
		}

		CharacterAnimatorEvents animEvents = bodyInstance.GetComponentInChildren<CharacterAnimatorEvents>();
		if (animEvents != null) {
			animEvents.Pitch = Mathf.Lerp(1.2f,0.9f,selection.Scale);
		}
	}

	public void EnableBody(bool enabled) {
		if (bodyInstance != null) {
			bodyInstance.SetActive(enabled);
		}
	}
	/// <summary>
	/// Fetches the body instance.
	/// </summary>
	/// <value>The body instance.</value>
	public GameObject BodyInstance { get { return bodyInstance; } }

	private GameObject bodyInstance;
	private GameObject collarInstance;
	private GameObject tagInstance;

	private int eyeColor;
	private int collarColor;
	private int detailColor;

	// For storing the body / collar / tag for checking modified status.
	private PetBodyDefinition bodyDef;
	private PetCollarDefinition collarDef;
	private PetTagDefinition tagDef;

	// materials
	private Material tagMaterial;
	private Material collarMaterial;
	private bool tintCollarEmission;

	private Material eyesMaterial;

}
