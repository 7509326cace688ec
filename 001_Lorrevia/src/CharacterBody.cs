/*
 * Builds and updates a character's visible avatar from a CharacterSelection, and keeps it in step
 * with the player's situation in a stage. SetAvatar fills empty slots with defaults and compares
 * the selection with the definitions it last built. It destroys and re-creates only the parts that
 * changed, hangs them from the body's head and chest bones, then recolours the cached materials
 * from the colour lists. Teardown runs from the dependent parts down to the body, and rebuilding
 * runs body first, because the other parts attach to its sockets and animator. In a stage, Start
 * also sets up dynamic bones and a level-of-detail group, and subscribes to player events. Those
 * events hide the body across houses and shrink or restore the backpack through a scale coroutine.
 */
using System;
using UnityEngine;
using System.Collections;
using Lorrevia.Utils;
using UnityEngine.Rendering;

public class CharacterBody : MonoBehaviour {

	/// <summary>
	/// Fetched in Awake and used without a null check by SetAvatar, so SetAvatar needs Awake to
	/// have run first.
	/// </summary>
	private CharacterAnimator characterAnimator;
	private GameObject bodyInstance;
    /// <summary>
    /// Taken from the temporary head instance before it is destroyed; a head rebuild destroys each
    /// renderer in this array.
    /// </summary>
    private SkinnedMeshRenderer[] headRenderers;
    private GameObject hairInstance;
	private GameObject glassesInstance;
	private GameObject backpackInstance;

    public GameObject BodyInstance {
		get { return bodyInstance; }
	}

    /// <summary>
    /// Null until the first SetAvatar, which makes that first call rebuild every part.
    /// </summary>
    private CharacterFeatures features;
    /// <summary>
    /// Definitions of the parts currently built; SetAvatar compares them by reference with the new
    /// selection to decide what to rebuild.
    /// </summary>
    private CharacterBodyDefinition bodyDef;
    private CharacterHeadDefinition headDef;
    private CharacterHairDefinition hairDef;
    private CharacterGlassesDefinition glassesDef;
    private CharacterBackpackDefinition backpackDef;

  
	/// <summary>
	/// Filled from Renderer.material, which gives each renderer its own material instance, so
	/// recolouring leaves shared assets alone.
	/// </summary>
	private Material bodyMaterial;
    private Material eyesMaterial;
    private Material eyebrowsMaterial;
    private Material facialHairMaterial;
    private Material headMaterial;
    private Material hairMaterial;

    /// <summary>
    /// Found by bone name only when the body is rebuilt; hair and glasses hang from the head
    /// socket, the backpack from the chest socket.
    /// </summary>
    private GameObject headSocket;
	private GameObject chestSocket;

    private const string HeadBoneName = "Avatar_Hip_Chest_Head";
	private const string ChestBoneName = "Avatar_Hip_Chest";

    private const string HeadGeoTag = "Head";
    private const string BodyGeoTag = "Body";
    public const string EyesGeoTag = "Eyes";
    private const string EyebrowsGeoTag = "EyeBrows";
    private const string FacialHairGeoTag = "FacialHair";
    private const string HairGeoTag = "Hair";

    /// <summary>
    /// Only read while a head is being built, so it must be set before the SetAvatar call that
    /// builds the head.
    /// </summary>
    private bool previewMode;
    public bool PreviewMode
    {
        get { return previewMode; }
        set { previewMode = value; }
    }

    private PlayerScript player;

    public void Awake()
	{
		characterAnimator = GetComponent<CharacterAnimator>();
	}

