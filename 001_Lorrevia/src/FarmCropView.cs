/*
 * Fades a crop's model as it grows and plays effects when it is harvested. Init must run before
 * Start. Init binds the crop, subscribes to its harvest event and turns the model by Perlin noise
 * of its position. Start only launches the refresh coroutine when a crop is bound. Once a second
 * the coroutine reads the renderer's property block, sets the colour alpha and writes the block
 * back.
 */
using Logic.Farm;
using System.Collections;
using UnityEngine;
using Logic.Farm.Contents;
using Lorrevia.Utils;

class FarmCropView : FarmTileContentsView
{
	public static int AlbedoHash
	{
		get { return albedoHash; }
	}
	/// <summary>
	/// FarmFlowerView reads this too. It stays -1 until some FarmCropView has run Awake.
	/// </summary>
	static int albedoHash = -1;
	FarmCrop crop;
	MaterialPropertyBlock cropPropertyBlock;
	MeshRenderer cropRenderer;
	static WaitForSeconds wait = new WaitForSeconds(1.0f);

	[Range(0f, 365f)]
	public float BaseRotation = 0f;

	[Range(0f, 180f)]
	public float RotationVariation = 180f;

	private IEnumerator updateCoroutine;

	protected override void Awake()
	{
		base.Awake();
		albedoHash = Shader.PropertyToID("_Color");
		cropPropertyBlock = new MaterialPropertyBlock();
	}

	protected void Start()
	{
		if (crop != null)
		{
			updateCoroutine = updateCrop();
			StartCoroutine(updateCoroutine);
		}
	}

	public override void Init(FarmTileView tileView, FarmTileContents content)
	{
		crop = content as FarmCrop;

		base.Init(tileView, content);

		this.cropRenderer = GetComponentInChildren<MeshRenderer>(true);

		crop.OnHarvest += Crop_OnHarvest;

		float scaleX = Mathf.PerlinNoise(gameObject.transform.position.x * 0.714f, gameObject.transform.position.z * 0.817f);

		gameObject.transform.localRotation = Quaternion.AngleAxis(BaseRotation + Mathf.Lerp(-RotationVariation, RotationVariation, scaleX), Vector3.up);
	}

	private void Crop_OnHarvest(bool isSuperHarvest)
	{
		if (!gameObject.activeInHierarchy) return;

		if (crop.State == FarmCrop.PlantState.ReadyToHarvest)
		{
			// Effects play only if the crop is still ReadyToHarvest when the event fires.
			InstantiateHarvestFX(crop.Definition, transform, isSuperHarvest);
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (crop != null)
		{
			crop.OnHarvest -= Crop_OnHarvest;
			crop = null;
		}
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
			
		// On the first enable this is still null, because Start runs after OnEnable. Later enables
		// resume the stored enumerator, which Unity stops when the object is deactivated.
		if (updateCoroutine != null)
			StartCoroutine(updateCoroutine);
	}

	private void updateVisualGrowth()
	{
		cropRenderer.GetPropertyBlock(cropPropertyBlock);
		// Alpha runs from 0.5 with no growth to 1 when fully grown, so progress 0.5 gives 0.75.
		cropPropertyBlock.SetColor(AlbedoHash, new Color(1, 1, 1, Mathf.Lerp(0.5f, 1, crop.GrowthProgress)));
		cropRenderer.SetPropertyBlock(cropPropertyBlock);
	}

	protected IEnumerator updateCrop()
	{
		while (true)
		{
			updateVisualGrowth();

			yield return wait;
		}
	}
}
