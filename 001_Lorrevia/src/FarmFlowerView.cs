/*
 * Gives a flower the same growth fade and noise-based rotation as FarmCropView. It borrows
 * FarmCropView.AlbedoHash, so the colour property ID is set only after a crop view has run Awake.
 * Harvest works differently: effects play on every harvest event with no state check, and the
 * alpha is refreshed at once.
 */
using Logic.Farm;
using System.Collections;
using UnityEngine;
using Logic.Farm.Contents;
using Lorrevia.Utils;

class FarmFlowerView : FarmTileContentsView
{
	FarmFlower flower;
	MaterialPropertyBlock flowerPropertyBlock;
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
		flowerPropertyBlock = new MaterialPropertyBlock();
	}

	protected void Start()
	{
		if (flower != null)
		{
			updateCoroutine = updateFlower();
			StartCoroutine(updateCoroutine);
		}
	}

	public override void Init(FarmTileView tileView, FarmTileContents content)
	{
		flower = content as FarmFlower;

		base.Init(tileView, content);

		this.cropRenderer = GetComponentInChildren<MeshRenderer>(true);

		flower.OnHarvest += Crop_OnHarvest;

		float scaleX = Mathf.PerlinNoise(gameObject.transform.position.x * 0.714f, gameObject.transform.position.z * 0.817f);

		// Noise near 0.5 leaves BaseRotation unchanged. With the default variation of 180, noise
		// 0.25 turns the model by -90 degrees.
		gameObject.transform.localRotation = Quaternion.AngleAxis(BaseRotation + Mathf.Lerp(-RotationVariation, RotationVariation, scaleX), Vector3.up);
	}

	private void Crop_OnHarvest(bool isSuperHarvest)
	{
		if (!gameObject.activeInHierarchy) return;

		InstantiateHarvestFX(flower.Definition, transform, isSuperHarvest);

		// Refreshes the alpha now instead of waiting up to a second for the coroutine.
		updateVisualGrowth();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (flower != null)
		{
			flower.OnHarvest -= Crop_OnHarvest;
			flower = null;
		}
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
			
		if (updateCoroutine != null)
			StartCoroutine(updateCoroutine);
	}

	private void updateVisualGrowth()
	{
		cropRenderer.GetPropertyBlock(flowerPropertyBlock);
		flowerPropertyBlock.SetColor(FarmCropView.AlbedoHash, new Color(1, 1, 1, Mathf.Lerp(0.5f, 1, flower.GrowthProgress)));
		cropRenderer.SetPropertyBlock(flowerPropertyBlock);
	}

	protected IEnumerator updateFlower()
	{
		while (true)
		{
			updateVisualGrowth(); // No need to update every frame

			yield return wait;
		}
	}
}
