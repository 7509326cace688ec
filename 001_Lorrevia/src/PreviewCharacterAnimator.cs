/*
 * Uses the player animator behaviour unchanged, under a separate component type.
 */
using UnityEngine;

public class PreviewCharacterAnimator : PlayerAnimator
{
}
