/*
 * Draws three kinds of track geometry with a BasicEffect and raw indexed triangle lists: obstacle
 * quads with sprite-batched outline strokes, terrain strips with a second textured border strip,
 * and a smoothed trail built from a shifting array of slices. Every buffer stores quads as four
 * vertices and shares one index pattern, so each batch of N vertices draws N/2 triangles.
 * RenderTrails sets the effect's World and Projection and the sprite matrix, and Render never sets
 * them, so obstacles and terrain use whatever the most recent RenderTrails call left there.
 * Callers feed the trail through AddNewTrailSlice or UpdateLastTrailSlice before RenderTrails
 * turns the slices into vertices.
 */
using System.Collections.Generic;
using MelodyEngine;
using MelodyEngine.Drawing;
using MelodyEscape.Gameplay;
using MelodyReactor;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace MelodyEscape.Drawing {
    /// <summary>
    /// Class to render obstacles
    /// </summary>
    public class ObstaclesRenderer {

        /// <summary>
        /// Vertex buffer size allocation
        /// </summary>
        private const int OBS_VERTICE_BUFFER_SIZE = 5000;

        /// <summary>
        /// Vertex buffer size allocation
        /// </summary>
        private const int TERRAIN_VERTICE_BUFFER_SIZE = 512;

        /// <summary>
        /// Vertex buffer size allocation
        /// </summary>
        private const int TRAIL_VERTICE_BUFFER_SIZE = 800;

        /// <summary>
        /// Length of the trail slice array: index 0 is the oldest slice and the last index is the
        /// newest.
        /// </summary>
        public const int TRAIL_SLICES_COUNT = 40;

        public const byte VH_OBSTACLE_FILL_OPACITY = 254;

        /// <summary>
        /// Divisor that turns a world X into a border U coordinate, so with the wrapping sampler
        /// the border texture repeats every 1024 world units.
        /// </summary>
        public const float BORDER_TEX_WIDTH = 1024;
        public const float BORDER_TEX_HEIGHT = 64;

        private static float terrainBorderSize = 4;
        private static Color borderColor = Color.White;
        static Vector2 topBorderOffset = new Vector2(0, terrainBorderSize - 2);
        static Vector2 bottomBorderOffset = new Vector2(0, -terrainBorderSize + 3);

        public GraphicsDevice GraphicsDevice;
        public Texture2D PixelTexture;
        public Texture2D TrailTextureFill;
        public Texture2D DefaultBorderTexture;
        private Matrix worldMatrix = Matrix.Identity;
        /// <summary>
        /// Still (0,0) when the constructor runs LoadContent, because it can only be set after
        /// construction.
        /// </summary>
        public Point OutputSize;
        public Vector2 OutputSizeRatio;
        /// <summary>
        /// ObstaclesVertices, ObstaclesBorders and ObstaclesColors are parallel arrays filled at
        /// the same slot for every obstacle vertex.
        /// </summary>
        public VertexPositionColorTexture[] ObstaclesVertices = new VertexPositionColorTexture[OBS_VERTICE_BUFFER_SIZE];
        /// <summary>
        /// Bit flags per vertex; only the first vertex of each quad is read, where bit 1 adds the
        /// left edge stroke and bit 2 the right edge stroke.
        /// </summary>
        public int[] ObstaclesBorders = new int[OBS_VERTICE_BUFFER_SIZE];
        /// <summary>
        /// Outline colour per vertex, copied from the first vertex of each source quad.
        /// </summary>
        public Color[] ObstaclesColors = new Color[OBS_VERTICE_BUFFER_SIZE];
        /// <summary>
        /// TerrainVertices and TerrainBorderVertices are filled slot for slot and drawn with the
        /// same index list.
        /// </summary>
        public VertexPositionColorTexture[] TerrainVertices = new VertexPositionColorTexture[TERRAIN_VERTICE_BUFFER_SIZE];
        public VertexPositionColorTexture[] TerrainBorderVertices = new VertexPositionColorTexture[TERRAIN_VERTICE_BUFFER_SIZE];
        public TrailSlice[] TrailSlicesArray = new TrailSlice[TRAIL_SLICES_COUNT];
        public VertexPositionColorTexture[] TrailVertices = new VertexPositionColorTexture[TRAIL_VERTICE_BUFFER_SIZE];
        public Track Track;
        public MusicData MusicData;
        /// <summary>
        /// X position that decides outline colour: quads whose first edge ends at or before FillPos
        /// + 10 get coloured, all others stay black and are skipped.
        /// </summary>
        public float FillPos;
        private Color baseLineColor = Color.Black;
        /// <summary>
        /// StartSampleIDs already emitted this frame, so an obstacle reached from several track
        /// pieces is written only once.
        /// </summary>
        private List<int> obstaclesRendered = new List<int>();
        /// <summary>
        /// Width in X behind the fill threshold over which an outline blends from the vertex colour
        /// into the obstacle colour.
        /// </summary>
        private float fillFadeWidth = 128;
        /// <summary>
        /// The Last values hold the vertices drawn in the latest Render call, and the Max values
        /// hold the highest count seen so far.
        /// </summary>
        public int MaxObstacleVerticesCount = 0;
        public int LastObstacleVerticesCount = 0;
        public int MaxTerrainVerticesCount = 0;
        public int LastTerrainVerticesCount = 0;
        /// <summary>
        /// Accumulate the vertices drawn across all flushes within one Render call.
        /// </summary>
        public int obstaclesVerticesTempCounter = 0;
        public int terrainVerticesTempCounter = 0;
        /// <summary>
        /// Pending vertex counts. Each flush draws this many vertices and then resets it to zero.
        /// </summary>
        private int terrainVerticesToRender = 0;
        private int obstaclesVerticesToRender = 0;
        private int trailVerticesToRender = 0;
        private short[] obstaclesTriangleListIndices;
        private short[] terrainTriangleListIndices;
        private short[] trailTriangleListIndices;
        private BasicEffect basicEffect;
        /// <summary>
        /// Saved by RenderTrails and used as the transform when FlushObstaclesVertices begins its
        /// sprite batch.
        /// </summary>
        private Matrix spriteMatrix;
        private RasterizerState rasterizerState;
        private SamplerState borderSamplerState;

        public Vector2 TrailTextureSize;
        /// <summary>
        /// When true, Render skips obstacles entirely. RenderTrails sets it back to false at the
        /// end of every call.
        /// </summary>
        public bool AntiAliasingShaderOnObstacles = false;

        /// <summary>
        /// Scratch lists that UpdateTrailVertices clears and refills on each call.
        /// </summary>
        private List<Vector2> topPoints = new List<Vector2>();
        private List<Vector2> bottomPoints = new List<Vector2>();
        private List<Color> colorPoints = new List<Color>();
        private List<Color> smoothedColorPoints = new List<Color>();

        /// <summary>
        /// LoadContent runs right away, so the global materials and the track scene must already
        /// exist when this is constructed.
        /// </summary>
        public ObstaclesRenderer(GraphicsDevice graphicsDevice) {
            GraphicsDevice = graphicsDevice;
            LoadContent();
        }

        /// <summary>
        /// Looks textures up by material name, builds the effect and the two pipeline states, then
        /// builds the index lists. A name that is not found leaves its texture field unchanged.
        /// </summary>
        public void LoadContent() {
            var scene = SceneManager.GlobalDataHolder;
            foreach (var item in scene.Materials) {
                if (item.Name == "Pixel") {
                    PixelTexture = item.Texture;
                }
                else if (item.Name == "MelodyTrailFill") {
                    TrailTextureFill = item.Texture;
                }                
            }
            DefaultBorderTexture = MGame.Instance.TrackScene.GetMaterial("GrassBorder").Texture;
            basicEffect = new BasicEffect(GraphicsDevice);
            // RenderTrails replaces this projection every time it runs.
            basicEffect.Projection = Matrix.CreateOrthographicOffCenter(0, OutputSize.X, OutputSize.Y, 0, 0, 1);
            basicEffect.TextureEnabled = true;
            basicEffect.Texture = PixelTexture;
            basicEffect.VertexColorEnabled = true;
            basicEffect.LightingEnabled = false;
            rasterizerState = new RasterizerState();
            rasterizerState.MultiSampleAntiAlias = true;
            rasterizerState.FillMode = Microsoft.Xna.Framework.Graphics.FillMode.Solid;
            // Culling is off so each triangle is drawn whatever its winding.
            rasterizerState.CullMode = Microsoft.Xna.Framework.Graphics.CullMode.None;
            // Border sampler: U wraps so that the X/1024 coordinates tile along the terrain, while
            // V is clamped so the strip does not repeat vertically.
            borderSamplerState = new SamplerState();
            borderSamplerState.AddressU = TextureAddressMode.Wrap;
            borderSamplerState.AddressV = TextureAddressMode.Clamp;
            borderSamplerState.AddressW = TextureAddressMode.Clamp;
            borderSamplerState.Filter = TextureFilter.Linear;
            borderSamplerState.MaxAnisotropy = 4;
            borderSamplerState.MaxMipLevel = 0;
            borderSamplerState.MipMapLevelOfDetailBias = 0;

            InitializeTriangleList();
        }


        /// <summary>
        /// Also presets every vertex colour, black for obstacles and terrain and white for the
        /// trail, because GetTriangleListForVertices writes colours as a side effect.
        /// </summary>
        private void InitializeTriangleList() {
            obstaclesTriangleListIndices = GetTriangleListForVertices(ObstaclesVertices, Color.Black);
            terrainTriangleListIndices = GetTriangleListForVertices(TerrainVertices, Color.Black);
            trailTriangleListIndices = GetTriangleListForVertices(TrailVertices, Color.White);
        }

        /// <summary>
        /// Builds 6 indices for every 4 vertices, forming two triangles (0,1,2) and (2,1,3) per
        /// quad, so vertices 0 and 2 are one long edge and 1 and 3 the opposite edge. The vertex
        /// length must be a multiple of 4, which 5000, 512 and 800 all are.
        /// </summary>
        private short[] GetTriangleListForVertices(VertexPositionColorTexture[] vertices, Color initColor) {
            for (int i = 0; i < vertices.Length; i++) {
                vertices[i].Color = initColor;
            }
            // Index count is 1.5 times the vertex count, for example 512 vertices give 768
            // indices, which is 128 quads.
            short[] triangleListIndices = new short[vertices.Length + (vertices.Length / 2)];
            int counter = 0;
            for (int i = 0; i < triangleListIndices.Length; i += 6) {
                // Converts the index position to the quad's first vertex: i = 6 gives counter 4,
                // so that quad's indices are 4,5,6,6,5,7.
                counter = (i * 2) / 3;
                //0, 1, 2,
                //2, 1, 3,
                triangleListIndices[0 + i] = (short)(counter);
                triangleListIndices[1 + i] = (short)(1 + counter);
                triangleListIndices[2 + i] = (short)(2 + counter);
                triangleListIndices[3 + i] = (short)(2 + counter);
                triangleListIndices[4 + i] = (short)(1 + counter);
                triangleListIndices[5 + i] = (short)(3 + counter);
            }
            return triangleListIndices;
        }

        /// <summary>
        /// Ends any open sprite batch because raw primitives follow, then sets the effect
        /// transforms that Render and FlushObstaclesVertices also depend on, rebuilds the trail
        /// vertices and draws them.
        /// </summary>
        public void RenderTrails(Track track, MusicData musicData, Matrix matrix) {
            //end our sprite batch.
            if (DrawingManager.DrawingLayerTypeInUse.HasValue) {
                DrawingManager.EndSpriteBatch();
            }
            MusicData = musicData;
            Track = track;

            Rectangle viewPort = new Rectangle();
            viewPort.X = viewPort.Y = 0;
            viewPort.Width = MGame.Instance.NativeResolution.X;
            viewPort.Height = MGame.Instance.NativeResolution.Y;
            // World comes from the first active camera of the active scene, so the trail and the
            // later obstacle and terrain draws move with that camera.
            this.basicEffect.World = SceneManager.ActiveScene.ActiveCameras[0].GetMatrix(Vector3.One,false);
            this.spriteMatrix = matrix;
            // Bottom and Top are swapped, so y = 0 maps to the top of the screen and y grows
            // downward, as in sprite batch coordinates.
            Matrix projectionMatrix = Matrix.CreateOrthographicOffCenter(viewPort.Left, viewPort.Right, viewPort.Bottom, viewPort.Top, 0, 1);
            Matrix offset = Matrix.CreateTranslation(-0.5f, -0.5f, 0);
            // With XNA row vectors the translation applies before the projection, which shifts all
            // geometry half a pixel up and left.
            basicEffect.Projection = offset * projectionMatrix;

            //let's prepare our trail slices vertices
            UpdateTrailVertices();

            DrawTrailVertices();

            // Obstacles must be opted out again before each Render call; otherwise the next Render
            // draws them.
            AntiAliasingShaderOnObstacles = false;
        }

        /// <summary>
        /// Draws obstacles first and terrain second, so terrain covers obstacles where they
        /// overlap. Geometry beyond a buffer's capacity is drawn in several flushes, and the temp
        /// counters sum all of them for the Last and Max statistics.
        /// </summary>
        public void Render(Track track, MusicData musicData, Matrix matrix) {
            //end our sprite batch.
            if (DrawingManager.DrawingLayerTypeInUse.HasValue) {
                DrawingManager.EndSpriteBatch();
            }
            //intialize
            MusicData = musicData;
            Track = track;
            // Reset before the updates because every flush adds to these counters.
            obstaclesVerticesTempCounter = 0;
            terrainVerticesTempCounter = 0;
            if (!AntiAliasingShaderOnObstacles) {
                UpdateObstaclesVertices();
                // Draws whatever is left after any flushes that happened while the buffer was
                // being filled.
                if (obstaclesVerticesToRender > 0) {
                    FlushObstaclesVertices();
                }
                LastObstacleVerticesCount = obstaclesVerticesTempCounter;
                MaxObstacleVerticesCount = System.Math.Max(LastObstacleVerticesCount, MaxObstacleVerticesCount);
            }

            UpdateTerrainVertices();
            if (terrainVerticesToRender > 0) {
                FlushTerrainVertices();
            }
            LastTerrainVerticesCount = terrainVerticesTempCounter;
            MaxTerrainVerticesCount = System.Math.Max(LastTerrainVerticesCount, MaxTerrainVerticesCount);
        }

        /// <summary>
        /// Stretches PixelTexture into a bar that is as long as the segment and `size` thick,
        /// rotated to the segment's angle. The origin (0, 0.5) sets the bar's pivot at the start
        /// point and halfway across the texture's height. From (0,0) to (30,40) the bar is 50 long.
        /// It must be called inside an open sprite batch.
        /// </summary>
        void DrawLine(Vector2 start, Vector2 end, float size, Color color) {
            Vector2 edge = end - start;
            // calculate angle to rotate line
            float width = edge.Length();
            var scale = new Vector2(width, size);
            float angle = edge.Angle();
            DrawingManager.SpriteBatch.Draw(PixelTexture, start, null, color, angle, new Vector2(0, 0.5f), scale, SpriteEffects.None, 0);
        }
        /// <summary>
        /// Copies the track's quads, four track vertices each, from DrawFromTrackV through
        /// DrawToTrackV inclusive into the terrain buffers. It drops or trims quads outside the
        /// visible X range, stretches the lower vertices down to below the camera, and writes a
        /// matching border vertex for each.
        /// </summary>
        void UpdateTerrainVertices() {
            var camera = MGame.Instance.TrackScene.ActiveCameras[0];
            // Visible height in world units, from which camBottom is taken. For example, native
            // height 1080 at zoom 2 gives 540, and with the camera at Y 100 camBottom becomes 100
            // + 270 + 10 = 380.
            var viewportHeight = MGame.Instance.NativeResolution.Y / camera.Zoom.Y;
            var camBottom = camera.PositionY + viewportHeight / 2 + 10;
            var fromTrackID = Track.DrawFromTrackID;
            var toTrackID = Track.DrawToTrackID;
            // The visible X range runs from the left of the first drawn piece to the right of the
            // last drawn piece.
            var minTerrainX = Track.TrackPieces[fromTrackID].TopLeft.X;
            var maxTerrainX = Track.TrackPieces[toTrackID].TopRight.X;
            var startV = Track.DrawFromTrackV;
            var endV = Track.DrawToTrackV;
            terrainVerticesToRender = 0;

            Vector3 topLeft = Vector3.One;
            Vector3 topRight = Vector3.One;
            float border = 20; // will allow rendering terrains that is just 20 pixels off screen, so we don't get clipping
            float texWidth = BORDER_TEX_WIDTH;
            // With hair simulation on, the border texture is the hair render target and white
            // leaves it untinted. Otherwise the default border texture is tinted with the ground
            // colour.
            Color borderNormalColor = MGame.Instance.Settings.EnableHairsSimulation ? Color.White : Track.GroundColor;
			// When true, border V coordinates are fixed per vertex instead of being taken from the
			// track's border vertices.
			bool correctBorderPos = !MGame.Instance.Settings.EnableHairsSimulation; //using manual position
            for (int i = startV; i <= endV; i++) {
                // Flushes when four more vertices would reach capacity. Counts move in steps of 4,
                // so a flush happens at 508 and the last quad slot of the 512 is never filled.
                if (terrainVerticesToRender + 4 >= TerrainVertices.Length) {
                    FlushTerrainVertices();
                }
                topLeft = Track.TrackVertices[i * 4].Position;
                topRight = Track.TrackVertices[i * 4 + 2].Position;
                bool clipTopLeft = false;
                bool clipTopRight = false;
                // The first and last quads of the track are never skipped or trimmed.
                if (i > 0 && i < Track.TrackVertices.Count / 4 - 1) {
                    //we should clip terrain while it is off screen so we don't have problems with hair (because it will be extremes when terrain invisible) 
                    if (topRight.X < minTerrainX - border) {
                        continue; //skip rendering completely
                    }
                    // Only quads wider than the 20-unit margin are trimmed. For example, with
                    // minTerrainX 0, a quad from -500 to 100 has its left side moved to -20.
                    if (topLeft.X < minTerrainX - border && topRight.X - topLeft.X > border) {
                        topLeft.X = minTerrainX - border;
                        clipTopLeft = true;
                    }
                    //we need some tollerance here because otherwise terrain will pop out when in screen (and it does for this game scale,
                    //maybe we could limit this to camera zoom not to change this)
                    if (topLeft.X > maxTerrainX + border) {
                        continue; //skip rendering completely
                    }
                    if (topRight.X > maxTerrainX + border && topRight.X - topLeft.X > border) {
                        topRight.X = maxTerrainX + border;
                        clipTopRight = true;
                    }
                }

                // For each j, 0 and 1 are the left side and 2 and 3 the right side, matching how
                // the trim flags are applied below.
                for (int j = 0; j < 4; j++) {
                    int k = i * 4 + j;
                    Vector3 pos = Track.TrackVertices[k].Position;
                    Vector3 posBorder = Track.TrackBorderVertices[k].Position;
                    if (clipTopLeft && j <= 1) {
                        pos.X = topLeft.X;
                        posBorder.X = topLeft.X;
                    }
                    else if (clipTopRight && j >= 2) {
                        pos.X = topRight.X;
                        posBorder.X = topRight.X;
                    }

                    // Only the Y assignment depends on this condition, which pushes the lower
                    // vertices (1 and 3) down to camBottom. The indented lines after it run for
                    // all four vertices.
                    if (j == 1 || j == 3)
                        pos.Y = camBottom;
                        TerrainVertices[terrainVerticesToRender].Position = pos;
                        TerrainVertices[terrainVerticesToRender].TextureCoordinate.X = Track.TrackVertices[k].TextureCoordinate.X;
                        TerrainVertices[terrainVerticesToRender].TextureCoordinate.Y = Track.TrackVertices[k].TextureCoordinate.Y;
                        TerrainVertices[terrainVerticesToRender].Color = Track.GroundColor;
                        // Border vertices keep the track's border Y and are not stretched to
                        // camBottom.
                        TerrainBorderVertices[terrainVerticesToRender].Position = posBorder;
                        // U is the world X divided by 1024, so x = 1536 gives U = 1.5, which the
                        // wrapping sampler folds back into the texture.
                        TerrainBorderVertices[terrainVerticesToRender].TextureCoordinate.X = posBorder.X / BORDER_TEX_WIDTH;
						if (correctBorderPos) {
							// Upper vertices (0 and 2) sample V = 0.98 and lower ones V = 0.02,
							// slightly inside the clamped edges.
							TerrainBorderVertices[terrainVerticesToRender].TextureCoordinate.Y = j == 0 || j == 2 ? 0.98f : 0.02f;
						} else {
							TerrainBorderVertices[terrainVerticesToRender].TextureCoordinate.Y = Track.TrackBorderVertices[k].TextureCoordinate.Y;
						}
                        TerrainBorderVertices[terrainVerticesToRender].Color = borderNormalColor;
                        terrainVerticesToRender++;
                }
            }
        }
        /// <summary>
        /// Draws the pending terrain in two passes using the same index list. The first is an
        /// untextured fill in the vertex ground colour. The second textured border pass runs only
        /// when the hair render target exists, even if the default border texture would be the one
        /// used.
        /// </summary>
        void FlushTerrainVertices() {
            if (terrainVerticesToRender > 0) {
                terrainVerticesTempCounter += terrainVerticesToRender;
                GraphicsDevice.RasterizerState = rasterizerState;
                GraphicsDevice.SamplerStates[0] = SamplerState.PointClamp;
                GraphicsDevice.BlendState = BlendState.AlphaBlend;
                // The fill uses vertex colours only. TextureEnabled stays false afterwards unless
                // the border pass runs, and FlushObstaclesVertices does not set this flag itself.
                basicEffect.TextureEnabled = false;
                foreach (var pass in this.basicEffect.CurrentTechnique.Passes) {
                    pass.Apply();
                    this.GraphicsDevice.DrawUserIndexedPrimitives(
                            PrimitiveType.TriangleList,
                            TerrainVertices,
                            0,
                            terrainVerticesToRender,
                            terrainTriangleListIndices,
                            0,
                            terrainVerticesToRender / 2);
                }
                if (MRenderTargetsManager.HairRendererRenderTarget != null) {
                    GraphicsDevice.SamplerStates[0] = borderSamplerState;
                    basicEffect.TextureEnabled = true;
                    // Chooses the hair render target or the default border texture, following the
                    // same setting that chose the border vertex colour.
                    basicEffect.Texture = MGame.Instance.Settings.EnableHairsSimulation ? MRenderTargetsManager.HairRendererRenderTarget : DefaultBorderTexture;
                    foreach (var pass in this.basicEffect.CurrentTechnique.Passes) {
                        pass.Apply();
                        this.GraphicsDevice.DrawUserIndexedPrimitives(
                               PrimitiveType.TriangleList,
                                TerrainBorderVertices,
                                0,
                                terrainVerticesToRender,
                                terrainTriangleListIndices,
                                0,
                                terrainVerticesToRender / 2);
                    }
                }
                terrainVerticesToRender = 0;
            }
        }
        /// <summary>
        /// Walks the pieces from DrawFromTrackID up to but not including DrawToTrackID, which
        /// differs from the inclusive terrain loop. For each obstacle not yet emitted, it copies
        /// the quads stored on the piece at the obstacle's StartSampleID, dropping quads outside
        /// the visible X range.
        /// </summary>
        private void UpdateObstaclesVertices() {
            int startID = Track.DrawFromTrackID;
            int endID = Track.DrawToTrackID;

            obstaclesVerticesToRender = 0;
            if (obstaclesRendered.Count > 0) {
                obstaclesRendered.Clear();
            }
            float viewMinX = Track.TrackPieces[startID].TopLeft.X;
            float viewMaxX = Track.TrackPieces[endID].TopRight.X;
            for (int i = startID; i < endID; i++) {
                TrackPiece piece = Track.TrackPieces[i];
                ObstactleVertexPositionTexturColor[] verticesArray = null;

                // A linear Contains over this frame's obstacle IDs.
                if (piece.Obstacle != null && !obstaclesRendered.Contains(piece.Obstacle.StartSampleID)) {
                    obstaclesRendered.Add(piece.Obstacle.StartSampleID);
                    verticesArray = Track.TrackPieces[piece.Obstacle.StartSampleID].ObstacleVertices;

                    //save last one
                    Color currColor = Track.GroundColor;
                    Color currColorVertex = Track.GroundColor;
                    // A disabled obstacle fades its fill alpha as its counter progresses, for
                    // example a progress of 0.5 gives 255 - 75 = 180. The counter is decremented
                    // here, so each call to this method advances the fade by one step.
                    if (!piece.Obstacle.Enabled) {
                        currColorVertex.A = (byte)(255 - piece.Obstacle.DisableCounter.GetLerpProgress() * 150);
                        if (piece.Obstacle.DisableCounter.CurrentValue > 0) {
                            piece.Obstacle.DisableCounter.Decrement();
                        }
                    }
                    if (verticesArray != null) {
                        for (int j = 0; j < verticesArray.Length; j++) {
                            // Flushes mid-obstacle when full. Vertices are added or skipped four
                            // at a time, so a flush falls between quads.
                            if (obstaclesVerticesToRender >= ObstaclesVertices.Length) {
                                FlushObstaclesVertices();
                            }

                            // Drops the quad when the far ends of both of its edges are left of
                            // the view, or, in the next test, when the near ends of both edges are
                            // right of it.
                            if ((j % 4 == 0) && verticesArray[j + 1].Position.X < viewMinX && verticesArray[j + 3].Position.X < viewMinX) {
                                // Together with the loop's own increment, this skips all four
                                // vertices of the quad.
                                j += 3;
                                continue;
                            }
                            else if ((j % 4 == 0) && verticesArray[j].Position.X > viewMaxX && verticesArray[j + 2].Position.X > viewMaxX) {
                                j += 3;
                                continue;
                            }

                            ObstaclesVertices[obstaclesVerticesToRender].Position.X = verticesArray[j].Position.X;
                            ObstaclesVertices[obstaclesVerticesToRender].Position.Y = verticesArray[j].Position.Y;
                            ObstaclesVertices[obstaclesVerticesToRender].TextureCoordinate.X = verticesArray[j].TextureCoordinate.X;
                            ObstaclesVertices[obstaclesVerticesToRender].TextureCoordinate.Y = verticesArray[j].TextureCoordinate.Y;

                            // The colour of each quad's first vertex becomes the outline colour
                            // for all four of its slots.
                            if (j % 4 == 0) currColor = verticesArray[j].Color;

                            // The fill always takes the ground colour, with the fade alpha when
                            // disabled. The obstacle's own colour only reaches the outlines.
                            ObstaclesVertices[obstaclesVerticesToRender].Color = currColorVertex;

                            ObstaclesColors[obstaclesVerticesToRender] = currColor;
                            ObstaclesBorders[obstaclesVerticesToRender] = verticesArray[j].Border;
                            obstaclesVerticesToRender++;
                            
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the pending obstacle fill with non-premultiplied blending, then begins a sprite
        /// batch with the saved sprite matrix and strokes the outline of each fully opaque quad. It
        /// ends that batch and clears the pending count.
        /// </summary>
        void FlushObstaclesVertices() {
            if (obstaclesVerticesToRender == 0) return;
            obstaclesVerticesTempCounter += obstaclesVerticesToRender;
            basicEffect.Texture = PixelTexture;
            GraphicsDevice.RasterizerState = rasterizerState;
			GraphicsDevice.SamplerStates[0] = SamplerState.PointClamp;
            GraphicsDevice.BlendState = BlendState.NonPremultiplied;
            foreach (var pass in this.basicEffect.CurrentTechnique.Passes) {
                pass.Apply();
                this.GraphicsDevice.DrawUserIndexedPrimitives(
                        PrimitiveType.TriangleList,
                        ObstaclesVertices,
                        0,
                        obstaclesVerticesToRender,
                        obstaclesTriangleListIndices,
                        0, 
                        obstaclesVerticesToRender / 2);
            }
            
            DrawingManager.BeginSpriteBatch(transformMatrix: spriteMatrix);
            {
                // Outline corners: 0 and 1 come from vertices i and i+2, which form one edge, and
                // 2 and 3 come from i+1 and i+3, which form the other edge.
                Vector2[] lineDrawnPoses = new Vector2[4];
                Vector2 topOffset = new Vector2(0, 0);
                Vector2 bottomOffset = new Vector2(0, 0);
                float lineSize = 5;
                // With a 5-unit stroke the half offset is 2.5, so the offsets below are (-1.25,
                // 2.5), (1, 2.5), (-1.25, -1.5) and (1, -1.5).
                float baseLineOffset = lineSize / 2;
                //we need to spread two pixels top left because most cases it overlaps every other block,
                //and since items are drawn alpha blending we don't want colors to blend so they are visibly different on beatline
                Vector2 point1Offset = new Vector2(-baseLineOffset / 2f, baseLineOffset);
                Vector2 point2Offset = new Vector2(1, baseLineOffset);
                Vector2 point3Offset = new Vector2(-baseLineOffset / 2f, -baseLineOffset + 1);
                Vector2 point4Offset = new Vector2(1, -baseLineOffset + 1);
                for (int i = 0; i < obstaclesVerticesToRender; i += 4) {
                    // Only quads whose fill alpha is exactly 255 get outlines, so obstacles that
                    // are fading out lose them.
                    if (ObstaclesVertices[i].Color.A == 255) {
                        Vector2 toLeft = Vector2.Zero;
                        Vector2 toRight = Vector2.Zero;
                        if (i > 4) {
                            toLeft = ((ObstaclesVertices[i - 2].Position)).ToVector2();
                        }
                        if (i + 4 < obstaclesVerticesToRender) {
                            toRight = ((ObstaclesVertices[i + 1].Position)).ToVector2();
                        }
                        Color color = ObstaclesVertices[i].Color;
                        lineDrawnPoses[0].X = ObstaclesVertices[i].Position.X + point1Offset.X;
                        lineDrawnPoses[0].Y = ObstaclesVertices[i].Position.Y + point1Offset.Y;
                        lineDrawnPoses[1].X = ObstaclesVertices[i + 2].Position.X + point2Offset.X;
                        lineDrawnPoses[1].Y = ObstaclesVertices[i + 2].Position.Y + point2Offset.Y;
                        lineDrawnPoses[2].X = ObstaclesVertices[i + 1].Position.X + point3Offset.X;
                        lineDrawnPoses[2].Y = ObstaclesVertices[i + 1].Position.Y + point3Offset.Y;
                        lineDrawnPoses[3].X = ObstaclesVertices[i + 3].Position.X + point4Offset.X;
                        lineDrawnPoses[3].Y = ObstaclesVertices[i + 3].Position.Y + point4Offset.Y;
                        // Each edge is at least one stroke wide. For example, corners at x 100 and
                        // 102 become 100 and 105.
                        if (lineDrawnPoses[1].X - lineDrawnPoses[0].X < lineSize) {
                            lineDrawnPoses[1].X = lineDrawnPoses[0].X + lineSize;
                        }
                        if (lineDrawnPoses[3].X - lineDrawnPoses[2].X < lineSize) {
                            lineDrawnPoses[3].X = lineDrawnPoses[2].X + lineSize;
                        }

                        Color obstacleColor = ObstaclesColors[i];
                        obstacleColor = Color.Black;

                        float threshold = FillPos + 10;

                        // Within 128 units of the threshold the colour blends from the vertex
                        // colour toward the obstacle colour. With FillPos 990 the threshold is
                        // 1000, and an edge ending at 936 is 64 away, so the amount is 0.5.
                        if (lineDrawnPoses[1].X <= threshold) {
                            obstacleColor = ObstaclesColors[i];
                            if (threshold - lineDrawnPoses[1].X < fillFadeWidth) {
                                var fillFadeAmount = MathHelper.Clamp((threshold - lineDrawnPoses[1].X) / fillFadeWidth, 0, 1);
                                obstacleColor = IceMath.Lerp(color, ObstaclesColors[i], fillFadeAmount, true);
                            }
                        }

                        // Black means no outline, so a quad past the threshold draws nothing and
                        // neither does an obstacle whose colour is black.
                        if (obstacleColor != Color.Black) {
                            DrawLine(lineDrawnPoses[0] + topOffset, lineDrawnPoses[1] + topOffset, lineSize, obstacleColor);
                            DrawLine(lineDrawnPoses[2] + bottomOffset, lineDrawnPoses[3] + bottomOffset, lineSize, obstacleColor);

                            // Edge strokes are moved 2.5 units inward, to the right for the left
                            // edge and to the left for the right edge.
                            if ((ObstaclesBorders[i] & 1) == 1) {
                                DrawLine(lineDrawnPoses[0] + new Vector2(baseLineOffset, 0), lineDrawnPoses[2] + new Vector2(baseLineOffset, 0), lineSize, obstacleColor);
                            }
                            if ((ObstaclesBorders[i] & 2) == 2) {
                                DrawLine(lineDrawnPoses[1] + new Vector2(-baseLineOffset, 0), lineDrawnPoses[3] + new Vector2(-baseLineOffset, 0), lineSize, obstacleColor);
                            }
                        }
                    }
                }
                DrawingManager.EndSpriteBatch();
                obstaclesVerticesToRender = 0;
            }

        }

        /// <summary>
        /// Disables every slice. Because UpdateTrailVertices stops at the first disabled slice from
        /// the newest end, the trail is empty until slices are added again.
        /// </summary>
        public void ResetTrailSlices() {
            //init slices
            for (int i = 0; i < TrailSlicesArray.Length; i++) {
                TrailSlicesArray[i].Length = 0;
                TrailSlicesArray[i].Color = Color.Transparent;
                TrailSlicesArray[i].Enabled = false;
            }
        }

        /// <summary>
        /// Shifts every slice one place toward index 0, which drops the oldest, and writes the new
        /// slice into the last index. The slice stores the midpoint of top and bot, the unit
        /// direction from top to bot, and the distance between them.
        /// </summary>
        public void AddNewTrailSlice(Vector2 top, Vector2 bot, Color color, float fadeInFactor) {
            //first move them back (except the first entry)
            for (int i = 1; i < TrailSlicesArray.Length; i++) {
                TrailSlicesArray[i - 1] = TrailSlicesArray[i];
            }

            //then add new one
            Vector2 length = bot - top;
            float floatLength = length.Length();

            TrailSlicesArray[TrailSlicesArray.Length - 1].Color = color;
            TrailSlicesArray[TrailSlicesArray.Length - 1].ColorAlpha = color.A / 255f;
            TrailSlicesArray[TrailSlicesArray.Length - 1].Opacity = 1f;
            // Midpoint: top (0,0) and bot (0,20) give position (0,10), length 20 and direction
            // (0,1).
            TrailSlicesArray[TrailSlicesArray.Length - 1].Position = top + (length / 2);

            length.Normalize();
            TrailSlicesArray[TrailSlicesArray.Length - 1].DirectionVector = length;//plus position we need to set these
            //since length is position and position is middle
            TrailSlicesArray[TrailSlicesArray.Length - 1].Length = floatLength;
            TrailSlicesArray[TrailSlicesArray.Length - 1].Enabled = true;
            TrailSlicesArray[TrailSlicesArray.Length - 1].FadeInFactor = fadeInFactor;
        }
        /// <summary>
        /// Overwrites the newest slice without shifting and without changing its Enabled flag.
        /// </summary>
        public void UpdateLastTrailSlice(Vector2 top, Vector2 bot, Color color, float fadeInFactor) {

            Vector2 length = bot - top;
            float floatLength = length.Length();

            TrailSlicesArray[TrailSlicesArray.Length - 1].Color = color;
            TrailSlicesArray[TrailSlicesArray.Length - 1].ColorAlpha = color.A / 255f;
            TrailSlicesArray[TrailSlicesArray.Length - 1].Opacity = 1f;
            TrailSlicesArray[TrailSlicesArray.Length - 1].Position = top + (length / 2);

            length.Normalize();
            TrailSlicesArray[TrailSlicesArray.Length - 1].DirectionVector = length;//plus position we need to set these
            //since length is position and position is middle
            TrailSlicesArray[TrailSlicesArray.Length - 1].Length = floatLength;
            TrailSlicesArray[TrailSlicesArray.Length - 1].FadeInFactor = fadeInFactor;
        }

        /// <summary>
        /// Updates every slice with a fade step, then collects points from the newest slice
        /// backward, smooths them if there are enough, and writes one quad per segment whose
        /// starting colour is not fully transparent.
        /// </summary>
        private void UpdateTrailVertices() {
            trailVerticesToRender = 0;
            Vector2[] trailVertices = new Vector2[2];
            float narrow = 12;
            if (Track.CurrentIntensityLevel == IntensityLevel.Chill) {
                narrow = 10;
            }
            // The step is 12/255, or 10/255 on Chill, per frame. With a variable time step it
            // scales by Elapsed*60, so at 30 fps it doubles to about 0.094.
            narrow /= 255;
            if (!IceCore.IsUsingFixedTimeStep) {
                narrow *= IceCore.Elapsed * 60;

            }

            for (int i = 0; i < TrailSlicesArray.Length; i++) {
                TrailSlicesArray[i].Update(narrow);
            }

            //draw
            topPoints.Clear();
            bottomPoints.Clear();
            colorPoints.Clear();
            bool hasVisibleSlices = false;
            for (int i = TrailSlicesArray.Length - 1; i >= 0; i--) {
                // Slices are added newest last, so the walk stops at the first disabled slice and
                // ignores anything older.
                if (!TrailSlicesArray[i].Enabled) break;//no reason to procceed since these will be based on timeline also
                if (TrailSlicesArray[i].Opacity > 0) {
                    hasVisibleSlices = true;
                }
                TrailSlicesArray[i].GetVerticesPosition(i, trailVertices);
                topPoints.Add(trailVertices[0]);
                bottomPoints.Add(trailVertices[1]);
                Color c = TrailSlicesArray[i].Color;

                c = c.MultiplyAlpha();
                colorPoints.Add(c);
            }
            // Nothing is drawn unless at least two points exist and at least one slice has opacity
            // above zero. In that case trailVerticesToRender stays 0.
            if (!hasVisibleSlices || topPoints.Count < 2) return;

            // With fewer than four points there is no smoothing, and the colours are copied one
            // for one.
            if (topPoints.Count < 4) {
                smoothedColorPoints.Clear();
                for (int i = 0; i < topPoints.Count; i++) {
                    smoothedColorPoints.Add(colorPoints[i]);
                }
            }
            else {
                int segments = 4;
                topPoints.CatmullRomSmooth(segments);
                bottomPoints.CatmullRomSmooth(segments);

                //this will interpolate colors too
                smoothedColorPoints.Clear();
                smoothedColorPoints.Add(colorPoints[0]);
                // Colours get the first entry, then for each of points 1 to n-3 the original plus
                // four blends at 0.2, 0.4, 0.6 and 0.8, then the last two. Forty slices give 1 +
                // 37*5 + 2 = 188 colours.
                for (int i = 1; i < colorPoints.Count - 2; i++) {
                    smoothedColorPoints.Add(colorPoints[i]);
                    float amount = (1f / (segments + 1));
                    for (int j = 0; j < segments; j++) {
                        var amount2 = (j + 1) * amount;
                        smoothedColorPoints.Add(IceMath.Lerp(colorPoints[i], colorPoints[i + 1], amount2, false));
                    }
                }
                smoothedColorPoints.Add(colorPoints[colorPoints.Count - 2]);
                smoothedColorPoints.Add(colorPoints[colorPoints.Count - 1]);

            }
            // The running vertex count. Segments whose starting colour has zero alpha are skipped,
            // so the quads are packed without gaps.
            int j1 = 0;
            for (int i = 0; i < topPoints.Count - 1; i++) {
                Vector2 start1 = topPoints[i];
                Vector2 start2 = topPoints[i + 1];
                Vector2 end1 = bottomPoints[i];
                Vector2 end2 = bottomPoints[i + 1];
                Color color1 = smoothedColorPoints[i];
                Color color2 = smoothedColorPoints[i + 1];
                if (color1.A > 0) {
                    int j = j1;
                    TrailVertices[j].Position = new Vector3(start1.X, start1.Y, 0);
                    // U is the world X and V is 0 on the top edge and 1 on the bottom edge. The
                    // trail texture is sampled with the wrapping border sampler.
                    TrailVertices[j].TextureCoordinate = new Vector2(start1.X, 0);
                    TrailVertices[j].Color = color1;
                    TrailVertices[j + 1].Position = new Vector3(end1.X, end1.Y, 0);
                    TrailVertices[j + 1].TextureCoordinate = new Vector2(end1.X, 1);
                    TrailVertices[j + 1].Color = color1;
                    TrailVertices[j + 2].Position = new Vector3(start2.X, start2.Y, 0);
                    TrailVertices[j + 2].TextureCoordinate = new Vector2(start2.X, 0);
                    TrailVertices[j + 2].Color = color2;
                    TrailVertices[j + 3].Position = new Vector3(end2.X, end2.Y, 0);
                    TrailVertices[j + 3].TextureCoordinate = new Vector2(end2.X, 1);
                    TrailVertices[j + 3].Color = color2;
                    j1 += 4;
                }
            }

            this.trailVerticesToRender = j1;
        }

        /// <summary>
        /// Sets the pipeline states even when there are no vertices, then draws the trail with the
        /// trail fill texture using AlphaBlend, which is XNA's premultiplied-alpha blend.
        /// </summary>
        private void DrawTrailVertices() {
            GraphicsDevice.RasterizerState = rasterizerState;
			GraphicsDevice.SamplerStates[0] = borderSamplerState;
            GraphicsDevice.BlendState = BlendState.AlphaBlend;
            if (trailVerticesToRender > 0) {
                basicEffect.TextureEnabled = true;
                basicEffect.Texture = TrailTextureFill;
                foreach (var pass in this.basicEffect.CurrentTechnique.Passes) {
                    pass.Apply();
                    this.GraphicsDevice.DrawUserIndexedPrimitives(
                            PrimitiveType.TriangleList,
                            TrailVertices,
                            0,
                            trailVerticesToRender,
                            trailTriangleListIndices,
                            0,
                            trailVerticesToRender / 2);

                }
            }
        }
    }
}
