/*
 * A MilkPanel whose Awake only calls the base panel's Awake.
 */
using Lorrevia.Utils;
using TMPro;
using UnityEngine;

public class ExtrasScreen : MilkPanel
{
    public override void Awake()
    {
        base.Awake();
    }
}
