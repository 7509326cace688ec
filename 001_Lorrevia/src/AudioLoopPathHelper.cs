/*
 * Slides a looping sound along a polyline of path nodes so it sits at the path point nearest the
 * listener. UpdatePosition overrides the base hook: it tests each consecutive node pair with
 * NearestPointOnSegment, keeps the closest point and eases the transform toward it. It also fades
 * toward 2D sound when the listener is very close. A first update is forced at the end of the
 * first frame.
 */
using UnityEngine;
using System.Collections;
using System;

public class AudioLoopPathHelper : AudioLoopHelper {
	
	public GameObject[] PathNodes;

	private Vector3 posVelocity;
	private GameObject go;
	
	private float lastTime;
	
	protected override void Start () {
		base.Start ();
		StartCoroutine (lateInit());
	}
	
	private IEnumerator lateInit() 
	{ 		
		yield return new WaitForEndOfFrame();
		UpdatePosition();
	}

	protected override void UpdatePosition() {
		if (PathNodes == null || PathNodes.Length <= 0 || RefTransform == null)
			return;
		
		float bestDistance = Single.MaxValue;
		Vector3 bestPoint = transform.position;
		for (int i = 0; i < PathNodes.Length - 1; i++) {
			if (PathNodes[i] == null || PathNodes[i + 1] == null)
				continue;
			
			Vector3 pnt = NearestPointOnSegment(PathNodes[i].transform.position, PathNodes[i + 1].transform.position, RefTransform.position);
			float dist = (pnt - RefTransform.position).sqrMagnitude;

			if (dist < bestDistance) {
				bestPoint = pnt;
				bestDistance = dist;
			}
		}
		
		bestDistance = Mathf.Sqrt(bestDistance);
		if (bestDistance < Audio.minDistance) {
			// With minDistance 4: at distance 4 or more blend is 1; at 3.5, (0.875 - 0.75) * 4
			// gives 0.5; at 3 or less it is 0, fully 2D.
			Audio.spatialBlend = Mathf.Clamp01(bestDistance/Audio.minDistance - 0.75f)*4f;
		}
		else {
			Audio.spatialBlend = 1f;
		}
		
		// Smooth time is the gap since the last update, so sparse updates ease more slowly.
		transform.position = Vector3.SmoothDamp (transform.position, bestPoint, ref posVelocity, Time.time - lastTime);
		lastTime = Time.time;
	}
	
	public virtual void OnDrawGizmosSelected () {
		if(PathNodes == null || PathNodes.Length <= 0)
			return;
		Gizmos.color = Color.yellow;
		for (int i = 0; i < PathNodes.Length - 1; i++) {
			if (PathNodes[i] == null || PathNodes[i + 1] == null)
				continue;
			Gizmos.DrawLine(PathNodes[i].transform.position, PathNodes[i + 1].transform.position);
		}
	}

	public static Vector3 NearestPointOnSegment(Vector3 start, Vector3 end, Vector3 pnt) {
		var dir = end - start;
		var len = dir.magnitude;
		dir.Normalize();
		
		var dist = pnt - start;
		// Points behind start return start, and the clamp to len returns end for points past it; a
		// zero-length segment yields start.
		if (Vector3.Dot (dist, dir) < 0f)
			return start;
		
		var proj = Vector3.Project (dist, dir);
		var l = proj.magnitude;
		proj.Normalize ();
		
		return start + proj * Mathf.Clamp (l, 0, len);
	}
}
