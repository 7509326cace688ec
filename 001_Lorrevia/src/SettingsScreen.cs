/*
 * Settings root panel; adds nothing beyond the base MilkPanel Awake.
 */
using Logic.Mode;
using UnityEngine;

public class SettingsScreen : MilkPanel
{
    public override void Awake()
    {
        base.Awake();
    }
}
