/*
 * Draws a screen-space label with a player's gamertag and level progress ring, following that
 * player's world position. Initialize must be called with the player: it stores the player's
 * transform, fills the text and progress ring, and subscribes to experience changes. A coroutine
 * started from Start, and on each later enable, places the label. It hides the label behind the
 * camera or when the two players are in different houses. Otherwise it fades the label by
 * distance, unless the gamertags button is held, and scales it between Scale and FarScale.
 */
using UnityEngine;
using TMPro;
using System;
using System.Collections;
using System.Text;
using Lorrevia.Utils;
using Logic.Farm;

namespace UI.Game {
    partial class PlayerName : MonoBehaviour {
        public Vector3 Offset;
        public TextMeshProUGUI Text;

        private static StringBuilder stringBuilder = new StringBuilder();

        private Transform RefTransform;
        private CanvasGroup canvasGroup;

        public float DrawDistance;
        public float NearDistance;
        public float Scale;
        public float FarScale;

        private PlayerScript player;

        public PlayerScript Player {
            get {
                return player;
            }
        }

        private bool started;

        private HudRoundProgress roundProgress;
        private float alphaLerp;

        private void Awake() {
            canvasGroup = GetComponent<CanvasGroup>();

            PanelManager.Instance.AddToWorldUI(transform);
        }

        /// <summary>
        /// Unity runs OnEnable before Start, when started is still false, so Start calls OnEnable
        /// itself to launch the first coroutine.
        /// </summary>
        private void Start() {
            started = true;
            OnEnable();
        }

        private void OnEnable() {
            if (!started) {
                return;
            }

            StartCoroutine(UpdateCoroutine());
        }

        public void Initialize(PlayerScript player) {
            RefTransform = player.transform;

            Text.text = player.PlayerSelection.Gamertag;
            this.player = player;

            roundProgress = GetComponentInChildren<HudRoundProgress>();
            roundProgress.Label.SetText(player.Experience.Level.ToString());
            roundProgress.SetProgress(player.Experience.Progress, true);

            player.OnPlayerExperienceChange += Player_OnPlayerExperienceChange;
        }

        private void Player_OnPlayerExperienceChange(Experience obj) {
            // The static builder is shared by all labels. This works only because it is filled and
            // consumed within this one call.
            stringBuilder.Length = 0;
            stringBuilder.AppendNumber(obj.Level);
            roundProgress.Label.SetLabelText(stringBuilder);
            roundProgress.SetProgress(obj.Progress, false);
        }

        private IEnumerator UpdateCoroutine() {
            WaitForEndOfFrame waitFrame = new WaitForEndOfFrame();

            // The interval is picked once per coroutine start, between 0.9 and 1.1 seconds. It is
            // used only while the label is hidden.
            WaitForSeconds wait = new WaitForSeconds(UnityEngine.Random.Range(0.9f, 1.1f));

            Camera cam = Camera.main;
            Transform cameraTransform = cam.transform;

            // The local player is cached when the coroutine starts and is not looked up again.
            var localPlayer = StageScript.Instance.LocalPlayer;

            Vector3 worldPos;
            Vector3 viewPos;

            while (true) {
                // Before Initialize sets RefTransform, the loop just waits one frame at a time.
                if (RefTransform != null) {
                    // Reacquires the camera if the cached one was destroyed.
                    if (cam == null) {
                        cam = Camera.main;
                        cameraTransform = cam.transform;
                    }

                    // Basic world / distance check:
                    worldPos = RefTransform.position;


                    if (localPlayer.IsInHouse) {
                        // We're in a house, so only show farms that are in the same house.
                        if (!player.IsInHouse || player.House != localPlayer.House) {
                            canvasGroup.alpha = 0;
                            yield return wait;
                            continue;
                        }
                    } else if (player.IsInHouse) {
                        // Position on the house, because remote farmers will be in position [-9999, -9999]
                        int pos = 0;
                        // Counts other players earlier in the list that are in the same house,
                        // skipping null entries and the local player, and stops at this player.
                        // Two such players give pos 2, which raises the label 2 units above the
                        // house position.
                        foreach (var p in StageScript.Instance.Players) {
                            if (p == null) {
                                continue;
                            }

                            if (p == localPlayer) {
                                continue;
                            }

                            if (p == player) {
                                break;
                            }

                            if (!p.IsInHouse || p.House != player.House) {
                                continue;
                            }

                            pos++;
                        }

                        worldPos = player.House.WorldPosition + new Vector3(0, pos, 0);
                    }

                    // Viewport x and y run 0 to 1 across the screen; z at or below zero means the
                    // point is behind the camera.
                    viewPos = cam.WorldToViewportPoint(worldPos + Offset);

                    if (viewPos.z <= 0f) {
                        canvasGroup.alpha = 0;
                        yield return wait;
                        continue;
                    }

                    // Converts the viewport point to pixels, then to canvas units. For example, x
                    // 0.5 with a width of 1920 and a scale factor of 1.5 gives 640.
                    viewPos.x *= Screen.width;
                    viewPos.x /= PanelManager.Instance.Canvas.scaleFactor;
                    viewPos.y *= Screen.height;
                    viewPos.y /= PanelManager.Instance.Canvas.scaleFactor;

                    viewPos.z = 0;

                    transform.localPosition = viewPos;

                    float dist = Vector3.Distance(worldPos, cameraTransform.position);

                    float desAlpha;
                    if (localPlayer.Input.InputGroup.GetButtonValue(Lorrevia.Input.InputGroup.ButtonID.GamerTags)) {
                        desAlpha = 1;
                    } else {
                        desAlpha = dist < DrawDistance ? 1 : 0;
                    }

                    // Eases alpha toward the target over about 0.3 seconds; alphaLerp carries the
                    // damping velocity across frames.
                    canvasGroup.alpha = Mathf.SmoothDamp(canvasGroup.alpha, desAlpha, ref alphaLerp, 0.3f);

                    // InverseLerp clamps its result, so a distance at or below NearDistance gives
                    // Scale and one at or beyond DrawDistance gives FarScale. With Near 10, Draw
                    // 50 and a distance of 30, the scale is halfway between them.
                    float desScale = Mathf.Lerp(Scale, FarScale, Mathf.InverseLerp(NearDistance, DrawDistance, dist));

                    transform.localScale = new Vector3(desScale, desScale, desScale);

                    // A nearly invisible label switches to the slower wait instead of updating
                    // every frame.
                    if (canvasGroup.alpha < 0.001f) {
                        yield return wait;
                        continue;
                    }
                }

                // A visible label is repositioned at the end of every frame.
                yield return waitFrame;
            }
        }
    }
}
