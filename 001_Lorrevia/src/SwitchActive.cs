/*
 * Each time the object is enabled, it waits `DelayTime` seconds and then toggles the active state
 * of every listed object.
 */
using System.Collections;
using UnityEngine;

public class SwitchActive : MonoBehaviour
{
	public GameObject[] Objects;
	public float DelayTime = 1f;
	private void OnEnable()
	{
		StartCoroutine(SwitchAfter(DelayTime));
	}

	private IEnumerator SwitchAfter(float seconds)
	{
		yield return new WaitForSeconds(seconds);
		foreach(var obj in Objects)
		{
			obj.SetActive(!obj.activeSelf);
		}
	}
}
