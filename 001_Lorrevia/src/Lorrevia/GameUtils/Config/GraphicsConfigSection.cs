/*
 * Keeps resolution, full-screen, vsync and quality level as config parameters and applies them to
 * Unity in Apply. Defaults are captured from the screen and quality settings in effect when the
 * section is constructed. Gather adds nothing, so the saved values are those set through the
 * properties or loaded from the file.
 */
using UnityEngine;
using Lorrevia.Utils;

namespace Lorrevia.GameUtils.Config
{
    public class GraphicsConfigSection : ConfigSection
    {

        const string GRAPHICS = "Graphics";
        const string RESOLUTION = "Resolution";
        const string QUALITY = "Quality";
        const string VSYNC = "VSync";
        const string FULLSCREEN = "FullScreen";

        public GraphicsConfigSection() : base(GRAPHICS)
        {

            AddItem(ConfigParameter.CreateInt2Parameter(RESOLUTION, new Int2(Screen.width, Screen.height)));
            AddItem(ConfigParameter.CreateBoolParameter(VSYNC, QualitySettings.vSyncCount != 0));
            AddItem(ConfigParameter.CreateBoolParameter(FULLSCREEN, Screen.fullScreen));
            AddItem(ConfigParameter.CreateIntParameter(QUALITY, QualitySettings.GetQualityLevel()));
        }

        public bool VSync {
            get { return GetItem<bool>(VSYNC).Value; }
            set { GetItem<bool>(VSYNC).Value = value; }
        }

        public bool Fullscreen {
            get { return GetItem<bool>(FULLSCREEN).Value; }
            set { GetItem<bool>(FULLSCREEN).Value = value; }
        }

        public Int2 Resolution {
            get { return GetItem<Int2>(RESOLUTION).Value; }
            set { GetItem<Int2>(RESOLUTION).Value = value; }
        }

        public int Quality {
            get { return GetItem<int>(QUALITY).Value; }
            set { GetItem<int>(QUALITY).Value = value; }
        }

        protected override void Gather()
        {
            base.Gather();
        }

        public override void Apply()
        {
            base.Apply();

			// Quality drives three settings: level 0 turns grass off and caps shader LOD at 150,
			// level 1 keeps grass on with LOD 150, and level 2 or higher gives grass with LOD 300.
			QualitySettings.SetQualityLevel(Quality, true);
            global::GrassTile.EnableGrass = Quality >= 1;
            if (Quality <= 1)
            {
                Shader.globalMaximumLOD = 150;
            }
            else
            {
                Shader.globalMaximumLOD = 300;
            }

            Resolution currentResolution = Screen.currentResolution;
            Int2 targetResolution = this.Resolution;
            var fullscreen = this.Fullscreen;
            bool changeRes = false;
            // The resolution is changed only when the full-screen flag or either screen dimension
            // differs from the stored values.
            if (Screen.fullScreen != fullscreen)
            {
                changeRes = true;
            }
            else if ((Screen.width != targetResolution.x)
                || (Screen.height != targetResolution.y))
            {
                changeRes = true;
            }

            // A target with a zero width or height is never applied, even when the full-screen
            // flag differs.
            if (changeRes && (targetResolution.x != 0) && (targetResolution.y != 0))
            {
                UnityEngine.Debug.Log("Setting resolution to " + targetResolution.x +
                    "x" + targetResolution.y + " Fullscreen:" + fullscreen);
                Screen.SetResolution(targetResolution.x, targetResolution.y, fullscreen);

                // The same size and mode are also stored in PlayerPrefs under these keys.
                PlayerPrefs.SetInt("Screenmanager Resolution Width", targetResolution.x);
                PlayerPrefs.SetInt("Screenmanager Resolution Height", targetResolution.y);
                PlayerPrefs.SetInt("Screenmanager Is Fullscreen mode", fullscreen ? 1 : 0);
            }
            else
            {
                UnityEngine.Debug.Log("Reported resolution: " + targetResolution.x + "x" + targetResolution.y
                    + " Fullscreen:" + fullscreen + ", no need to change");
            }


            // Vsync is set last: one sync per frame when enabled and none otherwise.
            QualitySettings.vSyncCount = VSync ? 1 : 0;
        }
    }
}
