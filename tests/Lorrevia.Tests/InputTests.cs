using System.Collections.Generic;
using System.Linq;
using Lorrevia.Input;
using Lorrevia.Input.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Lorrevia.Tests
{
    // The remap screen (InputMappings, opened from the controls settings) rebinds an action for the main player; a
    // key taken from another action leaves that action unbound on the keyboard. The binds are kept per player and
    // come back at the next start.
    public class InputTests : MenuTest
    {
        public InputTests()
        {
            Menu();
            PressStart();
        }

        [Fact]
        public void KeyRebindClearsTheConflictingBind()
        {
            GameController controller = GameControllerManager.Instance.GetPlayerController(PlayerIndex.One);
            GameControllerBinds interact = controller.GetBinds((int)CharacterInput.InputActions.Interact);
            GameControllerBinds cancel = controller.GetBinds((int)CharacterInput.InputActions.Cancel);
            int cancelKey = cancel.GetBindList(Controller.Keyboard)[0].Id;

            Rebind(OpenControlsScreen(), interact, (KeyCode)cancelKey);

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
            Rebind(OpenControlsScreen(), interact, (KeyCode)cancelKey);
            // Back saves the binds; the next start reads them again.
            Click("Back");
            GameControllerManager.Init();
            GameController loaded = GameControllerManager.Instance.GetPlayerController(PlayerIndex.One);

            Assert.Equal(cancelKey, loaded.GetBinds((int)CharacterInput.InputActions.Interact).GetBindList(Controller.Keyboard)[0].Id);
            // The cleared bind stays cleared rather than falling back to its default.
            Assert.Equal(string.Empty, ControllerBindsText.GetInputText(loaded.GetBinds((int)CharacterInput.InputActions.Cancel), Controller.Keyboard));
        }

        // The device's remap screen, opened from the settings, once it has built its rows (two frames after it opens).
        internal static InputMappings OpenControlsScreen(Controller device = Controller.Keyboard)
        {
            Click("Settings");
            Click("Controls");
            Click(device == Controller.Keyboard ? "CustomizeKeyboard" : "CustomizeController");
            EngineLoop.Run(2);
            return Top<InputMappings>();
        }

        // The player clicks the bind's row and presses the key in the rebind dialog that opens, which closes and
        // reports the key.
        static void Rebind(InputMappings mappings, GameControllerBinds binds, KeyCode key)
        {
            InputMapDialog dialog = OpenDialog(mappings, binds);
            PanelManager.Instance.Pop();
            dialog.OnKeyboardInteraction(dialog, true, new List<KeyCode> { key });
        }

        // The rebind dialog that clicking the bind's row opens.
        internal static InputMapDialog OpenDialog(InputMappings mappings, GameControllerBinds binds)
        {
            string name = Localization.Get("BIND_" + binds.Name.ToUpperInvariant());
            mappings.GetComponentsInChildren<TextMeshProUGUI>().First(label => label.text == name).GetComponentInParent<Button>().onClick.Invoke();
            return Top<InputMapDialog>();
        }
    }
}
