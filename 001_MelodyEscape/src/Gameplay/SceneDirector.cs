/*
 * Keeps one loaded scene per GameScene value plus a shared base interface scene, and switches
 * between them behind a black fade. ShowScene either switches at once or records NextScene and
 * starts a fade-out. Update, called each frame, counts the fade-out down, then disables the
 * current scene and activates the next, which starts a fade-in. Draw overlays the fade rectangle
 * with alpha taken from whichever counter is running. Scenes must be loaded with LoadScene, and
 * the base interface with LoadBaseInterfaceScene, before a switch reaches them.
 */
using MelodyEngine;
using MelodyEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MelodyEscape.Gameplay
{
    public class SceneDirector
    {
        public IceScene BaseInterfaceScene;
        public IceScene[] Scenes;

        public MelodyEngine.SceneItems.Sprite InterfaceBackgroundSprite;
        public MelodyEngine.SceneItems.ParticleEffect InterfaceBackgroundParticles;

        public GameScene CurrentScene;
        public GameScene? NextScene;

        /// <summary>
        /// Update decrements these once per call; ShowScene resets the fade-out counter and
        /// ActivateScene resets the fade-in counter.
        /// </summary>
        public IceCounter SceneFadeOutCounter = new IceCounter(16);
        public IceCounter SceneFadeInCounter = new IceCounter(24);

        public SceneFadeStatus SceneFadeStatus;
        public bool IsSwitchingScenes;

        /// <summary>
        /// The fade covers a fixed 1280 by 720 rectangle from the origin; fadeColor's alpha is
        /// rewritten on every fading Draw.
        /// </summary>
        Vector2 screenPos = Vector2.Zero;
        Vector2 screenSize = new Vector2(1280, 720);
        Color fadeColor = Color.Black;

        public SceneDirector(GameScene initialScene)
        {
            CurrentScene = initialScene;
            SceneFadeStatus = SceneFadeStatus.FadingIn;

            // Slots are indexed by (int)scene, which needs GameScene values to run from zero
            // without gaps.
            Scenes = new IceScene[IceMath.GetEnumValuesCount(typeof(GameScene))];
        }

        public void Update()
        {
            if (NextScene != null && SceneFadeStatus == SceneFadeStatus.FadingOut)
            {
                if (SceneFadeOutCounter.Decrement())
                {
                    DisableScene(CurrentScene);
                    ActivateScene((GameScene)NextScene);
                }
            }

            // After a fade-out completes, ActivateScene has already set FadingIn, so the fade-in
            // counter is also decremented in that same Update.
            if (SceneFadeStatus == SceneFadeStatus.FadingIn)
            {
                if (SceneFadeInCounter.Decrement())
                {
                    SceneFadeStatus = SceneFadeStatus.None;
                }
            }
        }

        public void Draw()
        {
            // Alpha rises from 0 to 255 while fading out and falls from 255 to 0 while fading in;
            // with status None nothing is drawn.
            if (SceneFadeStatus == SceneFadeStatus.FadingOut)
            {
                float lerp = SceneFadeOutCounter.GetLerpProgress();
                fadeColor.A = IceMath.LerpByte(0, 255, lerp, true);
                DrawingManager.DrawFilledRectangle(1, screenPos, screenSize, fadeColor);
                return;
            }
            else if (SceneFadeStatus == SceneFadeStatus.FadingIn)
            {
                float lerp = SceneFadeInCounter.GetLerpProgress();
                fadeColor.A = IceMath.LerpByte(255, 0, lerp, true);
                DrawingManager.DrawFilledRectangle(1, screenPos, screenSize, fadeColor);
                return;
            }
        }

        public void LoadBaseInterfaceScene(string sceneFilePath)
        {
            // The base interface is loaded disabled but flagged to render while not the active
            // scene.
            BaseInterfaceScene = SceneManager.LoadScene(sceneFilePath, true);
            BaseInterfaceScene.WillRenderNotActive = true;
            BaseInterfaceScene.Enabled = false;

            InterfaceBackgroundSprite = BaseInterfaceScene.GetSceneItem<MelodyEngine.SceneItems.Sprite>("Background");

            InterfaceBackgroundParticles = BaseInterfaceScene.GetSceneItem<MelodyEngine.SceneItems.ParticleEffect>("Particles");
            InterfaceBackgroundParticles.Visible = false;
        }

        public IceScene LoadScene(GameScene scene, string sceneFilePath, bool renderNotActive = false)
        {
            // A loaded slot is returned as is, ignoring the new path and renderNotActive.
            if (Scenes[(int)scene] != null)
            {
                return Scenes[(int)scene];
            }

            IceScene iceScene = SceneManager.LoadScene(sceneFilePath, true);
            iceScene.Enabled = false;
            iceScene.WillRenderNotActive = renderNotActive;
            iceScene.ClearColor = new Color(0, 0, 0, 0);
            Scenes[(int)scene] = iceScene;
            return iceScene;
        }

        public void UnloadScene(GameScene scene)
        {
            // The slot is cleared, so a later LoadScene for this screen loads it again.
            SceneManager.UnLoadScene(Scenes[(int)scene]);
            Scenes[(int)scene] = null;
        }

        public void ShowScene(GameScene scene, bool forceImmediateSwitch = false)
        {
            if (IceCore.GlobalSpeedFactor != 1.0f)
            {
                IceCore.GlobalSpeedFactor = 1.0f;
            }

            // An immediate switch skips the fade-out, but ActivateScene still starts a fade-in.
            if (forceImmediateSwitch == true)
            {
                DisableScene(CurrentScene);
                ActivateScene(scene);
            }
            else
            {
                // Calling ShowScene again during a fade-out replaces NextScene and restarts the
                // fade-out counter.
                IsSwitchingScenes = true;
                NextScene = scene;

                SceneFadeOutCounter.Reset();
                SceneFadeStatus = SceneFadeStatus.FadingOut;
            }
        }

        private void ActivateScene(GameScene scene)
        {
            IsSwitchingScenes = false;

            // Captured before CurrentScene changes, so OnSceneActivated and the TrackResume check
            // below see the old scene.
            GameScene previousScene = CurrentScene;

            NextScene = null;
            CurrentScene = scene;

            // The target slot must already be loaded, or this dereferences null.
            Scenes[(int)scene].Enabled = true;
            Scenes[(int)scene].WillRenderNotActive = false;
            SceneManager.ActiveScene = Scenes[(int)scene];

            SceneFadeStatus = SceneFadeStatus.FadingIn;
            SceneFadeInCounter.Reset();

            MGame.Instance.OnSceneActivated(scene, previousScene);

            // Components are activated after OnSceneActivated; only MBaseSceneComponent instances
            // are touched.
            for (int i = 0; i < Scenes[(int)scene].SceneComponents.Count; i++)
            {
                if (Scenes[(int)scene].SceneComponents[i] is SceneComponents.MBaseSceneComponent)
                {
                    (Scenes[(int)scene].SceneComponents[i] as SceneComponents.MBaseSceneComponent).Activate();
                }
            }

            if (scene == GameScene.Track || scene == GameScene.TrackResume)
            {
                this.BaseInterfaceScene.WillRenderNotActive = false;
            }

            if (scene == GameScene.TrackResume)
            {
                // While paused, the Track scene keeps rendering beneath TrackResume.
                this.Scenes[(int)GameScene.Track].WillRenderNotActive = true;
            }

            // Going from TrackResume back to Track cancels the fade-in just started, so the track
            // reappears without a black overlay.
            if (previousScene == GameScene.TrackResume && scene == GameScene.Track)
            {
                this.SceneFadeStatus = SceneFadeStatus.None;
            }
        }

        public void DisableScene(GameScene scene)
        {
            // An unloaded slot is skipped, so disabling a scene that was never loaded does
            // nothing.
            if (Scenes[(int)scene] != null)
            {
                // Leaving Track or TrackResume needs the Track, MainMenu and base interface scenes
                // loaded, since all three are dereferenced here.
                if (scene == GameScene.Track || scene == GameScene.TrackResume)
                {
                    this.Scenes[(int)GameScene.Track].WillRenderNotActive = false;

                    this.Scenes[(int)GameScene.MainMenu].WillRenderNotActive = false;
                    this.BaseInterfaceScene.WillRenderNotActive = true;

                    // Only leaving Track itself updates the sound effects with false and cancels
                    // pad vibrations; leaving TrackResume does not.
                    if (scene == GameScene.Track)
                    {
                        Track.SFXManager.Update(false);
                        MGame.Instance.Track.VirtualPad.CancelVibrations();
                    }
                }

                Scenes[(int)scene].Enabled = false;
            }
        }
    }
}
