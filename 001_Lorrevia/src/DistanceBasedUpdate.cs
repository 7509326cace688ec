/*
 * Base class that runs a subclass's doUpdate from a coroutine, at a rate that slows as
 * RefTransform moves away. Each tick calls UpdatePosition and measures the distance from
 * RefTransform to this transform. It maps that distance through MinDistance..MaxDistance into 0..1
 * and uses the result to pick a wait between FastUpdateRate and SlowUpdateRate. OnEnable restarts
 * the coroutine and OnDisable stops it, so subclasses that override them must call the base
 * methods for updates to run.
 */
using UnityEngine;
using System.Collections;

public abstract class DistanceBasedUpdate : MonoBehaviour {

	protected Transform RefTransform;
    protected bool EnableDistanceBasedUpdate = true;

    /// <summary>
    /// Seconds between updates at or below MinDistance (15 per second). SlowUpdateRate applies at
    /// or beyond MaxDistance.
    /// </summary>
    protected float FastUpdateRate = 1f/15f;
    protected float SlowUpdateRate = 0.2f;

    private float currentDist;
    protected float CurrentDist
    {
        get { return currentDist; }
    }

    protected abstract void doUpdate();

    private System.Collections.IEnumerator taskUpdateCoroutine;
	protected virtual void OnEnable()
    {
        if (EnableDistanceBasedUpdate)
        {
            // Stops any coroutine still running so that re-enabling never leaves two update loops
            // going.
            if (taskUpdateCoroutine != null)
                StopCoroutine(taskUpdateCoroutine);
            taskUpdateCoroutine = taskUpdate();
            StartCoroutine(taskUpdateCoroutine);
        }
    }
    protected virtual void OnDisable()
    {
        if (taskUpdateCoroutine != null)
        {
            StopCoroutine(taskUpdateCoroutine);
            taskUpdateCoroutine = null;
        }
    }

    protected virtual float CalcDistanceProgress()
    {
        return Mathf.InverseLerp(MinDistance, MaxDistance, currentDist );
    }

    protected virtual float MaxDistance
    {
        get { return 1f; }
    }

    protected virtual float MinDistance
    {
        get { return 0f; }
    }

	protected virtual void UpdatePosition() {
	}

	IEnumerator taskUpdate()
    {
        while (true)
        {
            // A random delay of up to 0.1 s before each tick offsets instances from one another.
            yield return new WaitForSeconds(UnityEngine.Random.Range(0,0.1f));

            var progress = 1f;

            var refPos = transform;

            // Without a RefTransform no distance is measured and progress stays 1, so updates run
            // at the slow rate.
            if (RefTransform != null)
            {
                UpdatePosition();
				currentDist = Vector3.Distance(RefTransform.position, refPos.position);
                progress = Mathf.Clamp01(CalcDistanceProgress());
            }

            doUpdate();

            // Example: progress 0.5 with rates 1/15 and 0.2 gives about 0.133 s, then scaled by
            // ±10%. WaitForSecondsRealtime ignores Time.timeScale.
            var waitTime = UnityEngine.Random.Range(0.9f, 1.1f) * Mathf.Lerp(FastUpdateRate, SlowUpdateRate, progress);
            yield return new WaitForSecondsRealtime(waitTime);

        }
    }
}
