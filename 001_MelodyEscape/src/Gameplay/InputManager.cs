/*
 * Routes per-frame input handling by game state: Update sends only the Gameplay state to the
 * gameplay handler, which polls the Space key through InputCore.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MelodyEngine.Input;

namespace MelodyEscape.Gameplay
{
    /// <summary>
    /// Class for handling and tracking player input.
    /// </summary>
    public class InputManager
    {
        #region Construction and Destruction
        /// <summary>
        /// Class constructor.
        /// </summary>
        public InputManager()
        {

        }
        #endregion
        #region Methods
        #region Public
        /// <summary>
        /// Updates the input manager.
        /// </summary>
        public void Update(float elapsedSeconds, GameState gameState)
        {
            // Only GameState.Gameplay has a case; every other state skips input handling for that
            // frame.
            switch (gameState)
            {
                case GameState.Gameplay:
                {
                    HandleGameplayInput(elapsedSeconds);
                } break;
            }
        }
        #endregion
        #region Private

        private void HandleGameplayInput(float elapsedSeconds)
        {
            InputCore.IsNewKeyPress(Keys.Space);
        }

        #endregion
        #endregion
    }
}
