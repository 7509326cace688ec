using UnityEngine;
using System.Collections;

public class MilkVertexAnimation : MonoBehaviour
{
    public enum VertexAnimationType { Idle, Variation }
    [Range(0, 5)]
    public float TransitionTime = 0.5f;
    public MilkVertexAnimationData AnimationData; //The animation data

    public GameObject[] EventListeners;

    MaterialPropertyBlock vertexAnimBlock; //MPB used to transfer the properties
    Renderer rend;
    int mainAnim; //Main animation
    int subAnim; //Anterior animation
    float offset; //Time offset
    float lastAnimationChangeTime;

    [ContextMenu("Update Material Params")]
    public void UpdateMaterialParams()
    {
        Renderer rend = GetComponent<Renderer>();
        if (rend == null) return;

        //Fill the material params
        if (AnimationData == null) return;
        AnimationData.Fill(rend.sharedMaterial);
    }

    /// <summary>
    /// Property ids are shared by every instance, so they are looked up once per run.
    /// </summary>
    static bool hashesInitialized = false;
    static int animationOffsetHash;
    static int animationBlendHash;

    static int animationClipAIndexHash;
    static int animationClipAFrameCountHash;
    static int animationClipASpeedHash;
    static int animationClipAFramerateHash;
    static int animationClipAOffsetHash;

    static int animationClipBIndexHash;
    static int animationClipBFrameCountHash;
    static int animationClipBSpeedHash;
    static int animationClipBFramerateHash;
    static int animationClipBOffsetHash;

    void Awake()
    {
        if(!hashesInitialized)
        {
            hashesInitialized = true;

            //Init the static hashes
            animationOffsetHash = Shader.PropertyToID("_AnimOffset");
            animationBlendHash = Shader.PropertyToID("_AnimBlend");

            animationClipAIndexHash = Shader.PropertyToID("_ClipAIndex");
            animationClipAFrameCountHash = Shader.PropertyToID("_ClipAFrameCount");
            animationClipAFramerateHash = Shader.PropertyToID("_ClipAFramerate");
            animationClipASpeedHash = Shader.PropertyToID("_ClipASpeed");
            animationClipAOffsetHash = Shader.PropertyToID("_ClipAOffset");

            animationClipBIndexHash = Shader.PropertyToID("_ClipBIndex");
            animationClipBFrameCountHash = Shader.PropertyToID("_ClipBFrameCount");
            animationClipBFramerateHash = Shader.PropertyToID("_ClipBFramerate");
            animationClipBSpeedHash = Shader.PropertyToID("_ClipBSpeed");
            animationClipBOffsetHash = Shader.PropertyToID("_ClipBOffset");
        }

        // Init runs only once per component; SetAnimationOffset may already have run it.
        if(rend == null)
        {
            //Initialize MPB
            Init();

            rend.GetPropertyBlock(vertexAnimBlock); //Get current properties from the MPB
            // A random 0..2 second offset so copies of the same animation don't move in step.
            offset = Mathf.Lerp(0f, 2f, Random.value);
            vertexAnimBlock.SetFloat(animationOffsetHash, offset);

            //Set the new values
            rend.SetPropertyBlock(vertexAnimBlock);
        }
    }

    void Init()
    {
        vertexAnimBlock = new MaterialPropertyBlock();

        rend = GetComponent<Renderer>();

        lastAnimationChangeTime = Time.timeSinceLevelLoad;
    }

    /// <summary>
    /// Relies on Awake having created the block and found the renderer first.
    /// </summary>
    void OnEnable()
    {
        //Set the blend param to 0, where every transition ends, so it won't have a blend when starting
        rend.GetPropertyBlock(vertexAnimBlock);
        vertexAnimBlock.SetFloat(animationBlendHash, 0f);
        rend.SetPropertyBlock(vertexAnimBlock);

        startAnimationEvents();

        if (!AnimationData.AnimationList[mainAnim].Loop) StartCoroutine(NonLoopEndTransition());
    }

