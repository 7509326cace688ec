/*
 * A MilkPanel whose Awake only calls the base panel's Awake.
 */
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CustomizeScreen : MilkPanel
{
    public override void Awake()
    {
        base.Awake();
    }
}
