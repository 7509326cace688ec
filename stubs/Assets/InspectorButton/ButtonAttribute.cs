// Stand-in for an editor asset's inspector button attribute: [Button] shows a method as a button in the Unity
// inspector. There is no inspector here, so it only marks the method.
using System;

[AttributeUsage(AttributeTargets.Method)]
public class ButtonAttribute : Attribute
{
}
