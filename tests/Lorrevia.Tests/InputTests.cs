using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using Lorrevia.Input.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Lorrevia.Tests
{
    // The controls screen (InputMappings) rebinds an action for the main player; a key taken from another
    // action leaves that action unbound on the keyboard. The binds are kept per player and come back at
    // the next start. Set up as BaseGameInit does: the gamepad manager (with it the InputManager), then
    // GameControllerManager.Init.
    public class InputTests
    {
        public InputTests()
        {
            Environment.SetEnvironmentVariable("LORREVIA_DATA_DIR", Path.Combine(Path.GetTempPath(), "lorrevia-input-" + Guid.NewGuid().ToString("N")));
            EngineLoop.Reset();
            GameManager.SetMainPlayer(PlayerIndex.One);
            DummyGamepadManager.Init();
            GameControllerManager.Init();
        }

        [Fact]
        public void KeyRebindClearsTheConflictingBind()
        {
            GameController controller = GameControllerManager.Instance.GetPlayerController(PlayerIndex.One);
            GameControllerBinds interact = controller.GetBinds((int)CharacterInput.InputActions.Interact);
            GameControllerBinds cancel = controller.GetBinds((int)CharacterInput.InputActions.Cancel);
            int cancelKey = cancel.GetBindList(Controller.Keyboard)[0].Id;

            Rebind(OpenControlsScreen(Controller.Keyboard), interact, (KeyCode)cancelKey);

            Assert.Equal(cancelKey, interact.GetBindList(Controller.Keyboard)[0].Id);
            Assert.Empty(cancel.GetBindList(Controller.Keyboard));
            // Conflicts are per device: Cancel keeps its mouse button.
            Assert.Single(cancel.GetBindList(Controller.Mouse));
        }

        [Fact]
        public void BindsAreSavedAndLoadedBack()
        {
            GameController controller = GameControllerManager.Instance.GetPlayerController(PlayerIndex.One);
            GameControllerBinds interact = controller.GetBinds((int)CharacterInput.InputActions.Interact);
            int cancelKey = controller.GetBinds((int)CharacterInput.InputActions.Cancel).GetBindList(Controller.Keyboard)[0].Id;
            Rebind(OpenControlsScreen(Controller.Keyboard), interact, (KeyCode)cancelKey);
            GameControllerManager.Instance.Save(PlayerIndex.One);

            // The next start reads the stored binds again.
            EngineLoop.Reset();
            GameControllerManager.Init();
            GameController loaded = GameControllerManager.Instance.GetPlayerController(PlayerIndex.One);

            Assert.Equal(cancelKey, loaded.GetBinds((int)CharacterInput.InputActions.Interact).GetBindList(Controller.Keyboard)[0].Id);
            // The cleared bind stays cleared rather than falling back to its default.
            Assert.Equal(string.Empty, ControllerBindsText.GetInputText(loaded.GetBinds((int)CharacterInput.InputActions.Cancel), Controller.Keyboard));
        }

        // The screen as SettingsControlsScreen pushes it: the panel's prefab (a scrolled list of rows, one per bind
        // of the device, with its fields as the serializer leaves them) comes in active, then becomes interactable.
        internal static InputMappings OpenControlsScreen(Controller device)
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            GameObject row = new GameObject("Row");
            row.AddComponent<Button>();
            new GameObject("Action|Text").AddComponent<TextMeshProUGUI>().transform.SetParent(row.transform);
            new GameObject("Input|Key").AddComponent<TextMeshProUGUI>().transform.SetParent(row.transform);

            GameObject panel = new GameObject("SettingsInputRemap");
            panel.SetActive(false);
            GameObject list = new GameObject("List");
            list.transform.SetParent(panel.transform);
            list.AddComponent<ScrollRect>().viewport = list.AddComponent<RectTransform>();
            list.AddComponent<UICenterOnSelected>();
            new GameObject("Content").transform.SetParent(list.transform);

            InputMappings mappings = panel.AddComponent<InputMappings>();
            mappings.QuickActions = new ActionData[0];
            mappings.InputButtonPrefab = row;
            mappings.Controller = device;
            panel.SetActive(true);
            mappings.Interactable = true;
            Assert.True(EngineLoop.RunUntil(() => EventSystem.current.currentSelectedGameObject != null, 10));
            return mappings;
        }

        // What the rebind dialog reports when the player presses a key.
        static void Rebind(InputMappings mappings, GameControllerBinds binds, KeyCode key)
        {
            InputMapDialog dialog = OpenDialog(mappings, binds);
            typeof(InputMappings).GetMethod("controlDialog_OnKeyboardInteraction", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(mappings, new object[] { dialog, true, new List<KeyCode> { key } });
        }

        // The rebind dialog, its prefab's fields set before it wakes in Init.
        internal static InputMapDialog OpenDialog(InputMappings mappings, GameControllerBinds binds)
        {
            GameObject go = new GameObject("InputMapDialog");
            go.SetActive(false);
            GameObject cancel = new GameObject("Cancel");
            cancel.transform.SetParent(go.transform);
            cancel.AddComponent<Button>();
            new GameObject("Text").AddComponent<TextMeshProUGUI>().transform.SetParent(cancel.transform);
            InputMapDialog dialog = go.AddComponent<InputMapDialog>();
            dialog.QuickActions = new ActionData[0];
            dialog.body = go.AddComponent<TextMeshProUGUI>();
            dialog.title = dialog.body;
            dialog.Init(mappings.Controller, binds);
            return dialog;
        }
    }
}