    void Start()
    {
        PlayAnimation(0);
    }

    #region animation event handling
    void startAnimationEvents()
    {
        // With no listeners or no events on the current clip, no coroutine runs.
        if (EventListeners == null || EventListeners.Length <= 0) return; //Don't start the event coroutine if theres no listeners
        //Get the events of the *mainAnim* animation
        MilkVertexAnimationData.VertexAnimationInfo info = AnimationData.AnimationList[mainAnim];
        if (info.EventList == null || info.EventList.Length <= 0) return;

        StartCoroutine(CheckEventsCoroutine()); //Start the coroutine that checks for events
    }

    IEnumerator CheckEventsCoroutine()
    {
        //First, we need to calculate the next event. We need to know the playback position of the anim and check for the next event (this can change because of the animation offset)
        int currentEventIndex = -1;
        MilkVertexAnimationData.VertexAnimationInfo currentAnim = AnimationData.AnimationList[mainAnim];
        
        // Looping clips use the shared offset; non-looping ones count from the last animation
        // change, matching the shader offset set in PlayAnimation.
        float time = Time.timeSinceLevelLoad + (AnimationData.AnimationList[mainAnim].Loop ? offset : -lastAnimationChangeTime); //If not looping, we need to assume the animation hasn't changed
        // Local time within the clip, e.g. time 7.3 on a 2 s clip gives 1.3.
        float timeLocal = Mathf.Clamp(time % currentAnim.Length, 0f, currentAnim.Length);

        // Picks the nearest event still ahead; 1000 acts as "none found yet".
        float timeToNextEvent = 1000;
        float delta = 0;
        for (int i = 0; i < currentAnim.EventList.Length; i++)
        {
            delta = currentAnim.EventList[i].Time - timeLocal;
            if(delta > 0 && delta < timeToNextEvent)
            {
                currentEventIndex = i;
                timeToNextEvent = delta;
            }
        }

        //If event index == -1 -> no events left in this anim, get the first evt and sleep until end of animation
        if(currentEventIndex < 0)
        {
            currentEventIndex = 0;
            // No event left this cycle: wait out the rest of the clip, then up to the first event,
            // e.g. 2 - 1.3 + 0.2 = 0.9 s.
            timeToNextEvent = currentAnim.Length - timeLocal + currentAnim.EventList[0].Time;
        }

        //Sleep until the first event
        yield return new WaitForSeconds(timeToNextEvent);

        //Infinitely loop through all events in the anim
        while(true)
        {
            //Trigger the current event
            foreach (GameObject go in EventListeners) currentAnim.EventList[currentEventIndex].Trigger(go);

            // Waits use the gap between event times, so the list must be sorted by Time ascending.
            if(currentEventIndex < currentAnim.EventList.Length - 1)
            {
                //If theres more events, proceed to the next event and sleep until then
                yield return new WaitForSeconds(currentAnim.EventList[currentEventIndex + 1].Time - currentAnim.EventList[currentEventIndex].Time);
                ++currentEventIndex;
            }
            else
            {
                //If this is the last event, sleep until the end of the animation, and proceed to the first
                yield return new WaitForSeconds(currentAnim.Length - currentAnim.EventList[currentEventIndex].Time + currentAnim.EventList[0].Time);
                currentEventIndex = 0;
            }
        }
    }
    #endregion

    public void SetAnimationOffset(float seconds)
    {
        if (rend == null) Init();

        rend.GetPropertyBlock(vertexAnimBlock); //Get current properties from the MPB
        // Negative input is taken as its magnitude.
        offset = Mathf.Abs(seconds);
        vertexAnimBlock.SetFloat(animationOffsetHash, offset);
        rend.SetPropertyBlock(vertexAnimBlock); //Set the new values
    }

