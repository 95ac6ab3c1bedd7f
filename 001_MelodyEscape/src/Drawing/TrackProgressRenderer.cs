/*
 * Pre-renders a song overview strip into TrackProgressRenderTarget. The strip shows one colored
 * band per intensity section across the song's full sample range, with small ticks where angel
 * jumps start. RenderSong binds the target, clears it to white, draws, and then restores the
 * default target. When the target reports lost content, OnContentLost sets a flag, and the next
 * UpdateContent call redraws from the music data and track passed to it. The constructor
 * subscribes to that event and creates the batches at once, so the render target has to exist by
 * then.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using MelodyEngine;
using MelodyReactor;
using MelodyEscape.Gameplay;
using MelodyHairStyle;

namespace MelodyEscape.Drawing
{
    public class TrackProgressRenderer
    {
        public bool contentWasLost = false;

        public GraphicsDevice GraphicsDevice { get; private set; }

        public SpriteBatch SpriteBatch { get; private set; }

        public Texture2D PixelTexture { get; set; }

        public PrimitiveBatch PrimitiveBatch { get; private set; }

        public bool IsRendered { get; private set; }

        public Point OutputSize { get; private set; }

        public MusicData MusicData { get; private set; }

        public TrackProgressRenderer(GraphicsDevice graphicsDevice)
        {
            GraphicsDevice = graphicsDevice;
            PixelTexture = MelodyEngine.Drawing.DrawingManager.PixelTexture;
            LoadContent();
        }

        public void LoadContent()
        {
            MRenderTargetsManager.TrackProgressRenderTarget.ContentLost += OnContentLost;
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            PrimitiveBatch = new PrimitiveBatch(MRenderTargetsManager.TrackProgressRenderTarget);
        }

        /// <summary>
        /// Redraws only once per content loss. The flag is cleared before rendering, so every loss
        /// triggers exactly one redraw.
        /// </summary>
        public void UpdateContent(MusicData musicData, Track track)
        {
            if (contentWasLost == true)
            {
                contentWasLost = false;
                RenderSong(musicData, track);
            }
        }

        public void OnContentLost(object sender, EventArgs e)
        {
            contentWasLost = true;
        }

        public void RenderSong(MusicData musicData, Track track)
        {
            MusicData = musicData;
            OutputSize = new Point(MRenderTargetsManager.TrackProgressRenderTarget.Width, MRenderTargetsManager.TrackProgressRenderTarget.Height);
            GraphicsDevice.SetRenderTarget(MRenderTargetsManager.TrackProgressRenderTarget);
            GraphicsDevice.Clear(Color.White);
            // Immediate mode draws each rectangle as it is submitted, so later sections and the
            // jump ticks paint over earlier ones in call order.
            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null);

            RenderLoudnessSections(track);

            SpriteBatch.End();
            GraphicsDevice.SetRenderTarget(null);
            IsRendered = true;
        }

        /// <summary>
        /// Sections start at Mellow, and each transition switches to its EndIntensityLevel, with
        /// boundaries at transition midpoints. For example, with 1,000,000 samples and a 500-pixel
        /// target the scale is 0.0005. A transition spanning 200,000-300,000 splits at 250,000, so
        /// the first band covers x 0-125, and the next band starts at sample 250,001 (x =
        /// floor(125.0005) = 125). The loop runs Transitions.Count + 1 times, and the last band
        /// ends at the final sample.
        /// </summary>
        private void RenderLoudnessSections(Track track)
        {
            int startSample = 0;
            double intensityDrawScale = (double)OutputSize.X / (double)MusicData.MusicInfo.TotalSamples;
            IntensityLevel currentLevel = IntensityLevel.Mellow;

            for (int i = 0; i <= track.Transitions.Count; i++)
            {
                int finalSample = MusicData.MusicInfo.TotalSamples - 1;
                if (i < track.Transitions.Count)
                {
                    finalSample = track.Transitions[i].Start + (track.Transitions[i].End - track.Transitions[i].Start) / 2;
                }

                Color intensityColor = Track.IntensityColors[(int)currentLevel];
                // Multiplying a Color by 1.5 scales every component, alpha included, clamped at
                // 255. Drawing through the NonPremultiplied blend state, that yields a brighter
                // band.
                Color spotlightColor = intensityColor * 1.5f;

                float xStart = (float)Math.Floor((double)startSample * intensityDrawScale);
                float xEnd = (float)Math.Ceiling(finalSample * intensityDrawScale);

                Vector2 pos = new Vector2(xStart, 0);
                Vector2 size = new Vector2(xEnd, OutputSize.Y) - pos;

                DrawFilledRectangle(pos, size, spotlightColor);

                if (i < track.Transitions.Count)
                {
                    currentLevel = track.Transitions[i].EndIntensityLevel;
                    startSample = finalSample + 1;
                }
            }

            // Each angel jump gets two 1×2-pixel marks at y 0 and y 4 in the brightened Mellow
            // color, at its start sample's x position.
            foreach (AngelJumpInfo jump in track.AngelJumps)
            {
                Vector2 pos = new Vector2((float)Math.Floor((double)jump.StartSampleID * intensityDrawScale), 0);
                Color intensityColor = Track.IntensityColors[(int)IntensityLevel.Mellow];
                Color tick1Color = intensityColor * 1.5f;

                DrawFilledRectangle(pos, new Vector2(1,2), tick1Color);
                DrawFilledRectangle(pos + new Vector2(0, 4), new Vector2(1,2), tick1Color);
            }
        }

        /// <summary>
        /// Draws one 2-pixel-tall band per filtered intensity section, using each section's own
        /// level. The end x value is turned into a width by subtracting the start.
        /// </summary>
        private void OldRenderLoudnessSections(Track track)
        {
            double intensityDrawScale = (double)OutputSize.X / (double)MusicData.MusicInfo.TotalSamples;
            for (int i = 0; i < MusicData.FilteredIntensitySections.Count; i++)
            {
                IntensitySection section = MusicData.FilteredIntensitySections[i];

                Color intensityColor = Track.IntensityColors[(int)section.IntensityLevel];
                Color spotlightColor = intensityColor * 1.5f;

                float xStart = (float)Math.Floor(section.Start * intensityDrawScale);
                float xEnd = (float)Math.Ceiling(section.End * intensityDrawScale);
                Vector2 pos = new Vector2(xStart, 0);
                Vector2 size = new Vector2(xEnd, 2);
                DrawFilledRectangle(pos, size - pos, spotlightColor);
            }
        }

        /// <summary>
        /// Draws PixelTexture with size as the scale vector. It is only valid between
        /// SpriteBatch.Begin and End, as inside RenderSong.
        /// </summary>
        public void DrawFilledRectangle(Vector2 position, Vector2 size, Color color)
        {
            SpriteBatch.Draw(PixelTexture, position, null, color, 0.0f, Vector2.Zero, size, SpriteEffects.None, 1.0f);
        }
    }
}
