/*
 * Feeds the third-person controller from two sources: the human variant copies CharacterInput
 * movement and run into the base fields each frame and drives camera mode and aim, while the
 * remote variant reads no local input.
 */
using UnityEngine;

// Remote player input
public class FWFRemoteThirdPersonInput : MilkThirdPersonInput
{
    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Left empty so remote players get no local input in their movement fields each frame.
    /// </summary>
    protected override void Update()
    {
    }
}

// Human player input
public class FWFThirdPersonInput : MilkThirdPersonInput
{
    CharacterInput characterInput;
    public CharacterInput Input {
        get { return characterInput; }
    }

    protected override void Awake()
    {
        base.Awake();
        characterInput = new CharacterInput();
        characterInput.RunToggle = Config.GameConfig.GameConfigSection.RunToggle;
    }

    protected override void Update()
    {
        movementVector = characterInput.Movement;
        run = characterInput.Run;
        // Switching cycles through three modes, e.g. mode 2 becomes (2+1)%3 = 0, and the new mode
        // is also saved as the default camera. With camera input disabled, aim is forced to zero
        // instead of keeping its last value.
        if (Controller.ThirdPersonCamera.EnableInput) {
            if (characterInput.SwitchCamera) {
                var section = Config.GameConfig.GameConfigSection;
                section.DefaultCamera = Controller.ThirdPersonCamera.CameraMode = 
                    (MilkThirdPersonCamera.CameraModes)((((int)Controller.ThirdPersonCamera.CameraMode) + 1) % 3);
            }
            Controller.ThirdPersonCamera.Aim = characterInput.Aim;
        }
        else
        {
            Controller.ThirdPersonCamera.Aim = Vector2.zero;
        }
    }

    void OnSettingsChanged()
    {
        characterInput.ResetInputGroup();
        characterInput.RunToggle = Config.GameConfig.GameConfigSection.RunToggle;
    }
}