    /// <summary>
    /// Only runs its setup when a stage instance exists; elsewhere the character gets no dynamic
    /// bone, LOD or player wiring.
    /// </summary>
    void Start() {
        if (BaseStageScript.HasInstance)
        {
            // With a main camera, each dynamic bone stops simulating once it is more than 20 units
            // from that camera.
            DynamicBone[] dynamicBones = GetComponentsInChildren<DynamicBone>();
            Camera camera = Camera.main;
            foreach (DynamicBone bone in dynamicBones)
            {
                if (camera != null)
                {
                    bone.m_DistantDisable = true;
                    bone.m_DistanceToObject = 20.0f;
                    bone.m_ReferenceObject = Camera.main.transform;
                }
            }

            // A single LOD level culls the character when it covers less than 2.5% of screen
            // height; it lists only the renderers that exist when Start runs.
            LODGroup lodGroup = gameObject.AddComponent<LODGroup>();
            LOD[] lods = new LOD[1];
            lods[0].screenRelativeTransitionHeight = 0.025f;
            lods[0].renderers = GetComponentsInChildren<Renderer>();
            lodGroup.SetLODs(lods);

            player = GetComponent<PlayerScript>();
            if (player != null)
            {
                player.OnStateChanged += Player_OnStateChanged;
                player.OnEndHouseTransition += Player_OnEndHouseTransition;
                if (player.DecorationBeingGestured != null)
                {
                    Player_OnStateChanged(PlayerScript.PlayerState.Gesture);
                }

                // Visibility depends on where both players are, so this also listens to the local
                // player's house transitions.
                if (BaseStageScript.HasInstance && StageScript.Instance.HasLocalPlayer)
                {
                    StageScript.Instance.LocalPlayer.OnEndHouseTransition += LocalPlayer_OnEndHouseTransition;
                }

                CheckHouse();
            }
         
        }
    }
    /// <summary>
    /// Removes the handler that Start added to the local player, so that player's event no longer
    /// refers to this destroyed component.
    /// </summary>
    void OnDestroy()
    {
        if (BaseStageScript.HasInstance && StageScript.Instance.HasLocalPlayer)
        {
            StageScript.Instance.LocalPlayer.OnEndHouseTransition -= LocalPlayer_OnEndHouseTransition;
        }
    }

    void LocalPlayer_OnEndHouseTransition(PlayerScript arg1, bool arg2)
    {
        CheckHouse();
    }

  

    void Player_OnEndHouseTransition(PlayerScript arg1, bool arg2)
    {
        CheckHouse();
    }

    /// <summary>
    /// Hides the body, and the pet if one exists, when this player is remote and a local player
    /// exists. It hides them when only one of the two is in a house, or when both are in different
    /// houses. For example, remote in house A and local outdoors gives hidden, and both in house A
    /// gives shown. CheckHouse uses bodyInstance, so SetAvatar must have run before Start.
    /// </summary>
    void CheckHouse() {
        // Do not show remote player in interior if their character is not visible to us
        bool local = true;
        if (player.IsRemote && BaseStageScript.HasInstance && StageScript.Instance.LocalPlayer != null)
        {
            if (player.IsInHouse != StageScript.Instance.LocalPlayer.IsInHouse ||
                player.IsInHouse && player.House != StageScript.Instance.LocalPlayer.House)
            {
                local = false;
            }
        }

        //Also show or hide pet
        if(player.Pet != null)
        {
            player.Pet.Body.EnableBody(local);
        }

        bodyInstance.SetActive(local);
    }

    /// <summary>
    /// Handle of the running scale animation, so a new request can stop it; the coroutine clears it
    /// when it finishes.
    /// </summary>
    private Coroutine resizeBackpackCoroutine;

