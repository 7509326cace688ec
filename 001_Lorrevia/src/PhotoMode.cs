/*
 * Runs a free orbit camera for screenshots. Start takes over the local player's third-person
 * camera, binds gamepad and keyboard inputs, and re-centres the farm's auto-disabler on a helper
 * transform with a wider radius. A coroutine then, each frame, reads input, moves a smoothed orbit
 * centre, angle and distance inside farm or house bounds, pulls the camera in front of obstacles
 * and copies its pose to the game camera. After the frame ends it can save a PNG under the user's
 * documents with the HUD hidden and quality raised, then raise OnPictureTaken. OnDestroy hands
 * control back and restores the saved settings.
 */
using Lorrevia.Input;
using Lorrevia.Utils;
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public partial class PhotoMode : MonoBehaviour
{
    /// <summary>
    /// Raised with the full file path of each screenshot right after its capture is requested.
    /// </summary>
    public event Action<string> OnPictureTaken;

    /// <summary>
    /// The player's third-person camera object, whose transform this coroutine writes directly.
    /// OnDestroy does nothing when it is null.
    /// </summary>
    private GameObject _camera;

    // The orbit centre, the point it eases towards, and the velocity of that easing.
    private Vector3 centerPosition;
    private Vector3 targetCenterPosition;
    private Vector3 centerPositionLerp;

    /// <summary>
    /// The camera's field of view read in Start and restored in OnDestroy.
    /// </summary>
    private float defaultFOV;

    private float currentFOV;

    private float targetFOV;

    private float fovLerp;

    private const float MinFOV = 20f;

    private const float MaxFOV = 90f;

    /// <summary>
    /// Radius of the sphere cast that pulls the camera in front of default and water layer
    /// geometry.
    /// </summary>
    private const float CastRadius = 0.2f;

    private const float MaxPlayerDistance = 15f;

    /// <summary>
    /// Smoothing time in seconds for each SmoothDamp easing of angle, centre and distance.
    /// </summary>
    private const float SmoothTime = 0.15f;

    public Vector3 CenterPosition
    {
        get
        {
            return this.centerPosition;
        }
    }

    public bool ShowHUD
    {
        get
        {
            return this.showHUD;
        }
    }

    public void Start()
    {
        this._camera = StageScript.Instance.LocalPlayer.Controller.ThirdPersonCamera.gameObject;
        CameraScript cameraScript = this._camera.GetComponent<CameraScript>();
        cameraScript.SetPhotoMode(true);
        StageScript.Instance.SetPhotoMode(true, this);
        // The camera's own field of view is saved for restoring, then the working values are
        // overwritten to 45.
        this.targetFOV = (this.currentFOV = (this.defaultFOV = this._camera.GetComponent<Camera>().fieldOfView));
        this.targetFOV = (this.currentFOV = 45f);
        // The orbit starts 1 unit above the player at a distance of 3.
        this.centerPosition = (this.targetCenterPosition = StageScript.Instance.LocalPlayer.transform.position + Vector3.up * 1f);
        this.orbitDistance = (this.desiredOrbitDistance = 3f);
        // Disabled here and re-enabled in OnDestroy, so only photo mode sets the camera pose.
        StageScript.Instance.LocalPlayer.Controller.ThirdPersonCamera.enabled = false;
        // Each action is bound to one gamepad input and one keyboard or mouse input, keyed by its
        // PhotoInputActions value. The group is removed again in OnDestroy.
        this.inputGroup = InputManager.Instance.CreateInputGroup();
        this.inputGroup.AddInput<Axis2InputState>((int)PhotoInputActions.Movement, new GamepadAxis2Input(Stick.Left));
        this.inputGroup.AddInput<Axis2InputState>((int)PhotoInputActions.Movement, new KeyboardAxis2Input(KeyCode.A, KeyCode.D, KeyCode.S, KeyCode.W));
        this.inputGroup.AddInput<AxisInputState>((int)PhotoInputActions.UpDown, new KeyboardAxisInput(KeyCode.Q, KeyCode.E));
        this.inputGroup.AddInput<AxisInputState>((int)PhotoInputActions.UpDown, new GamepadButtonAxisInput(Buttons.LeftShoulder, Buttons.RightShoulder));
        this.inputGroup.AddInput<Axis2InputState>((int)PhotoInputActions.Aim, new GamepadAxis2Input(Stick.Right));
        this.inputGroup.AddInput<TriggerInputState>((int)PhotoInputActions.ZoomIn, new GamepadTriggerInput(Trigger.Right));
        this.inputGroup.AddInput<TriggerInputState>((int)PhotoInputActions.ZoomIn, new MouseButton2TriggerInput(0));
        this.inputGroup.AddInput<TriggerInputState>((int)PhotoInputActions.ZoomOut, new GamepadTriggerInput(Trigger.Left));
        this.inputGroup.AddInput<TriggerInputState>((int)PhotoInputActions.ZoomOut, new MouseButton2TriggerInput(1));
        this.inputGroup.AddInput<ButtonInputState>((int)PhotoInputActions.LookHere, new GamepadButtonInput(Buttons.Y));
        this.inputGroup.AddInput<ButtonInputState>((int)PhotoInputActions.LookHere, new KeyboardButtonInput(KeyCode.Z));
        this.inputGroup.AddInput<ButtonInputState>((int)PhotoInputActions.ToggleHUD, new KeyboardButtonInput(KeyCode.Space));
        this.inputGroup.AddInput<ButtonInputState>((int)PhotoInputActions.ToggleHUD, new GamepadButtonInput(Buttons.A));
        this.inputGroup.AddInput<ButtonInputState>((int)PhotoInputActions.TakePicture, new KeyboardButtonInput(KeyCode.Return));
        this.inputGroup.AddInput<ButtonInputState>((int)PhotoInputActions.TakePicture, new GamepadButtonInput(Buttons.X));
        InputManager.Instance.AddInputGroup(this.inputGroup);
        // The auto-disabler is centred on this helper, which the coroutine keeps ahead of the
        // camera. Its radius becomes 1.25 times the farm's usual one, with update rate 1 and up to
        // 25 activations per frame. The previous rate and cap are saved for OnDestroy.
        this.targetTransform = new GameObject("TargetTransform");
        this.targetTransform.transform.parent = base.transform;
        this.autoDisabler = StageScript.Instance.FarmScript.FarmDataView.AutoDisabler;
        this.autoDisabler.RefTransform = this.targetTransform.transform;
        this.enableRadius = (this.autoDisabler.EnableRadius = StageScript.Instance.FarmScript.FarmDataView.GetEnableRadius() * 1.25f);
        this.baseUpdateRate = this.autoDisabler.UpdateRate;
        this.autoDisabler.UpdateRate = 1f;
        this.baseActivationsPerFrame = this.autoDisabler.MaxActivationsPerFrame;
        this.autoDisabler.MaxActivationsPerFrame = 25;
        this.StartCoroutine(this.UpdateCoroutine());
    }

    private void OnDestroy()
    {
        if (this._camera != null)
        {
            // Each component and singleton is null-checked before it is restored.
            MilkThirdPersonCamera thirdPersonCamera = this._camera.GetComponent<MilkThirdPersonCamera>();
            if (thirdPersonCamera != null)
            {
                thirdPersonCamera.enabled = true;
            }
            CameraScript cameraScript = this._camera.GetComponent<CameraScript>();
            if (cameraScript != null)
            {
                cameraScript.SetPhotoMode(false);
            }
            Camera cameraComponent = this._camera.GetComponent<Camera>();
            if (cameraComponent != null)
            {
                cameraComponent.fieldOfView = this.defaultFOV;
            }
            if (StageScript.Instance != null)
            {
                StageScript.Instance.SetPhotoMode(false, null);
                if (this.autoDisabler != null)
                {
                    if (StageScript.Instance.Player != null)
                    {
                        this.autoDisabler.RefTransform = StageScript.Instance.Player.transform;
                    }
                    if (StageScript.Instance.FarmScript != null && StageScript.Instance.FarmScript.FarmDataView != null)
                    {
                        // The radius is recomputed from the farm, without the 1.25 factor applied
                        // in Start.
                        this.autoDisabler.EnableRadius = StageScript.Instance.FarmScript.FarmDataView.GetEnableRadius();
                    }
                    this.autoDisabler.UpdateRate = this.baseUpdateRate;
                    this.autoDisabler.MaxActivationsPerFrame = this.baseActivationsPerFrame;
                }
            }
            if (PanelManager.Instance != null)
            {
                PanelManager.Instance.UICamera.enabled = true;
            }
            if (InputManager.Instance != null)
            {
                InputManager.Instance.RemoveGroup(this.inputGroup);
            }
        }
    }

    private IEnumerator UpdateCoroutine()
    {
        // Starting from the game camera's current pose avoids a jump on the first frame.
        base.transform.position = this._camera.transform.position;
        base.transform.rotation = this._camera.transform.rotation;
        for (;;)
        {
            // Under the pause and the screens it opens, photo mode reads no input and changes nothing.
            if (StageScript.Instance.LocalPlayer.IsBusy)
            {
                yield return null;
                continue;
            }
            // The HUD is shown or hidden by switching the UI camera on or off.
            if (this.inputGroup.IsPressed((int)PhotoInputActions.ToggleHUD))
            {
                this.showHUD = !this.showHUD;
                PanelManager.Instance.UICamera.enabled = this.showHUD;
            }

            Vector2 moveInput = this.inputGroup.GetAxis2Value((int)PhotoInputActions.Movement);
            Vector2 aimInput = this.inputGroup.GetAxis2Value((int)PhotoInputActions.Aim);
            // GamepadSensitivity picks a rate between the two bounds, scaled by unscaled frame
            // time. Mouse deltas are added below without any time scaling.
            aimInput *= Mathf.Lerp(68.75494f, 257.83102f, Config.GameConfig.GameConfigSection.GamepadSensitivity) * Time.unscaledDeltaTime;
            float zoomInInput = this.inputGroup.GetTriggerValue((int)PhotoInputActions.ZoomIn);
            float zoomOutInput = this.inputGroup.GetTriggerValue((int)PhotoInputActions.ZoomOut);
            float upDownInput = this.inputGroup.GetAxisValue((int)PhotoInputActions.UpDown);
            aimInput.x += Input.GetAxisRaw("Mouse X") * Config.GameConfig.GameConfigSection.MouseSensitivity;
            aimInput.y += Input.GetAxisRaw("Mouse Y") * Config.GameConfig.GameConfigSection.MouseSensitivity;
            GestureIndex gestureIndex;
            // The player can still start a gesture while idle, or end a looped one, during photo
            // mode.
            switch (StageScript.Instance.LocalPlayer.State)
            {
                case PlayerScript.PlayerState.Idle:
                    if (StageScript.Instance.LocalPlayer.Input.Gesture(out gestureIndex))
                    {
                        StageScript.Instance.LocalPlayer.StartGesture(gestureIndex);
                    }
                    break;
                case PlayerScript.PlayerState.Gesture:
                    if (StageScript.Instance.LocalPlayer.CurrentGesture.IsLooped && StageScript.Instance.LocalPlayer.Input.Gesture(out gestureIndex))
                    {
                        StageScript.Instance.LocalPlayer.EndGesture();
                    }
                    break;
            }
            // Weak or absent movement resets the start time, so speed ramps again from its base
            // each time movement input resumes.
            if (moveInput.magnitude < 0.85f && upDownInput == 0f)
            {
                this.speedStartTime = Time.time;
            }
            if (zoomInInput == 0f && zoomOutInput == 0f)
            {
                this.zoomStartTime = Time.time;
            }
            // Aim adds half its x to yaw and minus half its y to pitch; pitch is kept between -10
            // and 60 degrees.
            this.desiredOrbitAngle += Vector2.Scale(aimInput, new Vector2(0.5f, -0.5f));
            this.desiredOrbitAngle.y = Mathf.Clamp(this.desiredOrbitAngle.y, -10f, 60f);
            // Speed grows 1.2 per second of held input from 0.8, capped at 20, then scales by 0.8
            // at distance 0.6 up to 1.2 at 25. After 2 seconds at distance 3, that is 3.2 × about
            // 0.82, giving about 2.6.
            float moveSpeed = Mathf.Min(0.8f + (Time.time - this.speedStartTime) * 1.2f, 20f) * Mathf.Lerp(0.8f, 1.2f, Mathf.InverseLerp(0.6f, 25f, this.orbitDistance));
            Vector3 moveDelta = new Vector3(moveInput.x, upDownInput, moveInput.y) * Time.unscaledDeltaTime * moveSpeed;
            // Zoom speed ramps the same way: 0.8 plus 1.6 per second held, capped at 8.
            float zoomSpeed = Mathf.Min(0.8f + (Time.time - this.zoomStartTime) * 1.6f, 8f);
            this.desiredOrbitDistance += (zoomOutInput - zoomInInput) * Time.unscaledDeltaTime * zoomSpeed;
            // SmoothDampAngle eases across the 0/360 wrap without spinning the long way round.
            this.orbitAngle.x = Mathf.SmoothDampAngle(this.orbitAngle.x, this.desiredOrbitAngle.x, ref this.orbitAngleLerp.x, SmoothTime);
            this.orbitAngle.y = Mathf.SmoothDampAngle(this.orbitAngle.y, this.desiredOrbitAngle.y, ref this.orbitAngleLerp.y, SmoothTime);
            Quaternion orbitRotation = Quaternion.Euler(this.orbitAngle.y, this.orbitAngle.x, 0f);
            Vector3 forward = orbitRotation * Vector3.forward;
            Vector3 right = orbitRotation * Vector3.right;
            Vector3 up = Vector3.up;
            // right × up gives a level forward, so forward input moves the centre horizontally
            // whatever the pitch, and up/down input follows world up.
            Vector3 flatForward = Vector3.Cross(right, up);
            flatForward = flatForward.normalized;
            this.targetCenterPosition += up * moveDelta.y + right * moveDelta.x + flatForward * moveDelta.z;
            // Outside the house, the centre stays within the farm, between 0.25 above its tile's
            // height and 6, at a distance of 0.6 to 20. Inside, it is held to the house chunk's
            // footprint, a height of 0.25 to 2, and a distance of 0.6 to 5.
            if (!StageScript.Instance.LocalPlayer.IsInHouse)
            {
                this.targetCenterPosition.x = Mathf.Clamp(this.targetCenterPosition.x, 0f, GameGlobals.FarmWorldSize.x);
                this.targetCenterPosition.z = Mathf.Clamp(this.targetCenterPosition.z, 0f, GameGlobals.FarmWorldSize.y);
                FarmTileId centerTile = Logic.Farm.FarmData.GetPosToTile(this.targetCenterPosition);
                float minHeight = StageScript.Instance.FarmData.GetTileHeight(centerTile) + 0.25f;
                this.targetCenterPosition.y = Mathf.Clamp(this.targetCenterPosition.y, minHeight, 6f);
                this.desiredOrbitDistance = Mathf.Clamp(this.desiredOrbitDistance, 0.6f, 20f);
            }
            else
            {
                this.targetCenterPosition.x = Mathf.Clamp(this.targetCenterPosition.x, GameGlobals.House_BaseChunkPosition.x, GameGlobals.House_BaseChunkPosition.x + (float)StageScript.Instance.LocalPlayer.House.HouseData.ChunkDefinition.Size.x * 1f);
                this.targetCenterPosition.z = Mathf.Clamp(this.targetCenterPosition.z, GameGlobals.House_BaseChunkPosition.z, GameGlobals.House_BaseChunkPosition.z + (float)StageScript.Instance.LocalPlayer.House.HouseData.ChunkDefinition.Size.y * 1f);
                this.targetCenterPosition.y = Mathf.Clamp(this.targetCenterPosition.y, 0.25f, 2f);
                this.desiredOrbitDistance = Mathf.Clamp(this.desiredOrbitDistance, 0.6f, 5f);
            }
            this.centerPosition = Vector3.SmoothDamp(this.centerPosition, this.targetCenterPosition, ref this.centerPositionLerp, SmoothTime);
            this.orbitDistance = Mathf.SmoothDamp(this.orbitDistance, this.desiredOrbitDistance, ref this.orbitDistanceLerp, SmoothTime);
            RaycastHit raycastHit;
            // The cast runs from the centre back towards the camera up to the desired distance. A
            // closer hit snaps the smoothed distance in at once, and SmoothDamp eases it back out
            // once the path clears.
            if (Physics.SphereCast(this.centerPosition, CastRadius, -forward, out raycastHit, this.desiredOrbitDistance, 1 << GameGlobals.LayerDefault | 1 << GameGlobals.LayerWater) && this.orbitDistance > raycastHit.distance)
            {
                this.orbitDistance = raycastHit.distance;
            }
            // The helper sits along the horizontal part of forward, at 0.9 × enableRadius minus
            // the orbit distance. Level, with radius 20 and distance 3, it lies 15 units ahead of
            // the centre.
            this.targetTransform.transform.position = this.centerPosition + GameMath._X0Z(forward) * (-this.orbitDistance + this.enableRadius * 0.9f);
            base.transform.position = this.centerPosition - forward * this.orbitDistance;
            base.transform.rotation = orbitRotation;
            this._camera.transform.position = base.transform.position;
            this._camera.transform.rotation = base.transform.rotation;
            if (this.inputGroup.GetButtonValue((int)PhotoInputActions.LookHere) && !StageScript.Instance.LocalPlayer.IsCurrentGestureSlotted)
            {
                Vector3 toCamera = base.transform.position - StageScript.Instance.LocalPlayer.transform.position;
                // The yaw that faces the camera, converted from radians to degrees. The player
                // turns 20 percent of the way there each frame while the button is held.
                float targetRotation = 90f - GameMath.VectorAngle(GameMath._XZ(toCamera)) * 57.29578f;
                float newRotation = Mathf.LerpAngle(StageScript.Instance.LocalPlayer.Controller.Rotation, targetRotation, 0.2f);
                StageScript.Instance.LocalPlayer.Controller.SetRotation(newRotation);
            }

            // The screenshot check runs after the frame has rendered.
            yield return new WaitForEndOfFrame();

            if (this.inputGroup.IsPressed((int)PhotoInputActions.TakePicture))
            {
                // Effects are applied, quality is raised to level 4 and the HUD is hidden. The
                // coroutine waits a frame plus 0.05 real seconds before capturing at scale 1.
                // Effects and quality come back a frame later, and the HUD state a frame after
                // that.
                bool previousShowHUD = this.showHUD;
                this._camera.GetComponent<CameraEffects>().ApplySettings(true);
                int qualityLevel = QualitySettings.GetQualityLevel();
                QualitySettings.SetQualityLevel(4, true);
                this.showHUD = false;
                PanelManager.Instance.UICamera.enabled = false;
                yield return null;
                yield return new WaitForSecondsRealtime(0.05f);
                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/" + Application.productName + "/";
                // Characters invalid in file names, including those from the date and time text,
                // are replaced with '-'.
                string fileName = Application.productName + "-" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + ".png";
                char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
                for (int j = 0; j < invalidFileNameChars.Length; j++)
                {
                    char oldChar = invalidFileNameChars[j];
                    fileName = fileName.Replace(oldChar, '-');
                }
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(folderPath);
                ScreenCapture.CaptureScreenshot(folderPath + fileName, 1);
                Action<string> onPictureTaken = this.OnPictureTaken;
                if (onPictureTaken != null)
                {
                    onPictureTaken(folderPath + fileName);
                }
                yield return null;
                this._camera.GetComponent<CameraEffects>().ApplySettings(false);
                QualitySettings.SetQualityLevel(qualityLevel, true);
                yield return null;
                this.showHUD = previousShowHUD;
                PanelManager.Instance.UICamera.enabled = this.showHUD;
            }
        }
    }

    /// <summary>
    /// The HUD starts visible; the value is saved and restored around each screenshot.
    /// </summary>
    private bool showHUD = true;

    /// <summary>
    /// Times when movement and zoom input last rested, used to ramp their speeds.
    /// </summary>
    private float speedStartTime;

    private float zoomStartTime;

    /// <summary>
    /// Current and desired yaw and pitch, plus the SmoothDamp velocity linking them; the distance
    /// fields below follow the same pattern.
    /// </summary>
    private Vector2 orbitAngle;

    private Vector2 desiredOrbitAngle;

    private Vector2 orbitAngleLerp;

    private float orbitDistance;

    private float desiredOrbitDistance;

    private float orbitDistanceLerp;

    private InputGroup inputGroup;

    /// <summary>
    /// Helper object that the auto-disabler is centred on during photo mode.
    /// </summary>
    private GameObject targetTransform;

    private AutoDisabler autoDisabler;

    private float baseUpdateRate;

    private int baseActivationsPerFrame;

    /// <summary>
    /// The widened auto-disabler radius, used to place the helper ahead of the camera.
    /// </summary>
    private float enableRadius;

    /// <summary>
    /// Integer ids under which the input group stores each binding.
    /// </summary>
    private enum PhotoInputActions
    {
        Movement,

        UpDown,

        Aim,

        ZoomIn,

        ZoomOut,

        LookHere,

        ToggleHUD,

        TakePicture
    }
}
