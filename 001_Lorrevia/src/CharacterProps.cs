using UnityEngine;

/// <summary>
///     Manages character's props <see cref="CharacterAnimator.InteractionAnimation" />
/// </summary>
public class CharacterProps : MonoBehaviour {
    /// <summary>
    ///     Prop in charactars hand during <see cref="CharacterAnimator.InteractionAnimation.Plow" />
    /// </summary>
    public GameObject PlowProp;

    /// <summary>
    ///     Prop in charactars hand during <see cref="CharacterAnimator.InteractionAnimation.HarvestTree" />
    /// </summary>
    public GameObject HarvestProp;

    /// <summary>
    ///     Prop in charactars hand during <see cref="CharacterAnimator.InteractionAnimation.FeedAnimal" />
    /// </summary>
    public GameObject FeedProp;

    /// <summary>
    ///     Prop in charactars hand during <see cref="CharacterAnimator.InteractionAnimation.Water" />
    /// </summary>
    public GameObject WaterProp;

    /// <summary>
    ///     Prop in charactars hand during <see cref="CharacterAnimator.InteractionAnimation.Plant" />
    /// </summary>
    public GameObject PlantProp;

    /// <summary>
    ///     Prop in charactars hand during <see cref="CharacterAnimator.InteractionAnimation.Build" />
    /// </summary>
    public GameObject BuildProp;

    /// <summary>
    ///     Prop in charactars hand during <see cref="CharacterAnimator.InteractionAnimation.HarvestFish" />
    /// </summary>
    public GameObject FishProp;

    /// <summary>
    ///     Prop in charactars hand during <see cref="CharacterAnimator.InteractionAnimation.BuySellResources" />
    /// </summary>
    public GameObject BuyResourcesProp;


    /// <summary>
    ///     Prop in charactars hand during <see cref="CharacterAnimator.InteractionAnimation.Recipe_Cook" />
    /// </summary>
    [Header("Tools Props")] public GameObject CookProp;

    /// <summary>
    ///     Prop in charactars hand during <see cref="CharacterAnimator.InteractionAnimation.Recipe_Paint" />
    /// </summary>
    public GameObject BrushProp;

    /// <summary>
    ///     Current prop in hand
    /// </summary>
    private GameObject currentProp;

    /// <summary>
    ///     Coroutine responsible for waiting for animation to end and collapsing prop back to null
    /// </summary>
    private Coroutine waitWorkCoroutine;

    /// <summary>
    ///     Deactivate all assigned props
    /// </summary>
    private void Awake() {
        // Deactivate all props
        if ( PlowProp != null ) {
            PlowProp.SetActive( false );
        }

        if ( HarvestProp != null ) {
            HarvestProp.SetActive( false );
        }

        if ( FeedProp != null ) {
            FeedProp.SetActive( false );
        }

        if ( WaterProp != null ) {
            WaterProp.SetActive( false );
        }

        if ( PlantProp != null ) {
            PlantProp.SetActive( false );
        }

        if ( BuildProp != null ) {
            BuildProp.SetActive( false );
        }

        if ( FishProp != null ) {
            FishProp.SetActive( false );
        }

        if ( BuyResourcesProp != null ) {
            BuyResourcesProp.SetActive( false );
        }

        if ( CookProp != null ) {
            CookProp.SetActive( false );
        }

        if ( BrushProp != null ) {
            BrushProp.SetActive( false );
        }
    }

