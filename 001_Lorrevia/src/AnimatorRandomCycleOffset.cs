using UnityEngine;

/// <summary>
/// Crea una variación aleatoria de la posición en el ciclo de animación para un Animator
/// </summary>
[RequireComponent(typeof(Animator))]
public class AnimatorRandomCycleOffset : MonoBehaviour
{
    public string CycleOffsetParam = "CycleOffset";

    void Start()
    {
        Animator anim = GetComponent<Animator>();
        // Random.value is in 0..1, so each instance starts at a different point in the cycle,
        // assuming the state uses this float as its cycle offset.
        anim.SetFloat(CycleOffsetParam, Random.value);
    }
}
