// Stand-in for Google Analytics for Unity (GoogleAnalyticsV4, EventHitBuilder): sessions and events are only logged;
// nothing is sent over the network. The first object is the instance and is kept for the whole run.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
	private static GoogleAnalyticsV4 instance;

	public string bundleVersion;

	public static GoogleAnalyticsV4 getInstance()
	{
		if (instance == null)
		{
			instance = new GameObject("GAv4").AddComponent<GoogleAnalyticsV4>();
		}
		return instance;
	}

	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
		}
	}

	public void StartSession()
	{
		Debug.Log("Analytics: session start");
	}

	public void StopSession()
	{
		Debug.Log("Analytics: session stop");
	}

	public void LogEvent(EventHitBuilder builder)
	{
		// Only category, action, label and value are logged here; custom dimensions and metrics
		// are dropped, while the plugin sends them with the hit.
		Debug.Log("Analytics: event " + builder.GetEventCategory() + "/" + builder.GetEventAction() + "/" + builder.GetEventLabel() + " = " + builder.GetEventValue());
	}
}

public class EventHitBuilder
{
	private string eventCategory = "";
	private string eventAction = "";
	private string eventLabel = "";
	private long eventValue;
	private readonly Dictionary<int, string> customDimensions = new Dictionary<int, string>();
	private readonly Dictionary<int, string> customMetrics = new Dictionary<int, string>();

	public EventHitBuilder SetEventCategory(string value) { eventCategory = value; return this; }
	public EventHitBuilder SetEventAction(string value) { eventAction = value; return this; }
	public EventHitBuilder SetEventLabel(string value) { eventLabel = value; return this; }
	public EventHitBuilder SetEventValue(long value) { eventValue = value; return this; }
	public EventHitBuilder SetCustomDimension(int index, string value) { customDimensions[index] = value; return this; }
	public EventHitBuilder SetCustomMetric(int index, string value) { customMetrics[index] = value; return this; }

	public string GetEventCategory() { return eventCategory; }
	public string GetEventAction() { return eventAction; }
	public string GetEventLabel() { return eventLabel; }
	public long GetEventValue() { return eventValue; }
	public Dictionary<int, string> GetCustomDimensions() { return customDimensions; }
	public Dictionary<int, string> GetCustomMetrics() { return customMetrics; }
}