    /// <summary>
    ///     Starts particles, animations and coroutine for prop with specific interactionAnim
    /// </summary>
    /// <param name="anim"> Anim </param>
    public void StartWorkAnim( CharacterAnimator.InteractionAnimation anim ) {
        // Only one prop cycle runs at a time. Stopping the old coroutine first stops it from later
        // deactivating or rescaling the prop chosen below.
        if ( waitWorkCoroutine != null ) {
            StopCoroutine( waitWorkCoroutine );
            waitWorkCoroutine = null;
        }

        // Hide the previous prop at once, because its coroutine was just stopped and would never
        // deactivate it.
        if ( currentProp != null ) {
            currentProp.SetActive( false );
        }

        // StartCoroutine fails on an inactive object, so stop here after the old prop has been
        // hidden.
        if ( !gameObject.activeInHierarchy ) {
            return;
        }

        switch ( anim ) {
            case CharacterAnimator.InteractionAnimation.Build:
                currentProp = BuildProp;
                break;
            case CharacterAnimator.InteractionAnimation.HarvestFish:
                currentProp = FishProp;
                break;
            case CharacterAnimator.InteractionAnimation.HarvestTree:
                currentProp = HarvestProp;
                break;
            case CharacterAnimator.InteractionAnimation.Plant:
                currentProp = PlantProp;
                break;
            case CharacterAnimator.InteractionAnimation.Plow:
                currentProp = PlowProp;
                break;
            case CharacterAnimator.InteractionAnimation.Water:
                currentProp = WaterProp;
                break;
            case CharacterAnimator.InteractionAnimation.FeedAnimal:
                currentProp = FeedProp;
                break;
            case CharacterAnimator.InteractionAnimation.BuySellResources:
                currentProp = BuyResourcesProp;
                break;
            
            case CharacterAnimator.InteractionAnimation.Recipe_Cook:
                currentProp = CookProp;
                break;
            case CharacterAnimator.InteractionAnimation.Recipe_Paint:
                currentProp = BrushProp;
                break;
            // Animations without a prop leave currentProp null, so no coroutine starts and nothing
            // stays shown.
            default:
                currentProp = null;
                break;
        }

        // If the new prop is not null, set it active, play all particle systems and animation components and start waiting
        // for the work animation to end then collapse to null
        if ( currentProp != null ) {
            var particleSystem = currentProp.GetComponentInChildren<ParticleSystem>();
            if ( particleSystem != null ) {
                particleSystem.Play();
            }

            var animation = currentProp.GetComponentInChildren<Animation>();
            if ( animation != null ) {
                animation.Play();
            }

            float time = 0;
            // The interaction length drives the hold time in WaitWork. If the lookup does not set
            // it, time stays 0.
            CharacterAnimator.GetInteractionTime( anim, out time );

            waitWorkCoroutine = StartCoroutine( WaitWork( time ) );
        }
    }

    /// <summary>
    ///     Waiting for workAnim to end, then slowly collapse prop and set back to null
    /// </summary>
    private System.Collections.IEnumerator WaitWork( float time ) {
        // Scale up prop over some time
        float startTime = Time.time;
        // The grow and shrink steps take 0.15 s each. Scale goes 0 to 1 from Time.time, so at
        // 0.075 s the scale is 0.5.
        float progress = 0;
        currentProp.transform.localScale = Vector3.zero;
        currentProp.SetActive( true );
        while ( progress < 1 ) {
            progress = Mathf.Clamp01( ( Time.time - startTime ) / 0.15f );
            currentProp.transform.localScale = new Vector3( progress, progress, progress );
            yield return null;
        }

        // Keep prop the same scale till work animation ends, then start scaling down
        currentProp.transform.localScale = Vector3.one;
        // Scaling down begins 0.3 s before the work time ends. For example, a 2 s interaction
        // holds full size for 1.7 s. A time below 0.3 s gives a negative wait, which ends on the
        // next frame.
        yield return new WaitForSeconds( time - 0.3f );

        // Scale down prop over some time
        startTime = Time.time;
        progress = 1;
        // This is a do-while so the shrink always writes at least one frame, even if no time has
        // passed.
        do {
            progress = Mathf.Clamp01( ( Time.time - startTime ) / 0.15f );
            currentProp.transform.localScale = new Vector3( 1 - progress, 1 - progress, 1 - progress );
            yield return null;
        } while ( progress < 1 );

        // Wait till character finished the action
        currentProp.transform.localScale = Vector3.zero;
        // The prop stays active at zero scale for 2 s before it is switched off.
        yield return new WaitForSeconds( 2f );

        // After character finished the action deactivate prop 
        currentProp.SetActive( false );
        // Clearing the handle tells the next StartWorkAnim that nothing needs stopping.
        waitWorkCoroutine = null;
    }
}
