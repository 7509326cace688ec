/*
 * Draws progress by driving a Slider on the filler Image and switches to a Filled image whenever
 * the fill would be thinner than the bar. Initialize finds or adds the Slider and points its
 * fillRect at the filler. Each Update, SetProgressFill picks the mode, and LateUpdate then copies
 * progress into the Slider only while it is enabled. ApplyValues runs the same setup on demand.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class UIProgressBar : MonoBehaviour
{
	RectTransform rect;
	
	public Image filler;
	
	/// <summary>
	/// The fraction filled, from 0 to 1.
	/// </summary>
	[Range(0f, 1f)]
	public float progress;

	Slider slider;

	/// <summary>
	/// The bar's thickness across the fill direction, used as the smallest length a sliced fill may
	/// take.
	/// </summary>
	float spriteSize;

	public enum FillDirection {LeftToRight, RightToLeft, BottomToTop, TopToBottom};
	
	public FillDirection fillDirection;
	
	void Awake()
	{
		Initialize();
	}

	void Initialize()
	{
		rect = GetComponent<RectTransform>();
		
		slider = filler.GetComponent<Slider>();

		if (slider == null)
		{
			slider = filler.gameObject.AddComponent<Slider>();
		}

		slider.fillRect = filler.rectTransform;
	}
	
	void Update()
	{
		SetProgressFill();
	}
	
	/// <summary>
	/// Runs after Update has chosen the mode. A disabled Slider leaves the Image's fillAmount in
	/// charge.
	/// </summary>
	public void LateUpdate()
	{
		if (slider != null && slider.enabled)
		{
			slider.value = progress;
		}
	}
	
	public void SetProgressFill()
	{
		switch (fillDirection)
		{
			case FillDirection.LeftToRight: 
			case FillDirection.RightToLeft:
			{
				slider.direction = fillDirection == FillDirection.RightToLeft ? Slider.Direction.RightToLeft : Slider.Direction.LeftToRight;
				spriteSize = rect.sizeDelta.y;
				var progressSize =rect.sizeDelta.x;
				
				// For example, a bar 200 wide and 20 high at progress 0.05 needs 10, which is less
				// than 20. The filler becomes a 20-wide block at the start edge, and fillAmount is
				// 10 / 20 = 0.5.
				if (progressSize * progress < spriteSize) //sliced sprites have a min height of 2x bordersizeY
				{
					slider.enabled = false;
					// 0 anchors the filler to the left edge and 1 to the right edge.
					var progressDirection = fillDirection == FillDirection.LeftToRight ? 0 : 1;

					filler.rectTransform.anchorMin = new Vector2 (progressDirection, 0);
					filler.rectTransform.anchorMax = new Vector2 (progressDirection, 1);
					filler.rectTransform.pivot = new Vector2 (progressDirection, filler.rectTransform.pivot.y);
					filler.rectTransform.sizeDelta = new Vector2 (spriteSize, 0);

					filler.type = Image.Type.Filled;
					filler.fillMethod = Image.FillMethod.Horizontal;
					filler.fillOrigin = progressDirection;
					filler.fillAmount = progressSize * progress / spriteSize;
				}
				else
				{
					// The Slider sets the fill rect's anchors itself, so a zero sizeDelta lets the
					// anchors alone decide the size.
					slider.enabled = true;
					filler.rectTransform.pivot = new Vector2 (0, filler.rectTransform.pivot.y);
					filler.rectTransform.sizeDelta = new Vector2 (0, 0);
					filler.type = Image.Type.Sliced;
				}
				
				break;
			}
			
			case FillDirection.BottomToTop: 
			case FillDirection.TopToBottom:
			{				
				slider.direction = fillDirection == FillDirection.BottomToTop ? Slider.Direction.BottomToTop : Slider.Direction.TopToBottom;
				spriteSize = rect.sizeDelta.x;
				var progressSize = rect.sizeDelta.y;
				// 1 anchors the filler to the top edge and 0 to the bottom edge.
				var progressDirection = fillDirection == FillDirection.TopToBottom ? 1 : 0;
				
				if (progressSize * progress < spriteSize) //sliced sprites have a min height of 2x bordersizeY
				{
					slider.enabled = false;

					filler.rectTransform.anchorMin = new Vector2 (0, progressDirection);
					filler.rectTransform.anchorMax = new Vector2 (1, progressDirection);
					filler.rectTransform.pivot = new Vector2 (filler.rectTransform.pivot.x, progressDirection);
					filler.rectTransform.sizeDelta = new Vector2 (0, spriteSize);
					
					filler.type = Image.Type.Filled;
					filler.fillMethod = Image.FillMethod.Vertical;
					filler.fillOrigin = progressDirection;
					filler.fillAmount = progressSize * progress / spriteSize;
				}
				else
				{
					slider.enabled = true;
					filler.rectTransform.pivot = new Vector2 (filler.rectTransform.pivot.x, progressDirection);
					filler.rectTransform.sizeDelta = new Vector2 (0, 0);
					filler.type = Image.Type.Sliced;
				}
				
				break;
			}
		}
	}
	
	public void ApplyValues()
	{
		// Without a filler, Initialize has nothing to attach the Slider to.
		if(filler != null)
		{
			Initialize();
			SetProgressFill();
		}
	}
}
