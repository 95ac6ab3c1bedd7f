/*
 * Shows the shared Melody character from MGame.Instance inside a GUI item, placing it at the
 * item's position plus a fixed offset and fading it with the item. Load must run before Activate
 * or Update, because it is where Melody is assigned. Update cycles through three transition
 * animations, each time the switch counter fires, and tints the character with an obstacle colour.
 * Draw renders the hair, then draws the character at the GUI item's layer before restoring its own
 * layer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using MelodyEngine;
using MelodyEscape.Gameplay;

namespace MelodyEscape.Drawing.GUI
{
	public class GUIMelodyPreview : GUIItem
	{
		public Melody Melody;
		
		/// <summary>
		/// Added to the item's position, so an item at (100, 50) places the character at (340,
		/// 170).
		/// </summary>
		private Vector2 positionOffset = new Vector2(240, 120);
		
		IceCounter AnimationSwitchCounter = new IceCounter(180);
		/// <summary>
		/// Starts at 2 and steps 2 → 0 → 1 → 2 through (AnimMode + 1) % 3, choosing which
		/// transition plays next.
		/// </summary>
		private int AnimMode = 2;
		
		public GUIMelodyPreview()
		{
			Name = "MelodyPreview";
			IsConfirmable = false;
		}
		
		public override void Load(MelodyEngine.IceScene scene)
		{
			Melody = MGame.Instance.Melody;
			BoundingRectSize = new Vector2(500, 300);
			Idle();
			base.Load(scene);
		}
		
		public void Activate()
		{
			Melody.OwnerEntity.Visible = true;
			Melody.PlayAnim(Anim.Running);
			// Resets to mode 2 so the cycle restarts with running-to-walking, which follows the
			// Running animation just started.
			AnimMode = 2;
			Melody.Owner.Rotation = 0;
			AnimationSwitchCounter.Reset();
			UpdateCharacterColor(ObstacleType.LightOrbLeft);
		}
		
		public void UpdateCharacterColor(ObstacleType type)
		{
			// Jump maps to colour 0 and FrontDive to 3; every other type, including LightOrbLeft
			// and Wall, falls back to 2.
			int colorId = 2;
			switch(type) {
			case ObstacleType.Jump:
				colorId = 0;
				break;
			case ObstacleType.FrontDive:
				colorId = 3;
				break;
			}
			Color color = Track.ObstacleColors[colorId];
			Melody.SetCharacterColor(color, 0.05f);
		}
		
		public override void SetPosition(Vector2 position)
		{
			base.SetPosition(position);
			Melody.Owner.Position = position + positionOffset;
		}
		
		public void PlayAnimation(Anim anim, ObstacleType obstacleType)
		{
			Melody.PlayAnim(anim);
			UpdateCharacterColor(obstacleType);
		}
		
		public override void Update(float elapsed)
		{
			base.Update(elapsed);
			Melody.Owner.Position = Position + positionOffset;
			Melody.Owner.Opacity = Opacity;
			Melody.Owner.Scale = new Vector2(1);
			// A disabled item shows the character at half its opacity, so 1 becomes 0.5.
			if(!IsEnabled)
				Melody.Owner.Opacity /= 2;
			if(AnimationSwitchCounter.Decrement())
			{
				AnimationSwitchCounter.Reset();
				switch(AnimMode)
				{
				case 2:
					PlayAnimation(Anim.TransRunningWalking, ObstacleType.Jump);
					break;
				case 1:
					PlayAnimation(Anim.TransJoggingRunning, ObstacleType.Wall);
					break;
				case 0:
					PlayAnimation(Anim.TransWalkingJogging, ObstacleType.FrontDive);
					break;
				}
				AnimMode = (AnimMode + 1) % 3;
			}
			Melody.Owner.Update(elapsed);
			Melody.UpdateColors();
			Melody.UpdateHairStyle(elapsed);
		}
		
		public override void Draw(float elapsed)
		{
			Track.HairRenderer.RenderHairs();
			
			// Binds the back buffer so the character is drawn to the screen, whatever target hair
			// rendering left bound.
			MGame.Instance.GraphicsDevice.SetRenderTarget(null);
			// The layer is swapped only for this draw and then restored, so the character keeps
			// its own layer outside the menu.
			int oldLayer = Melody.Owner.Layer;
			Melody.Owner.Layer = Layer;
			Melody.Owner.Draw(1 / 60.0f);
			Melody.Owner.Layer = oldLayer;
			
			base.Draw(elapsed);
		}
	}
}
