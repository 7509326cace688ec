/*
 * Title screen panel with no behaviour beyond MilkPanel's.
 */
using UnityEngine;

public class TitleScreen : MilkPanel
{
    public TitleScreen()
    {
    }
}
