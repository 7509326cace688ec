using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// List of (original clip, override clip) pairs in the shape
/// AnimatorOverrideController.GetOverrides and ApplyOverrides fill and read.
/// </summary>
public class AnimationClipOverrides : List<KeyValuePair<AnimationClip, AnimationClip>>
{
    public AnimationClipOverrides(int capacity) : base(capacity) { }

    /// <summary>
    /// Looks up a pair by the original clip's name; the getter yields null when no name matches,
    /// and the setter ignores unknown names.
    /// </summary>
    public AnimationClip this[string name] {
        get { return this.Find(x => x.Key.name.Equals(name)).Value; }
        set {
            int index = this.FindIndex(x => x.Key.name.Equals(name));
            if(index != -1)
                this[index] = new KeyValuePair<AnimationClip, AnimationClip>(this[index].Key, value);
        }
    }

    public static AnimatorOverrideController Clone(RuntimeAnimatorController original)
    {
        AnimatorOverrideController result = new AnimatorOverrideController(original);
        // The suffix marks the runtime copy apart from the source asset in the inspector.
        result.name = original.name + " (Modified)";
        CopyOverrides(original, result);
        return result;
    }

    public static void CopyOverrides(RuntimeAnimatorController original, AnimatorOverrideController clone)
    {
        // Plain controllers carry no overrides, so there is nothing to copy unless the source is
        // itself an override controller.
        AnimatorOverrideController orig = original as AnimatorOverrideController;
        if (orig == null) return;

        CopyOverrides(orig, clone);
    }

    public static void CopyOverrides(AnimatorOverrideController original, AnimatorOverrideController clone)
    {
        // Sized up front so GetOverrides fills the list without growing it.
        AnimationClipOverrides overrides = new AnimationClipOverrides(original.overridesCount);
        original.GetOverrides(overrides);
        clone.ApplyOverrides(overrides);
    }
}
