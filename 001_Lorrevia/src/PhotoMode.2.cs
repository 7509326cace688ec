using UnityEngine;

// The fields of PhotoMode that PhotoMode.cs uses but does not declare.
public partial class PhotoMode
{
    // The orbit centre, the point it eases towards, and the velocity of that easing.
    private Vector3 centerPosition;

    private Vector3 targetCenterPosition;

    private Vector3 centerPositionLerp;
}