    //Proxy functions
    public void PlayAnimation(int index)
    {
        //Stop coroutines assigned here
        StopAllCoroutines();

        // The previous clip becomes clip B so the shader can fade from it into the new clip A.
        subAnim = mainAnim;
        // Out-of-range indices clamp to the first or last clip.
        mainAnim = Mathf.Clamp(index, 0, AnimationData.AnimationList.Count - 1);

        rend.GetPropertyBlock(vertexAnimBlock); //Get current properties from the MPB

        //Set playback param for B (previous param from A)
        vertexAnimBlock.SetFloat(animationClipBIndexHash, subAnim);
        vertexAnimBlock.SetFloat(animationClipBFrameCountHash, AnimationData.AnimationList[subAnim].FrameCount);
        vertexAnimBlock.SetFloat(animationClipBFramerateHash, AnimationData.AnimationList[subAnim].FramesPerSecond);
        vertexAnimBlock.SetFloat(animationClipBSpeedHash, AnimationData.AnimationList[subAnim].Speed);
        vertexAnimBlock.SetFloat(animationClipBOffsetHash, AnimationData.AnimationList[subAnim].Loop ? offset : -lastAnimationChangeTime);

        // Must be set after clip B's offset is written, which uses the old change time, and before
        // clip A's, which uses the new one.
        lastAnimationChangeTime = Time.timeSinceLevelLoad; //Change last animation time to the time the new anim was set (only used for non looping animations)

        //Set playback param for A (main param)
        vertexAnimBlock.SetFloat(animationClipAIndexHash, mainAnim);
        vertexAnimBlock.SetFloat(animationClipAFrameCountHash, AnimationData.AnimationList[mainAnim].FrameCount);
        vertexAnimBlock.SetFloat(animationClipAFramerateHash, AnimationData.AnimationList[mainAnim].FramesPerSecond);
        vertexAnimBlock.SetFloat(animationClipASpeedHash, AnimationData.AnimationList[mainAnim].Speed);
        vertexAnimBlock.SetFloat(animationClipAOffsetHash, AnimationData.AnimationList[mainAnim].Loop ? offset : -lastAnimationChangeTime);

        //Add blend (new base animation, blend forward AB animation to base B animation (prev A) animation)
        vertexAnimBlock.SetFloat(animationBlendHash, 1f);
        rend.SetPropertyBlock(vertexAnimBlock); //Set the new values

        // Started after StopAllCoroutines, so only one transition and one event loop run at a
        // time.
        StartCoroutine(Transition());

        startAnimationEvents(); //Start animation behaviours

        if (!AnimationData.AnimationList[mainAnim].Loop) StartCoroutine(NonLoopEndTransition()); //Start last transition
    }

    IEnumerator NonLoopEndTransition()
    {
        // Returns to clip 0 one transition early so the fade ends as the clip does; at least 0.02
        // s even when the clip is shorter than the transition.
        yield return new WaitForSeconds(Mathf.Max(0.02f, AnimationData.AnimationList[mainAnim].Length - TransitionTime - (Time.timeSinceLevelLoad - lastAnimationChangeTime)));

        //Quit time transition and go back to base animation
        PlayAnimation(0);
    }

    IEnumerator Transition()
    {
        float startTime = Time.timeSinceLevelLoad;
        float elapsed = 0f;

        while (elapsed < TransitionTime)
        {
            yield return null;

            // Clamped so the last step lands exactly on blend 0.
            elapsed = Mathf.Min(Time.timeSinceLevelLoad - startTime, TransitionTime);
            rend.GetPropertyBlock(vertexAnimBlock); //Get current properties from the MPB
            vertexAnimBlock.SetFloat(animationBlendHash, 1f - elapsed / TransitionTime);
            rend.SetPropertyBlock(vertexAnimBlock); //Set the new values
        }

        // Sets 0 once more, which also covers TransitionTime 0, where the loop never runs.
        rend.GetPropertyBlock(vertexAnimBlock); //Get current properties from the MPB
        vertexAnimBlock.SetFloat(animationBlendHash, 0f);
        rend.SetPropertyBlock(vertexAnimBlock); //Set the new values
    }
}
