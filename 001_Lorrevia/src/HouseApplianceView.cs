using Lorrevia.Utils;
using UnityEngine;
using Logic.Farm.House;
using System.Collections;

partial class HouseApplianceView : MonoBehaviour
{
    private Vector3 baseScale;
    [Range(0, 1)]
    public float PositionVariation;

    [Range(0, 180)]
    public float RotationVariation;

    Logic.Farm.House.HouseAppliance appliance;
    HouseDecorationView houseDecorationView;

    IEnumerator wobbleCoroutine;

    [Header("Base Building Properties")]
    public bool Wobble = true;

    /// <summary>
    /// Gets the data object attached to this view.
    /// </summary>
    /// <value>The building.</value>
    public Logic.Farm.House.HouseAppliance Appliance { get { return appliance; } }

    /// <summary>
    /// Gets the host dataview
    /// </summary>
    /// <value>The building.</value>
    public HouseDecorationView HouseDecorationView { get { return houseDecorationView; } }

    protected virtual void Awake()
    {
        baseScale = transform.localScale;
    }

    void OnEnable()
    {
        transform.localScale = baseScale;
    }

    /// <summary>
    /// Start this building.
    /// </summary>
    /// <param name="data">Parent data object.</param>
    /// <param name="building">Building.</param>
    public virtual void Init(HouseDecorationView houseDecorationView, HouseAppliance appliance)
    {
        this.appliance = appliance;
        this.houseDecorationView = houseDecorationView;

        // Rotation counts steps of 90 degrees when quarter turns are allowed, otherwise 180; e.g.
        // Rotation 1 gives 90 or 180.
        float rotation = appliance.Rotation * (appliance.Definition.AllowQuarterRotation ? 90 : 180);

        // randomize rotation
        if (RotationVariation > 0)
        {
            // Adds a random offset in [-RotationVariation, RotationVariation]; e.g. a variation of
            // 10 yields between 80 and 100 degrees from a 90 base. With zero variation the
            // rotation computed above is applied as is.
            gameObject.transform.localRotation = Quaternion.AngleAxis(
                rotation + Mathf.Lerp(-RotationVariation, RotationVariation, GameMath.Random.NextFloat()),
                Vector3.up
            );
        }
        else
        {
            gameObject.transform.localRotation = Quaternion.AngleAxis(rotation, Vector3.up);
        }

        // randomize position
        if (PositionVariation > 0)
        {
            // Random offset on the XZ plane, scaled by 0.15 times PositionVariation, so a
            // variation of 1 moves up to 0.15 units within the circle's range.
            gameObject.transform.localPosition = GameMath._X0Y(GameMath.RandomPointInCircle() * 0.15f * PositionVariation);
        }

        // Pops the appliance at unit scale only when it has a host decoration.
        if (houseDecorationView != null)
        {
            transform.localScale = Vector3.one;
            if (Wobble) DoWobbles(true);
        }
    }

    /// <summary>
    /// Trigger wobbling animation (normal scale => scale up => scale down => normal scale)
    /// </summary>
    /// <param name="value">If set to <c>true</c> value.</param>
    protected void DoWobbles(bool value)
    {
        // Stop wobbling if it's doing it.
        if (wobbleCoroutine != null)
        {
            StopCoroutine(wobbleCoroutine);
        }
        // Wobble dat thing.
        wobbleCoroutine = FarmTileContentsView.Wobble(transform, value, gameObject);
        StartCoroutine(wobbleCoroutine);
    }

    protected virtual void OnDestroy()
    {
    }


    protected virtual void Start()
    {
    }


    // Static Methods: ---------------------------------------------------------------------------------------

    /// <summary>
    /// Initializes a new instance of the <see cref="HouseApplianceView"/> class. "Factory method". 
    /// </summary>
    /// <param name="data">Data.</param>
    /// <param name="building">Building.</param>
    public static HouseApplianceView Create(HouseDecorationView data, Logic.Farm.House.HouseAppliance building)
    {
        GameObject prefab = ShopManager.GetPrefab(building.Definition);

        if (prefab != null)
        {
            // Parented under the decoration's slot object; throws if the decoration has no slots.
            GameObject obj = Instantiate<GameObject>(prefab, data.GetApplianceSlot(building.SlotIndex).transform);

            // Zeroed here so Init's random offsets apply relative to the slot centre.
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;

            var view = obj.GetComponent<HouseApplianceView>();

            if (view == null)
            {
                Debug.LogWarning("No 'BaseBuildingView' found in item " + building.Id);
                return null;
            }

            // Init runs only when the component was found.
            view.Init(data, building);

            return view;
        }

        return null;
    }
}
