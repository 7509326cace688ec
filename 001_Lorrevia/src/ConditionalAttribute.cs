using UnityEngine;

/// <summary>
/// Only shows the property if a property has value or state.
/// Should be used with Unity Editor's "UIHelper" class: http://wiki.unity3d.com/index.php/UIHelper
/// </summary>
public class ConditionalAttribute : PropertyAttribute {
    /// <summary>
    /// Name of the property that controls whether the field is shown.
    /// </summary>
    public string ConditionalPropertyName;
    public bool ConditionalValue = true;

    public ConditionalAttribute(string conditionalPropertyName, bool conditionValue = true) {
        ConditionalPropertyName = conditionalPropertyName;
        ConditionalValue = conditionValue;
    }
}
