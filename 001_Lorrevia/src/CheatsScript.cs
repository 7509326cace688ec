/*
 * Debug helper that toggles the UI camera and the farm tile icon displayer when a keyword is
 * typed. It is active only when the game was started with the -cheats2 command-line argument;
 * otherwise Awake destroys the component before Update ever runs.
 */
using System;
using System.Linq;
using Lorrevia.Config;
using Lorrevia.Game.Core;
using Lorrevia.Localization;
using Lorrevia.Utils;
using UnityEngine;

public class CheatsScript : MonoBehaviour
{
    private string lastInput = string.Empty;

    private void Awake()
    {
        if (!Environment.GetCommandLineArgs().Contains("-cheats2"))
        {
            DestroyImmediate(this);
        }
    }

    void Update()
    {
        if (Input.inputString.Length > 0)
        {
            this.lastInput += Input.inputString.ToLower();
            if (this.lastInput.Length > 10)
            {
                // Keeps only the last 10 typed characters, which is enough to hold the keyword;
                // for example, 12 buffered characters lose the first 2.
                this.lastInput = this.lastInput.Remove(0, this.lastInput.Length - 10);
            }

            if (this.lastInput.EndsWith("ravpic"))
            {
                this.Ravpic();
            }
        }
    }

    private void Ravpic()
    {
        // UI hides
        var uiCamera = PanelManager.Instance.UICamera;
        if (uiCamera != null)
        {
            uiCamera.enabled = !uiCamera.enabled;
        }

        var iconDisplayer = SceneUtils.GetComponentInChildren<FarmTileIconDisplayer>(StageScript.Instance.gameObject, true);
        if (iconDisplayer != null)
        {
            iconDisplayer.gameObject.SetActive(!iconDisplayer.gameObject.activeSelf);
        }
    }
}
