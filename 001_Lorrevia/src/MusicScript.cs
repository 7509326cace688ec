/*
 * Plays shuffled background music. Tracks come from the happy list in any season but Fall and
 * Winter, and from the sad list in those two. Between tracks it waits 5 to 15 unscaled seconds,
 * then waits the clip's length in scaled time. Each list keeps its own index and wraps to its
 * start without reshuffling.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Lorrevia.Utils;

[RequireComponent(typeof(AudioSource))]
public class MusicScript : MonoBehaviour
{
  private AudioSource aSource;

  public AudioClip[] HappyMood;
  public AudioClip[] SadMood;

  private List<AudioClip> happyTracklist;
  private int happyCurrentSong;
  private List<AudioClip> sadTracklist;
  private int sadCurrentSong;
  private Coroutine radioCoroutine;

  public void Start()
  {
    aSource = GetComponent<AudioSource>();
    aSource.loop = false;

    // Each array is copied and shuffled once, so the inspector arrays keep their order.
    happyTracklist = new List<AudioClip>( HappyMood );
    GameMath.Shuffle( happyTracklist );
    sadTracklist = new List<AudioClip>( SadMood );
    GameMath.Shuffle( sadTracklist );

    radioCoroutine = StartCoroutine( RadioCoroutine() );
  }

  private IEnumerator RadioCoroutine()
  {
    var currentSong = default( AudioClip );
    while (true)
    {
      yield return new WaitForSecondsRealtime( Mathf.Lerp( 5f, 15f, Random.value ) );

      var currentSeason = StageScript.Instance.FarmData.CurrentSeason;

      if (currentSeason != Season.Fall &&
        currentSeason != Season.Winter)
      {
        // Each list must hold at least one clip for the seasons in which it is read.
        currentSong = happyTracklist[ happyCurrentSong ];

        happyCurrentSong++;
        if (happyCurrentSong >= happyTracklist.Count)
        {
          happyCurrentSong = 0;
        }
      }
      else
      {
        currentSong = sadTracklist[ sadCurrentSong ];

        sadCurrentSong++;
        if (sadCurrentSong >= sadTracklist.Count)
        {
          sadCurrentSong = 0;
        }
      }

      // A null entry is skipped, and the loop goes straight to the next wait.
      if (currentSong != null)
      {
        aSource.clip = currentSong;
        aSource.Play();

        yield return new WaitForSeconds( currentSong.length );
      }
    }
  }
}
