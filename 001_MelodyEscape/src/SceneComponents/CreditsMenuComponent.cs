/*
 * Runs the credits screen. On first activation it builds the credit sections once and stacks them
 * down the scene. Each update then scrolls the active scene's first camera from a start position
 * down to a target derived from the stacked height. While the game window is active, any key,
 * button or mouse click returns to the main menu with a back sound. Activate resets the camera
 * start every time, so a revisit replays the scroll without rebuilding the items.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MelodyEngine.SceneItems;
using MelodyEngine.Input;
using MelodyEngine;
using MelodyEscape.Audio;

namespace MelodyEscape.SceneComponents
{
    public class CreditsMenuComponent : MBaseSceneComponent
    {
        public List<CreditsSceneItem> CreditsSceneItems;

        /// <summary>
        /// Pixels per frame at a 60 fps rate.
        /// </summary>
        private float scrollSpeed = 2.4f;

        private Vector2 InitialCameraPos = new Vector2(0, -700);
        /// <summary>
        /// Replaced by CreateCreditItems once the total height is known.
        /// </summary>
        private Vector2 TargetCameraPos = new Vector2(0, 1000);
        Vector2 CurrentCamPos;

        public override void Update(float elapsedTime)
        {
            if (MGame.Instance.IsActive)
            {
                if (MGame.Instance.IsAnyGameKeyboardKeyPressed() || MGame.Instance.IsNewInterfaceBackPress() || InputCore.AnyButtonPressed() || InputCore.IsLeftMouseClicked() || InputCore.IsRightMouseClicked())
                {
                    MGame.Instance.SceneDirector.ShowScene(GameScene.MainMenu, true);
                    MGame.Instance.UISFXManager.PlaySound(UISFX.Back);
                }
            }

            // Scrolling runs only while this component's scene is the active one.
            if (SceneManager.ActiveScene == Owner)
            {
                // With a variable time step the step is scaled to elapsed time. At 1/30 s, refRate
                // is 2, so each update moves 4.8 pixels, keeping the same speed per second.
                float refRate = 1;
                if (IceCore.IsUsingFixedTimeStep == false)
                    refRate = elapsedTime * 60;


                Camera cam = SceneManager.ActiveScene.ActiveCameras[0];
                Vector2 newPos = this.CurrentCamPos;
                if (newPos.Y < this.TargetCameraPos.Y)
                {
                    newPos.Y += scrollSpeed * refRate;
                }
                // Clamps to the target so the camera stops exactly there instead of overshooting.
                if (newPos.Y >= this.TargetCameraPos.Y)
                {
                    newPos.Y = this.TargetCameraPos.Y;
                }
                cam.Position = newPos;
                this.CurrentCamPos = newPos;
            }
            base.Update(elapsedTime);
        }

        public override void OnRegister()
        {
            this.Enabled = true;
            this.BackgroundColor = new Color(64, 64, 92);
        }

        /// <summary>
        /// Items are built only on the first activation; later activations just reset the scroll
        /// start.
        /// </summary>
        public override void Activate()
        {
            if (CreditsSceneItems == null)
            {
                CreateCreditItems();
            }
            this.CurrentCamPos = this.InitialCameraPos;
            base.Activate();
        }

        /// <summary>
        /// Each section is registered before it is positioned. SetPosition returns the section's
        /// bottom y, and that value plus 40 becomes the next section's top. For example, starting
        /// at y -300 with a bottom at -100, the next section starts at -60.
        /// </summary>
        public void CreateCreditItems()
        {
            CreditsSceneItems = new List<CreditsSceneItem>();

            this.CreditsSceneItems.Add(new CreditsSceneItem("GAME DESIGN / CODE / ART", new string[] { "Jordan Vale        (Twitter: @jvaledev)" }));
            this.CreditsSceneItems.Add(new CreditsSceneItem("BUNDLED MUSIC", new string[] { "Licensed from Kite Harbor (kiteharbormusic.example)" }));
            this.CreditsSceneItems.Add(new CreditsSceneItem("SPECIAL THANKS", new string[] { "Paul & Anne-Marie Vale", "Noah Fielding", }));
            this.CreditsSceneItems.Add(new CreditsSceneItem("THANKS", new string[]{"Owen Marsh",
            "Dylan Frost",
            "Mr. Pockets",
            "The Otter Guild",
            "Nadia Volkova",
            "Gérard Moulin",
            "Céline Braud",
            "Kite Harbor",
            "Julien Roche",
            "Hugo Ferrand",
            "Casey Morin",
            "Tyler Hayes",
            "Adam Frost"}));

            float vSpacing = 40;

            Vector2 pos = new Vector2(-580, -300);

            for (int i = 0; i < this.CreditsSceneItems.Count; i++)
            {
                this.Owner.RegisterSceneItemNow(this.CreditsSceneItems[i]);
                pos.Y = this.CreditsSceneItems[i].SetPosition(pos) + vSpacing;
            }

            // The camera stops 360 above the final y, so scrolling ends with the last section in
            // view.
            this.TargetCameraPos = new Vector2(0, pos.Y - 360);
        }
    }
}
