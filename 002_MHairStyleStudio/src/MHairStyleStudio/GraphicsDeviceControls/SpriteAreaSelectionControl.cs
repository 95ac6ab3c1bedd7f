/*
 * Renders a texture inside a scrollable WinForms graphics control and lets the user edit a
 * rectangular region of it by dragging four corner anchors. Draw lays out the texture, then draws
 * ParentTool.Rectangle, an optional pivot marker and the anchors on top, each offset by TopLeft so
 * they line up with texture pixels. UpdateVisibleRectangle seeds the anchors from a rectangle. The
 * mouse and key handlers then pick an anchor and move it through DisplaceAnchor, which keeps
 * opposite corners apart, moves the adjacent corners with it and writes the result back to
 * ParentTool.Rectangle. Mouse positions are compared directly with anchor coordinates, so callers
 * must pass them in that same texture-relative space.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Windows.Forms;
using MelodyEngine.Drawing;
using MelodyEngine;

namespace MHairStyleStudio.GraphicsDeviceControls
{
	class SpriteAreaSelectionControl : GraphicsDeviceControl
	{
		public SpriteAreaSelectionTool ParentTool;

		Texture2D _texture = null;
		public Texture2D Texture
		{
			get { return _texture; }
			// The setter also feeds the draw request, which is what the second pass of Draw
			// actually renders.
			set { _texture = value; _drawRequest.texture = value; }
		}

		bool _stretchTexture = false;
		public bool StretchTexture
		{
			get { return _stretchTexture; }
			set { _stretchTexture = value; }
		}

		SpriteBatch _spriteBatch = null;
		Texture2D _checkerTexture = null;
		Texture2D _crossTexture = null;

		/// <summary>
		/// Corner points in texture pixels: 0 top-left, 1 top-right, 2 bottom-left, 3 bottom-right.
		/// They stay at the origin until UpdateVisibleRectangle is called.
		/// </summary>
		Point[] anchors = new Point[4];

		/// <summary>
		/// Index of the anchor being dragged or nudged; set only by OnMouseDown.
		/// </summary>
		int? selectedAnchor = null;

		/// <summary>
		/// Index of the anchor under the cursor, recomputed on each OnMouseMove.
		/// </summary>
		int? highlightedAnchor = null;

		/// <summary>
		/// Screen position of the texture's top-left corner, refreshed on each Draw.
		/// </summary>
		public Vector2 TopLeft = Vector2.Zero;

		DrawRequest _drawRequest = new DrawRequest();

		protected override void Initialize()
		{
			_spriteBatch = new SpriteBatch(GraphicsDevice);
			_checkerTexture = MelodyModStudio.Instance.CheckerTexture;
			_crossTexture = MelodyModStudio.Instance.CrossTexture;
			_stretchTexture = false;
			this.VScroll = true;
			this.HScroll = true;
			this.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.IsInitialized = true;
		}

		protected override void WndProc(ref Message m)
		{
			// For these two message codes the control is invalidated so it repaints, and the
			// message still reaches the base handler.
			if (m.Msg == 0x114 || m.Msg == 0x115)
				Invalidate();

			base.WndProc(ref m);
		}

		/// <summary>
		/// Stretches the one-pixel texture to the segment's length and the given thickness, rotated
		/// by d.Angle() about its left end so the line begins exactly at start.
		/// </summary>
		public static void DrawLine(SpriteBatch spriteBatch, Vector2 start, Vector2 end, float size, Color color)
		{
			var d = end - start;
			float len = d.Length();
			var scale = new Vector2(len, size);

			var angle = d.Angle();

			spriteBatch.Draw(SceneManager.GetEmbeddedPixelMaterial().Texture, start, null, color,
				angle, new Vector2(0, 0), scale, SpriteEffects.None, 0);
		}

		/// <summary>
		/// The four bars stay inside the box: for position (10,10), size (5,3) and width 1, the
		/// bottom bar sits at y 12 and the right bar at x 14.
		/// </summary>
		public static void DrawRectangleOutline(SpriteBatch spriteBatch, Vector2 position, Vector2 size, float lineWidth, Color color)
		{
			var tex = SceneManager.GetEmbeddedPixelMaterial().Texture;

			// top
			spriteBatch.Draw(tex, position, null, color,
				0, new Vector2(0, 0), new Vector2(size.X, lineWidth), SpriteEffects.None, 0);

			// bottom
			spriteBatch.Draw(tex, position + new Vector2(0, size.Y - lineWidth), null, color,
				0, new Vector2(0, 0), new Vector2(size.X, lineWidth), SpriteEffects.None, 0);

			// left
			spriteBatch.Draw(tex, position, null, color,
				0, new Vector2(0, 0), new Vector2(lineWidth, size.Y), SpriteEffects.None, 0);

			// right
			spriteBatch.Draw(tex, position + new Vector2(size.X - lineWidth, 0), null, color,
				0, new Vector2(0, 0), new Vector2(lineWidth, size.Y), SpriteEffects.None, 0);
		}

		protected override void Draw()
		{
			GraphicsDevice.Clear(Color.CornflowerBlue);

			// LinearWrap lets the cross and checker textures tile when the source rectangle is
			// larger than the texture.
			_spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearWrap, null, null);

			// Cross pattern as background
			var crossRect = new Rectangle(0, 0, this.Width, this.Height);
			_spriteBatch.Draw(_crossTexture, crossRect, crossRect, Color.White);

			if (_texture == null)
			{
				// The batch is closed before returning so Begin and End stay paired.
				_spriteBatch.End();
				return;
			}

			var textureSourceRect = new Rectangle(0, 0, _texture.Width, _texture.Height);
			var textureDestRect = new Rectangle(0, 0, _texture.Width, _texture.Height);
			_drawRequest.scaleRatio = Vector2.One;
			this.AutoScrollMinSize = new System.Drawing.Size(_texture.Width, _texture.Height);

			// Where the viewport is larger on an axis, the offset becomes zero and the texture is
			// centred; otherwise scrolling shifts it. Example: viewport 100, texture 400,
			// AutoScrollPosition.X -120: offset -150+120=-30, position 50+30=80, left edge
			// 80-200=-120.
			var topLeftOffset = new Vector2(
				(GraphicsDevice.Viewport.Width - _texture.Width) / 2.0f,
				(GraphicsDevice.Viewport.Height - _texture.Height) / 2.0f);
			if (GraphicsDevice.Viewport.Width > _texture.Width)
				topLeftOffset.X = 0;
			if (GraphicsDevice.Viewport.Height > _texture.Height)
				topLeftOffset.Y = 0;

			var scrollOffset =
				new Vector2(AutoScrollPosition.X,
				AutoScrollPosition.Y);

			topLeftOffset.X -= scrollOffset.X;
			topLeftOffset.Y -= scrollOffset.Y;

			_drawRequest.position = new Vector2(GraphicsDevice.Viewport.Width / 2.0f, GraphicsDevice.Viewport.Height / 2.0f) - topLeftOffset;
			_drawRequest.pivot = new Vector2(_texture.Width / 2.0f, _texture.Height / 2.0f);

			textureDestRect.X = (int)(_drawRequest.position.X - _drawRequest.pivot.X);
			textureDestRect.Y = (int)(_drawRequest.position.Y - _drawRequest.pivot.Y);

			// Draw the checkered color to indicate non-alpha
			_spriteBatch.Draw(_checkerTexture, textureDestRect, textureSourceRect, new Color(64, 64, 92));

			_spriteBatch.End();
			// Restarting without the wrapping sampler so the real texture is not tiled.
			_spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

			// And now draw the actual texture with the source rectangle
			_spriteBatch.Draw(_drawRequest.texture, _drawRequest.position, _drawRequest.sourceRectangle, Color.White, 0,
				_drawRequest.pivot, _drawRequest.scaleRatio, (_drawRequest.hFlip ? SpriteEffects.FlipHorizontally : 0) | (_drawRequest.vFlip ? SpriteEffects.FlipVertically : 0), 0);

			// ParentTool must be set by now; its Rectangle is in texture pixels and is placed on
			// screen by adding TopLeft.
			var rectangle = ParentTool.Rectangle;

			var textureOffset = new Vector2(Texture.Width / 2.0f, Texture.Height / 2.0f);
			TopLeft = _drawRequest.position - textureOffset;
			DrawRectangleOutline(
				_spriteBatch,
				TopLeft + new Vector2(rectangle.X, rectangle.Y),
				new Vector2(rectangle.Width, rectangle.Height),
				1,
				new Color(0, 200, 255));

			// The pivot is stored relative to the selection's corner; origin (7,7) shifts the
			// marker so that point lands on the pivot.
			if (ParentTool.PivotPoint.HasValue)
			{
				var texPivot = MelodyModStudio.Instance.PivotTexture;
				var pv = ParentTool.PivotPoint.Value;
				_spriteBatch.Draw(
					texPivot,
					TopLeft + new Vector2(rectangle.X, rectangle.Y) + pv,
					null,
					new Color(255, 128, 255, 255),
					0,
					new Vector2(7, 7),
					1,
					SpriteEffects.None,
					0);
			}
			DrawAnchors(_spriteBatch, TopLeft);

			_spriteBatch.End();
		}

		void DrawAnchors(SpriteBatch spriteBatch, Vector2 topLeft)
		{
			var tex = SceneManager.GetEmbeddedPixelMaterial().Texture;
			const float size = 7;
			const float half = size / 2;

			// Selected colour overrides highlighted, which overrides the default blue. Each anchor
			// is a 7-pixel black square with a 6-pixel coloured square half a pixel inside it,
			// leaving a thin dark rim.
			for (int i = 0; i < 4; i++)
			{
				Color anchorColor = new Color(0, 200, 255);
				if (highlightedAnchor.HasValue && highlightedAnchor.Value == i)
					anchorColor = Color.Orange;

				if (selectedAnchor.HasValue && selectedAnchor.Value == i)
					anchorColor = new Color(255, 128, 255);

				spriteBatch.Draw(
					tex,
					topLeft + new Vector2(anchors[i].X - half, anchors[i].Y - half),
					null,
					new Color(0, 0, 0),
					0,
					Vector2.Zero,
					size,
					SpriteEffects.None,
					0);
				spriteBatch.Draw(
					tex,
					topLeft + new Vector2(anchors[i].X - half + 0.5f, anchors[i].Y - half + 0.5f),
					null,
					anchorColor,
					0,
					Vector2.Zero,
					size - 1,
					SpriteEffects.None,
					0);
			}
		}

		/// <summary>
		/// Right and Bottom are X+Width and Y+Height, so DisplaceAnchor rebuilding from anchors 0
		/// and 3 returns the same rectangle.
		/// </summary>
		public void UpdateVisibleRectangle(Rectangle rect)
		{
			anchors[0] = new Point(rect.Left, rect.Top);
			anchors[1] = new Point(rect.Right, rect.Top);
			anchors[2] = new Point(rect.Left, rect.Bottom);
			anchors[3] = new Point(rect.Right, rect.Bottom);
		}

		/// <summary>
		/// Hit box is 8 pixels square, centred on the anchor and slightly larger than the drawn
		/// square: anchor (20,30) gives X 16, Y 26.
		/// </summary>
		Rectangle GetAnchorBounds(int anchorID)
		{
			int size = 8;
			int half = size / 2;
			var point = anchors[anchorID];

			return new Rectangle() { X = point.X - half, Y = point.Y - half, Width = size, Height = size };
		}

		public void DisplaceAnchor(int i, Point displacement)
		{
			Point p = anchors[i];

			// .X holds the index of the corner sharing this anchor's X, .Y the one sharing its Y.
			// Starting at (i,i) makes the later writes harmless on an axis that is not moving.
			Point displaceAnchors = new Point(i, i);

			// Limiting points
			Point corner1 = Point.Zero;
			Point corner2 = new Point(Texture.Width, Texture.Height);

			// Setting a limit between the points (we don't want them to meet / cross)
			int limit = 2;

			// Left corners stop two pixels before anchors[1], right corners two past anchors[0];
			// vertically the same with anchors[2] and anchors[0]. Example: corners
			// (10,10),(50,10),(10,40),(50,40), moving 0 by (45,0): p.X 55 clamps to 48, and
			// anchors 0 and 2 both get X 48, width 2.
			if (displacement.X != 0)
			{
				if (i == 0 || i == 2)
				{
					displaceAnchors.X = i == 0 ? 2 : 0;
					corner2.X = anchors[1].X - limit;
				}
				else if (i == 1 || i == 3)
				{
					displaceAnchors.X = i == 1 ? 3 : 1;
					corner1.X = anchors[0].X + limit;
				}
			}

			if (displacement.Y != 0)
			{
				if (i == 0 || i == 1)
				{
					displaceAnchors.Y = i == 0 ? 1 : 0;
					corner2.Y = anchors[2].Y - limit;
				}
				else if (i == 2 || i == 3)
				{
					displaceAnchors.Y = i == 2 ? 3 : 2;
					corner1.Y = anchors[0].Y + limit;
				}
			}

			p.X += displacement.X;
			p.Y += displacement.Y;

			p.X = IceMath.Clamp(p.X, corner1.X, corner2.X);
			p.Y = IceMath.Clamp(p.Y, corner1.Y, corner2.Y);

			anchors[i] = p;
			anchors[displaceAnchors.X].X = p.X;
			anchors[displaceAnchors.Y].Y = p.Y;

			ParentTool.Rectangle = new Rectangle(anchors[0].X, anchors[0].Y, anchors[3].X - anchors[0].X, anchors[3].Y - anchors[0].Y);
			ParentTool.RefreshPropertyGrid();
		}

		public void OnMouseMove(Vector2 mousePos, bool isMouseDown)
		{
			// When hit boxes overlap, the first anchor in index order wins.
			highlightedAnchor = null;
			Point point = new Point((int)mousePos.X, (int)mousePos.Y);
			for (int i = 0; i < 4; i++)
			{
				if (IceMath.IsPointInsideRectangle(point, GetAnchorBounds(i)))
				{
					highlightedAnchor = i;
					break;
				}
			}


			if (isMouseDown && selectedAnchor.HasValue)
			{
				int anchor = selectedAnchor.Value;
				var clientPoint = anchors[anchor];

				// Clamping the cursor keeps drags inside the texture; DisplaceAnchor then applies
				// the separation limits. A zero displacement skips the update.
				point.X = IceMath.Clamp(point.X, 0, Texture.Width);
				point.Y = IceMath.Clamp(point.Y, 0, Texture.Height);

				Point displacement = new Point(
					point.X - clientPoint.X,
					point.Y - clientPoint.Y);

				if (displacement.X != 0 || displacement.Y != 0)
					DisplaceAnchor(anchor, displacement);
			}
		}

		public void OnMouseDown(Vector2 mousePos)
		{
			selectedAnchor = null;

			Point point = new Point((int)mousePos.X, (int)mousePos.Y);
			for (int i = 0; i < 4; i++)
			{
				if (IceMath.IsPointInsideRectangle(point, GetAnchorBounds(i)))
				{
					selectedAnchor = i;
					break;
				}
			}

			// A click missing every anchor moves an existing pivot to the clicked point, relative
			// to the rectangle's corner as Draw expects; no pivot is created when none exists.
			if (!selectedAnchor.HasValue)
			{
				if (ParentTool.PivotPoint.HasValue)
				{
					Vector2 vecPoint = new Vector2(point.X, point.Y);
					Vector2 vecTopLeft = new Vector2(ParentTool.Rectangle.X, ParentTool.Rectangle.Y);
					ParentTool.PivotPoint = vecPoint - vecTopLeft;
					ParentTool.RefreshPropertyGrid();
				}
			}

			// Focus gives this control keyboard input.
			this.Focus();
		}

		public void OnKeyDown(Keys key, bool isShiftModifier)
		{
			// Shift nudges by 10 pixels, otherwise 1, one axis per key. Other keys leave the
			// displacement zero, yet a selected anchor still goes through DisplaceAnchor, which
			// re-clamps it and rewrites ParentTool.Rectangle.
			int displacementAmount = isShiftModifier ? 10 : 1;
			Point displacement = Point.Zero;

			if (key == Keys.Up)
				displacement.Y = -displacementAmount;
			else if (key == Keys.Down)
				displacement.Y = +displacementAmount;
			else if (key == Keys.Left)
				displacement.X = -displacementAmount;
			else if (key == Keys.Right)
				displacement.X = +displacementAmount;

			if (selectedAnchor.HasValue)
				DisplaceAnchor(selectedAnchor.Value, displacement);
		}

	}
}