    /// <summary>
    /// Does nothing without a backpack. At a gesture start it shrinks the backpack only for a
    /// slotted gesture whose slot asks to hide it. At gesture end it grows it back if it looks
    /// shrunk.
    /// </summary>
    void Player_OnStateChanged(PlayerScript.PlayerState state)
    {
        if(backpackInstance == null)
        {
            return;
        }

        if(player != null)
        {
            switch (state)
            {
                case PlayerScript.PlayerState.GestureStart:
                case PlayerScript.PlayerState.WorkGestureStart:
                    if(!player.IsCurrentGestureSlotted)
                    {
                        return;
                    }

                    Logic.Farm.IGestureLocation gestureSpot = player.DecorationBeingGestured;
                    if(!gestureSpot.GetSlot(player.DecorationGestureSlot).HideBackpack)
                    {
                        return;
                    }

                    ShowBackpack(false);
                    break;
                case PlayerScript.PlayerState.GestureEnd:
                    // An x scale below 1 marks a backpack that was shrunk or is still shrinking,
                    // for example 0.4 partway through.
                    if(backpackInstance.transform.localScale.x < 1.0f)
                    {
                        ShowBackpack(true);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Stopping the old coroutine first keeps two animations from writing localScale at once; the
    /// new one starts from whatever scale is current.
    /// </summary>
    public void ShowBackpack(bool enable)
    {
        if(resizeBackpackCoroutine != null)
        {
            StopCoroutine(resizeBackpackCoroutine);
        }

        if(backpackInstance != null)
        {
            resizeBackpackCoroutine = StartCoroutine(resizeBackpack(enable ? Vector3.one : Vector3.zero));
        }
    }

    /// <summary>
    /// Lerps from the current scale to the target over 0.5 s of game time. At 0.25 s it is halfway,
    /// and a reversal mid-way continues from the partial size. It yields before each update, then
    /// snaps to the exact target at the end.
    /// </summary>
    private IEnumerator resizeBackpack(Vector3 targetSize)
    {
        const float time = 0.5f;
        float startTime = Time.time;
        Vector3 startSize = backpackInstance.transform.localScale;
        float elapsed = 0.0f;
        while( (Time.time - startTime) < time )
        {
            yield return null;
            elapsed = Time.time - startTime;
            backpackInstance.transform.localScale = Vector3.Lerp(startSize, targetSize, Mathf.Clamp01(elapsed / time));
        }

        backpackInstance.transform.localScale = targetSize;
        resizeBackpackCoroutine = null;
    }

    /// <summary>
    /// Mutates the selection itself, writing default definitions into any empty slots.
    /// </summary>
    public void SetAvatar(CharacterSelection selection, bool useCycleOffset = true) {

        // Features.Scale is clamped to 0..1 and mapped to 0.9..1.1, so 0.5 gives 1.0 and 1 gives
        // 1.1.
        float scale = Mathf.Lerp(0.9f, 1.1f, Mathf.Clamp01(selection.Features.Scale));
        transform.localScale = new Vector3(scale, scale, scale);

        // Backpack and glasses defaults always use the Male body type; body, hair and head
        // defaults use the selection's body type.
        if (selection.Backpack == null) {
            selection.Backpack = CharacterManager.GetDefaultItem<CharacterBackpackDefinition>(AvatarCustomizationCategory.Backpack, BodyTypes.Male);
        }

		if (selection.Body == null) {
            selection.Body = CharacterManager.GetDefaultItem<CharacterBodyDefinition>(AvatarCustomizationCategory.Body, selection.Features.BodyType);
        }

        if (selection.Glasses == null) {
            selection.Glasses = CharacterManager.GetDefaultItem<CharacterGlassesDefinition>(AvatarCustomizationCategory.Glasses, BodyTypes.Male);
        }

		if (selection.Hair == null) {
            selection.Hair = CharacterManager.GetDefaultItem<CharacterHairDefinition>(AvatarCustomizationCategory.Hair, selection.Features.BodyType);
        }

		if (selection.Head == null) {
            selection.Head = CharacterManager.GetDefaultItem<CharacterHeadDefinition>(AvatarCustomizationCategory.Head, selection.Features.BodyType);
        }

        // Rebuilds cascade along attachment: a body change rebuilds everything, and a head change
        // also rebuilds hair and glasses. If only the hair definition differs, only hair is
        // rebuilt.
        bool rebuildBody = features == null || selection.Features.BodyType != features.BodyType ||
                           selection.Body != bodyDef;
        bool rebuildBackpack = rebuildBody || selection.Backpack != backpackDef;
        bool rebuildHead = rebuildBody || selection.Head != headDef;
        bool rebuildHair = rebuildHead || selection.Hair != hairDef;
        bool rebuildGlasses = rebuildHead || selection.Glasses != glassesDef;

        if (rebuildGlasses) {
            UnityEngine.Object.Destroy(glassesInstance);
            glassesInstance = null;
            glassesDef = null;
        }

        if (rebuildHair) {
            UnityEngine.Object.Destroy(hairInstance);
            hairInstance = null;
            hairDef = null;

            hairMaterial = null;
        }

        if (rebuildGlasses) {
            UnityEngine.Object.Destroy(glassesInstance);
            glassesInstance = null;
            glassesDef = null;
        }

        if (rebuildHead) {
            if (headRenderers != null) {
                foreach(SkinnedMeshRenderer renderer in headRenderers) {
                    UnityEngine.Object.Destroy(renderer);
                }
            }
            headRenderers = null;
            headDef = null;

            eyesMaterial = null;
            eyebrowsMaterial = null;
            headMaterial = null;
        }

        if (rebuildBackpack) {
            UnityEngine.Object.Destroy(backpackInstance);
            backpackInstance = null;
            backpackDef = null;
        }

        // The animator reference is cleared before the body that owns it is destroyed.
        if (rebuildBody) {
            characterAnimator.Animator = null;

            UnityEngine.Object.Destroy(bodyInstance);
            bodyInstance = null;
            bodyDef = null;

            bodyMaterial = null;
        }

        if (rebuildBody) {
            bodyDef = selection.Body;

            bodyInstance = (GameObject)UnityEngine.Object.Instantiate(CharacterManager.GetResources<ResourcePrefabDefinition>(bodyDef).Prefab);
            bodyInstance.transform.parent = transform;
            bodyInstance.transform.Reset();

            Animator animator = bodyInstance.GetComponent<Animator>();
            AnimatorOverrideController clonedAnimatorOverride = AnimationClipOverrides.Clone(animator.runtimeAnimatorController);
                animator.runtimeAnimatorController = clonedAnimatorOverride;
            characterAnimator.Animator = animator;

            // Without a cycle offset, the offset is reset and the animator is advanced by the real
            // time since startup.
            if(!useCycleOffset)
            {
                characterAnimator.ResetCycleOffset();
                characterAnimator.Animator.Update(Time.realtimeSinceStartup);
            }

            headSocket = bodyInstance.GetChild(HeadBoneName);
            chestSocket = bodyInstance.GetChild(ChestBoneName);

            GameObject bodyObject = bodyInstance.GetChild(BodyGeoTag, true);
            Renderer bodyRenderer = bodyObject.GetComponent<Renderer>();
            bodyMaterial = bodyRenderer.material;
        }

        // Counter-scales the head against the root scale. For Scale 1 the root is 1.1 and the head
        // 0.9, so the head ends at about 0.99 of its base size. This runs on every call, even
        // without a rebuild.
        float scaleInverted = Mathf.Lerp(1.1f, 0.9f, Mathf.Clamp01(selection.Features.Scale));
        if(headSocket != null)
        {
            headSocket.transform.localScale = new Vector3(scaleInverted, scaleInverted, scaleInverted);
        }

        if (rebuildBackpack) {
            backpackDef = selection.Backpack;
            // A backpack definition whose prefab is null leaves no backpack instance, which
            // Player_OnStateChanged treats as nothing to animate.
            ResourcePrefabDefinition resource = CharacterManager.GetResources<ResourcePrefabDefinition>(backpackDef);
            if(resource.Prefab != null)
            {
                backpackInstance = (GameObject)UnityEngine.Object.Instantiate(CharacterManager.GetResources<ResourcePrefabDefinition>(backpackDef).Prefab);
                backpackInstance.transform.parent = chestSocket.transform;
                backpackInstance.transform.Reset();
            }
        }

        // The backpack is never scaled below 1. Scale 0 gives scaleInverted 1.1 and a backpack of
        // 1.1, while Scale 1 gives 0.9 and a backpack of 1.0.
        if(backpackInstance != null)
        {
            float backpackScale = Mathf.Max(1.0f, scaleInverted);
            backpackInstance.transform.localScale = new Vector3(backpackScale, backpackScale, backpackScale);
        }

        // The head prefab is only instantiated long enough to append its skinned meshes to the
        // body's animator and collect their renderers, then it is destroyed.
        if (rebuildHead) {
            headDef = selection.Head;
            GameObject headInstance = (GameObject)UnityEngine.Object.Instantiate(CharacterManager.GetResources<ResourcePrefabDefinition>(headDef).Prefab);
            headRenderers = headInstance.GetComponentsInChildren<SkinnedMeshRenderer>();
            characterAnimator.Animator.AppendSkinnedMesh(headInstance);
            UnityEngine.Object.Destroy(headInstance);

            // Materials are sorted by renderer name substring. Any renderer matching none of the
            // tags counts as head skin, and if several do, the last one is kept.
            foreach(var skinnedRenderer in headRenderers) {
                if(PreviewMode)
                {
                    skinnedRenderer.motionVectorGenerationMode = MotionVectorGenerationMode.Camera;
                }

                if(skinnedRenderer.name.Contains(EyesGeoTag)) {
                    eyesMaterial = skinnedRenderer.material;
                } else if (skinnedRenderer.name.Contains(EyebrowsGeoTag)) {
                    eyebrowsMaterial = skinnedRenderer.material;
                } else if (skinnedRenderer.name.Contains(FacialHairGeoTag)) {
					facialHairMaterial = skinnedRenderer.material;
                } else {
                    headMaterial = skinnedRenderer.material;
                }
            }
        }

        // A hair definition with a null prefab builds no hair and leaves hairMaterial null;
        // otherwise the first Renderer found supplies the material.
        if (rebuildHair) {
            hairDef = selection.Hair;
            ResourcePrefabDefinition hairResource = CharacterManager.GetResources<ResourcePrefabDefinition>(hairDef);
            if(hairResource.Prefab != null)
            {
                hairInstance = (GameObject)UnityEngine.Object.Instantiate(hairResource.Prefab);
                hairInstance.transform.parent = headSocket.transform;
                hairInstance.transform.Reset();

                Renderer hairRenderer = hairInstance.GetComponentInChildren<Renderer>();
                hairMaterial = hairRenderer.material;
            }
        }

        if (rebuildGlasses) {
            glassesDef = selection.Glasses;
            ResourcePrefabDefinition glassesResource = CharacterManager.GetResources<ResourcePrefabDefinition>(glassesDef);
            if(glassesResource.Prefab != null)
            {
                glassesInstance = (GameObject)UnityEngine.Object.Instantiate(glassesResource.Prefab);
                glassesInstance.transform.parent = headSocket.transform;
                glassesInstance.transform.Reset();
            }
        }

        // Colours are applied on every call, not only after a rebuild, so a colour-only change
        // needs no part rebuilt. An eye index of 7 with 5 colours becomes 4, and a negative index
        // becomes 0.
        if (eyesMaterial != null) {
			// The feature indices are clamped to the colour lists, as PetManager.GetEyeColor does.
			ColorTintDefinition eyesColor = CharacterManager.EyesColorList[Mathf.Clamp(selection.Features.EyeColor, 0, CharacterManager.EyesColorList.Count - 1)];
            ResourceTextureDefinition resource = CharacterManager.GetResources<ResourceTextureDefinition>(eyesColor);
            if (resource != null) {
                resource.ApplyRamp(eyesMaterial);
                eyesMaterial.name = "Patata";
            }
        }
			
		// One hair colour ramp tints eyebrows, hair and facial hair alike.
		if (eyebrowsMaterial != null || hairMaterial != null || facialHairMaterial != null) {
			ColorTintDefinition hairColor = CharacterManager.HairColorList[Mathf.Clamp(selection.Features.HairColor, 0, CharacterManager.HairColorList.Count - 1)];
            ResourceTextureDefinition resource = CharacterManager.GetResources<ResourceTextureDefinition>(hairColor);
            if (resource != null) {
                resource.ApplyRamp(eyebrowsMaterial);

                if (hairMaterial != null) {
                    resource.ApplyRamp(hairMaterial);
                }

				if(facialHairMaterial != null) {
					resource.ApplyRamp(facialHairMaterial);
				}
            }
        }

        // One skin colour ramp tints both the body and the head.
        if (bodyMaterial != null || headMaterial != null) {
			ColorTintDefinition skinColor = CharacterManager.SkinColorList[Mathf.Clamp(selection.Features.SkinColor, 0, CharacterManager.SkinColorList.Count - 1)];
			ResourceTextureDefinition resource = CharacterManager.GetResources<ResourceTextureDefinition>(skinColor);
        	if (resource != null) {
                resource.ApplyRamp(bodyMaterial);
                resource.ApplyRamp(headMaterial);
            }
        }

        // Kept for the next call's body type comparison.
        features = selection.Features;

        // Called last, after every part has been built and attached.
        characterAnimator.InitDynamics();
    }
}
