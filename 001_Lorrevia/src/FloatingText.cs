using TMPro;
using UnityEngine;

/// <summary>
/// A short text that rises from a world position and disappears, e.g. why a farm action failed.
/// </summary>
public class FloatingText : MonoBehaviour
{
	const float Lifetime = 1.5f;
	const float RiseSpeed = 1f;

	float age;

	/// <summary>Shows text in red at position; no text (an action with no failure) shows nothing.</summary>
	public static void LogError(string text, Vector3 position)
	{
		if (string.IsNullOrEmpty(text))
		{
			return;
		}
		var go = new GameObject("FloatingText");
		go.transform.position = position;
		var label = go.AddComponent<TextMeshPro>();
		label.text = text;
		label.color = new Color(1f, 0f, 0f);
		go.AddComponent<FloatingText>();
	}

	void Update()
	{
		transform.position += Vector3.up * (RiseSpeed * Time.deltaTime);
		age += Time.deltaTime;
		if (age >= Lifetime)
		{
			Destroy(gameObject);
		}
	}
}
