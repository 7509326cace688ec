/*
 * Plays a farmhand's visual and sound effects. Start subscribes to the farmhand's events, turns
 * off footstep vibration, spawns a teleport effect at the starting spot and adds a fully 3D audio
 * source. When work starts, the farmhand's interaction animation is matched to a
 * WorkEffectDefinition. A coroutine then plays the farmhand effect and the tile effect, either at
 * once or after the animation's trigger delay, as each definition's flags choose. Teleport and
 * destroy events spawn teleport effects.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Audio;

public class FarmhandAnimatorFX : MonoBehaviour
{
  public AudioMixerGroup MixerGroup;

  [Header("Work FX")]
  public WorkEffectDefinition PlowFX;
  public WorkEffectDefinition PlantFX;
  public WorkEffectDefinition FeedFX;
  public WorkEffectDefinition FishFX;
  public WorkEffectDefinition WaterFX;
  public WorkEffectDefinition ResourcesFX;
  public WorkEffectDefinition HarvestCropFX;
  public WorkEffectDefinition HarvestTreeFX;

  [Header("Jump Fence")]
  public ClipGroup JumpFenceSound;

  [Header("Other FX")]
  public GameObject TeleportFXPrefab;

  /// <summary>
  /// The farmhand and footsteps are looked up in Start; the audio source is added there too.
  /// </summary>
  private FarmhandScript farmhand;
  private AudioSource _audio;
  private CharacterFootsteps footsteps;

  private void Start()
  {
    farmhand = GetComponent<FarmhandScript>();
    footsteps = GetComponentInChildren<CharacterFootsteps>( true );

    if (farmhand != null)
    {
      farmhand.OnStartWork += Player_OnStartWork;
      if (footsteps != null)
        footsteps.EnableVibration = false;

      farmhand.OnTeleport += Player_OnTeleport;
      farmhand.OnStateChanged += Player_OnStateChanged;
      farmhand.OnDestroyed += Player_OnDestroy;

      Instantiate( TeleportFXPrefab, farmhand.transform.position, Quaternion.identity );
    }

    // Sound falls off linearly from 1 to 15 units, with no Doppler shift.
    _audio = gameObject.AddComponent<AudioSource>();
    _audio.outputAudioMixerGroup = MixerGroup;
    _audio.spatialBlend = 1f;
    _audio.rolloffMode = AudioRolloffMode.Linear;
    _audio.minDistance = 1f;
    _audio.maxDistance = 15f;
    _audio.priority = 100;
    _audio.dopplerLevel = 0f;
  }

  private void playClipGroup(ClipGroup clip)
  {
    if (clip == null) return;

    // The mixer group is set again on every play, because playPlayerFX may have switched it to a
    // definition's override.
    _audio.outputAudioMixerGroup = MixerGroup;

    clip.Play( _audio, 1f, 1f );
  }

  private void Player_OnStateChanged(FarmhandScript.FarmhandState state)
  {

  }

  private void OnDestroy()
  {

  }

  private void Player_OnDestroy(FarmhandScript player)
  {
    if (TeleportFXPrefab != null)
    {
      Instantiate( TeleportFXPrefab, player.transform.position, Quaternion.identity );
    }
  }

  private void Player_OnTeleport(Vector3 posNew, Vector3 posOld)
  {
    if (TeleportFXPrefab != null)
    {
      Instantiate( TeleportFXPrefab, posNew, Quaternion.identity );
      Instantiate( TeleportFXPrefab, posOld, Quaternion.identity );
    }
  }

  private void Player_OnStartWork( FarmhandScript player )
  {
    // Nothing plays unless a stage instance with a local player exists.
    if (!BaseStageScript.HasInstance ||
      !StageScript.Instance.HasLocalPlayer)
      return;

    CharacterAnimator.InteractionAnimation anim = CharacterAnimator.GetInteractionAnimation(player);
    float time = 0f;
    // The returned delay is how long the coroutine waits before the effects that play on the
    // animation's trigger.
    float delay = CharacterAnimator.GetInteractionTime(anim, out time);

    StartCoroutine(DelayedAnimFX(anim, delay));
  }

  private void playPlayerFX(WorkEffectDefinition def)
  {
    if (def.FxPrefab != null)
    {
      var fx = Instantiate( def.FxPrefab, transform );

      if (!def.UsePlayerScale)
      {
        // Without UsePlayerScale the effect cancels the farmhand's x scale. For a farmhand scaled
        // 0.5 the effect gets scale 2 and a doubled local offset, so it appears at world size at
        // def.Offset.
        float invScale = 1f / transform.localScale.x;
        fx.transform.localScale = new Vector3( invScale, invScale, invScale );
        fx.transform.localPosition = def.Offset * invScale;
      }
      else
      {
        fx.transform.localPosition = def.Offset;
      }
    }

    if (def.Sound != null &&
      def.Sound.HasClips)
    {
      // A definition's own mixer group wins over MixerGroup for this sound.
      if (def.OverrideMixerGroup != null)
      {
        _audio.outputAudioMixerGroup = def.OverrideMixerGroup;
      }
      else
      {
        _audio.outputAudioMixerGroup = MixerGroup;
      }

      def.Sound.Play( _audio, 1f, 1f );
    }
  }

  private void playTileFX(WorkEffectDefinition def)
  {
    if (def.TileFxPrefab == null)
      return;

    if (farmhand == null)
      return;

    // Tile effects spawn at the world position of the farmhand's current work tile.
    Instantiate( def.TileFxPrefab, farmhand.WorkTile.WorldPosition, Quaternion.identity );
  }

  private IEnumerator DelayedAnimFX(CharacterAnimator.InteractionAnimation anim, float delay)
  {
    WorkEffectDefinition fxDefinition = null;

    // Animations not listed here leave fxDefinition null, so they play no effect.
    switch(anim)
    {
    case CharacterAnimator.InteractionAnimation.Plow:
      fxDefinition = PlowFX; break;
    case CharacterAnimator.InteractionAnimation.Plant:
      fxDefinition = PlantFX; break;
    case CharacterAnimator.InteractionAnimation.FeedAnimal:
      fxDefinition = FeedFX; break;
    case CharacterAnimator.InteractionAnimation.HarvestFish:
      fxDefinition = FishFX; break;
    case CharacterAnimator.InteractionAnimation.HarvestCrop:
      fxDefinition = HarvestCropFX; break;
    case CharacterAnimator.InteractionAnimation.HarvestTree:
      fxDefinition = HarvestTreeFX; break;
    case CharacterAnimator.InteractionAnimation.Water:
      fxDefinition = WaterFX; break;
    case CharacterAnimator.InteractionAnimation.RefillGas:
    case CharacterAnimator.InteractionAnimation.BuySellResources:
      fxDefinition = ResourcesFX; break;
    }

    if (fxDefinition != null)
    {
      // Parts not bound to the trigger play immediately.
      if (!fxDefinition.PlayOnTrigger)
      {
        playPlayerFX( fxDefinition );
      }

      if (!fxDefinition.TilePlayOnTrigger)
      {
        playTileFX( fxDefinition );
      }

      if (fxDefinition.AnyPlayOnTrigger)
      {
        // After the wait, the footsteps are reset and only the trigger-bound parts play.
        if (delay > 0)
          yield return new WaitForSeconds( delay );

        if (footsteps != null)
        {
          footsteps.Reset();
        }
        
        if (fxDefinition.PlayOnTrigger)
        {
          playPlayerFX( fxDefinition );
        }

        if (fxDefinition.TilePlayOnTrigger)
        {
          playTileFX( fxDefinition );
        }
      }
    }
  }
}
