using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MelodyHairStyle
{
    /// <summary>
    /// Melody Hair Style Renderer
    /// </summary>
    public class HairRenderer
    {
        /// <summary>
        /// Internal Stuff
        /// </summary>
        public GraphicsDevice GraphicsDevice;
        public SpriteBatch SpriteBatch;
        public Texture2D PixelTexture, HairTexture;
        public PrimitiveBatch PrimitiveBatch;
        public RenderTarget2D RenderTarget;
        BasicEffect basicEffect;
        RasterizerState rasterizerState;

        /// <summary>
        /// The current Hair Styles
        /// </summary>
        public Haircut HaircutFront, HaircutBack;

        /// <summary>
        /// Constructor
        /// </summary>
        public HairRenderer( GraphicsDevice graphicsDevice, RenderTarget2D renderTarget, Texture2D pixelTexture )
        {
            // RenderTarget must be assigned before LoadContent, because the projection there is
            // sized from its width and height.
            GraphicsDevice = graphicsDevice;
            RenderTarget = renderTarget;
            PixelTexture = pixelTexture;
            LoadContent();
        }

        /// <summary>
        /// Load Content
        /// </summary>
            void LoadContent()
            {
                //Potential Sprite Batch
                SpriteBatch = new SpriteBatch( GraphicsDevice );

                //Initialize our PrimitiveBatch with the renderTarget.
                PrimitiveBatch = new PrimitiveBatch(RenderTarget);
            
                //We'll use BasicEffect to render our primitives.
                basicEffect = new BasicEffect(GraphicsDevice);
                //We set the projection matrix to be an orthographic view the size of the renderTarget with the origin in the upper left corner.
                //This makes it easy to draw our primitives in screen coordinates. The world matrix defines our positions in the world. Identity means they are in screen coordinates.
                basicEffect.Projection = Matrix.CreateOrthographicOffCenter(0, RenderTarget.Width, RenderTarget.Height, 0, 0, 1);
                basicEffect.World = Matrix.Identity;
                //This enables texturing and vertex coloring.
                basicEffect.TextureEnabled = true;
                basicEffect.Texture = HairTexture;
                basicEffect.VertexColorEnabled = true;

                //Create a solid rasterizerState that culls clockwise faces.
                rasterizerState = new RasterizerState();
                rasterizerState.FillMode = FillMode.Solid;
                // Faces wound clockwise on screen are culled, so hair lock geometry has to be
                // built with the other winding or it will not appear.
                rasterizerState.CullMode = CullMode.CullClockwiseFace;

            }
        
        /// <summary>
        /// Load Hair Style
        /// </summary>
        public void LoadHairStyle( HairStyleData hairStyleData )
        {
            // HairTexture must be set before the definitions load, since LoadHairStyleDefinition
            // reads its size.
            HairTexture = hairStyleData.Texture;
            HaircutFront = LoadHairStyleDefinition(hairStyleData.FrontHairStyle);
            HaircutBack = LoadHairStyleDefinition(hairStyleData.BackHairStyle);
            HaircutFront.Texture = HairTexture;
            HaircutBack.Texture = HairTexture;
        }

        /// <summary>
        /// Load Hair Style Definition
        /// </summary>
        Haircut LoadHairStyleDefinition(HairStyleDefinition hairStyleDefinition)
        {
            // The full texture size is passed along with each lock's sprite area so the area can
            // be related to the whole texture.
            Vector2 sourceSize = new Vector2(HairTexture.Width, HairTexture.Height);
            Haircut haircut = new Haircut();
            haircut.Gravity = hairStyleDefinition.Gravity;
            haircut.StaticSpriteArea = hairStyleDefinition.StaticSpriteArea;
            foreach (HairLockDefinition hairStyle in hairStyleDefinition.HairLocks)
            {
                // Sprite area width becomes the lock's width and sprite area height its length.
                HairLock hairLock = new HairLock(hairStyle.TotalNodes, hairStyle.AnchorPosition, hairStyle.SpriteArea.Width, hairStyle.SpriteArea.Height);
                hairLock.SetTextureRect(new Vector2(hairStyle.SpriteArea.X, hairStyle.SpriteArea.Y), new Vector2(hairLock.Width, hairLock.Length), sourceSize);
                hairLock.ImpulseFactor = hairStyle.ImpulseFactor;
                hairLock.DirectionAngle = hairStyle.DirectionAngle;
                hairLock.GravityOverride = hairStyle.GravityOverride;
                haircut.HairLocks.Add(hairLock);
            }
            // FinalTouch runs before Offset, and a zero-time Update follows. That way the first
            // frame already has positioned nodes instead of waiting for UpdateHairs.
            haircut.FinalTouch();
            haircut.Offset(hairStyleDefinition.Offset);
            haircut.Update(0);
            return haircut;
        }

        /// <summary>
        /// Update Hair
        /// </summary>
        public void UpdateHairs(float elapsedTime, Vector2 impulse )
        {
            // The impulse is scaled down more vertically than horizontally. For example, (10, 10)
            // becomes about (3.0, 2.0).
            impulse.X /= 3.33f;
            impulse.Y /= 5f;
            // Impulse is applied before Update so this frame's step uses it. Front and back get
            // the same impulse.
            HaircutFront.SetImpulse(elapsedTime, impulse);
            HaircutBack.SetImpulse(elapsedTime, impulse);
            HaircutFront.Update( elapsedTime );
            HaircutBack.Update ( elapsedTime );
        }

        /// <summary>
        /// Render Hairs
        /// </summary>
        public void RenderHairs ()
        {
            GraphicsDevice.SetRenderTarget(RenderTarget);
            // The target is cleared to fully transparent so pixels without hair stay see-through
            // wherever the target is drawn later.
            GraphicsDevice.Clear(new Color(0, 0, 0, 0));

            // A static sprite area with zero width means this haircut has no static sprite, so the
            // draw is skipped.
            if (HaircutBack.StaticSpriteArea.Width != 0)
            {
                // The back sprite is drawn before the front one, and both before the simulated
                // locks, so the locks end up on top of them.
                SpriteBatch.Begin();
                SpriteBatch.Draw(HairTexture, HaircutBack.Position, HaircutBack.StaticSpriteArea, HaircutBack.Color);
                SpriteBatch.End();
            }

            if (HaircutFront.StaticSpriteArea.Width != 0)
            {
                SpriteBatch.Begin();
                SpriteBatch.Draw(HairTexture, HaircutFront.Position, HaircutFront.StaticSpriteArea, HaircutFront.Color);
                SpriteBatch.End();
            }

            //Configure GraphicsDevice for Alpha Blend and our Rasterizer.
            GraphicsDevice.RasterizerState = rasterizerState;
            GraphicsDevice.BlendState = BlendState.AlphaBlend;

            //Draw the hair: the back locks first, so the front locks cover them
            HaircutBack.DrawVolume(basicEffect);
            HaircutFront.DrawVolume(basicEffect);
        }

        /// <summary>
        /// Draw Filled Rectangle
        /// </summary>
        void DrawFilledRectangle(Vector2 position, Vector2 size, Color color)
        {
            // The size is used as the scale of the pixel texture, so the quad covers size.X by
            // size.Y pixels.
            SpriteBatch.Draw(PixelTexture, position, null, color, 0f, Vector2.Zero, size, SpriteEffects.None, 0);
            // The border is the fill color moved 10% toward white.
            Color borderColor = Color.Lerp(color, Color.White, 0.1f);
            float borderThickness = 1f;
            DrawLine(position, new Vector2(position.X + size.X, position.Y), borderThickness, borderColor);
            DrawLine(position, new Vector2(position.X, position.Y + size.Y - borderThickness), borderThickness, borderColor);
            DrawLine(new Vector2(position.X + size.X, position.Y), new Vector2(position.X + size.X, position.Y + size.Y - borderThickness), borderThickness, borderColor);
            DrawLine(new Vector2(position.X, position.Y + size.Y - borderThickness), new Vector2(position.X + size.X, position.Y + size.Y - borderThickness), borderThickness, borderColor);
        }

        /// <summary>
        /// Draw Line
        /// </summary>
        public void DrawLine(Vector2 start, Vector2 end, float size, Color color)
        {
            
        }

    }
}
