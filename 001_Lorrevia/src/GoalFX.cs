/*
 * Spawns the goal effect where a SoccerBall enters this trigger, at most once every TimeBetweenFX
 * seconds.
 */
using UnityEngine;

public class GoalFX : MonoBehaviour
{
    [SerializeField] public GameObject GoalFxPrefab;
    [Range(1, 10)] public float TimeBetweenFX = 3;

    private float lastGoalTime;

    void Awake()
    {
        // Starting the timer here means no effect plays during the first TimeBetweenFX seconds.
        lastGoalTime = Time.time;
    }
    void OnTriggerEnter(Collider other)
    {
        var ball = other.GetComponent<SoccerBall>();
        if (ball != null && GoalFxPrefab != null && Time.time - lastGoalTime > TimeBetweenFX)
        {
            Instantiate(GoalFxPrefab, other.transform.position, Quaternion.identity);
            lastGoalTime = Time.time;
        }
    }
}
