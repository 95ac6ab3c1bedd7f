/*
 * Simulates one lock of hair as a chain of mass points joined by sticks and draws it as a smooth,
 * textured strip. Construct lays Nodes points in a straight line from AnchorPos along
 * DirectionAngle and pins the first three, then CreateConstraints links neighbouring points and
 * sets up one curve key per point on two curves, one for X and one for Y. Each Update pushes the
 * last point by the impulse set through SetImpulse, advances the free points, relaxes the sticks
 * Stiffness times, copies the point positions into the curve keys and samples the curves into
 * curvePoints. The draw methods only read the sticks, points and curvePoints, so Construct (or
 * filling Points and calling CreateConstraints) must come before Update and drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MelodyHairStyle
{
    public class HairLock
    {
        /// <summary>
        /// The strand's starting point; Construct places the first point here.
        /// </summary>
        public Vector2 AnchorPos;

        public float Damping;
        /// <summary>
        /// Construct needs at least two nodes, because CreateConstraints reads Points[1].
        /// </summary>
        public int Nodes;
        /// <summary>
        /// The number of relaxation passes over all sticks in each Update.
        /// </summary>
        public int Stiffness;
        public bool SmoothVolume;

        public Color VolumeColor;

        public float Width, Length;
        
        /// <summary>
        /// Zero stops the simulation in Update and makes CreateConstraints sample only two curve
        /// points.
        /// </summary>
        public float ImpulseFactor;

        public List<VPoint> Points { get; set; }
        /// <summary>
        /// Not serialized; CreateConstraints clears and rebuilds it from Points.
        /// </summary>
        [XmlIgnore]
        public List<VStick> Sticks { get; set; }
        /// <summary>
        /// Joins the first two points, but it is not in Sticks, so Update never solves it.
        /// </summary>
        public VStick HairFixerStick { get; set; }

        /// <summary>
        /// Degrees. 90 is added before the direction is computed, so 0 lays the strand along +Y.
        /// </summary>
        public float DirectionAngle;

        /// <summary>
        /// When set, this replaces the gravity passed to SetImpulse instead of being added to it.
        /// </summary>
        public Nullable<Vector2> GravityOverride;

        /// <summary>
        /// The sum of the current stick lengths, recomputed in each Update.
        /// </summary>
        private float realLength;

        private Curve curveX;
        private Curve curveY;
        /// <summary>
        /// Samples of the fitted curve. CreateConstraints sets how many there are, and
        /// ComputeCurvePoints fills them.
        /// </summary>
        private Vector2[] curvePoints;

        /// <summary>
        /// Texture coordinates in 0..1; by default the strip uses the whole texture.
        /// </summary>
        private Vector2 textureCoordTopLeft = Vector2.Zero;
        private Vector2 textureCoordBottomRight = Vector2.One;

        /// <summary>
        /// Set by SetImpulse and applied to the last point in Update.
        /// </summary>
        Vector2 impulse;

        public HairLock(int nodes, Vector2 anchorPos, float width, float length)
        {
            Nodes = nodes;

            Damping = 0.0025f;

            VolumeColor = Color.White;

            SmoothVolume = true;

            Stiffness = 20;
            impulse = Vector2.Zero;

            AnchorPos = anchorPos;

            DirectionAngle = 0;

            Width = width;
            Length = length;
            
            Points = new List<VPoint>();
            Sticks = new List<VStick>();

            curveX = new Curve();
            curveY = new Curve();

            // With the Constant loop type, evaluating outside the key range returns the first or
            // last key's value.
            curveX.PreLoop = curveX.PostLoop = curveY.PreLoop = curveY.PostLoop = CurveLoopType.Constant;
        }

        /// <summary>
        /// Converts a pixel rectangle to 0..1 coordinates. For example, position (32,0) and size
        /// (32,64) on a 128x64 texture give top-left (0.25,0) and bottom-right (0.5,1).
        /// </summary>
        public void SetTextureRect(Vector2 position, Vector2 size, Vector2 textureSize)
        {
            textureCoordTopLeft = position / textureSize;
            textureCoordBottomRight = (position + size) / textureSize;
        }

        /// <summary>
        /// Shifts only the free points (nonzero InvMass) and drops their velocity; Move is the
        /// counterpart that shifts only the pinned points.
        /// </summary>
        public void OffsetPos(Vector2 offset)
        {
            for (int i = 0; i < Points.Count; i++)
            {
                if (Points[i].InvMass != 0)
                {
                    Points[i].X += offset.X;
                    Points[i].Y += offset.Y;
                    Points[i].CancelVelocity();
                }
            }
        }

        public void CancelVelocity()
        {
            for (int i = 0; i < Points.Count; i++)
            {
                Points[i].CancelVelocity();
            }
        }

        /// <summary>
        /// Drags the pinned points by the displacement and stops their velocity; the free points
        /// follow through the sticks on later Updates. The displacement itself is not changed.
        /// </summary>
        public void Move(ref Vector2 displacement)
        {
            for (int i = 0; i < Points.Count; i++)
            {
                if (Points[i].InvMass == 0)
                {
                    Points[i].SetPos(Points[i].X + displacement.X, Points[i].Y + displacement.Y);
                    Points[i].CancelVelocity();
                }
            }
        }

        /// <summary>
        /// With n points this builds n-1 sticks and gives every point the current Damping. The
        /// sample count is the whole part of Length, so Length 40.7 gives 40, or 2 when there are
        /// only two points or ImpulseFactor is 0.
        /// </summary>
        public void CreateConstraints()
        {
            Sticks.Clear();
            int j = 0;
            for (int i = 0; i < Points.Count; i++)
            {
                var v = Points[i];
                v.Damping = Damping;

                if (i > 0)
                {
                    VPoint prev = Points[i - 1];
                    Sticks.Add(new VStick(prev, v));
                    j++;
                }

                v.CancelVelocity();
            }
            HairFixerStick = new VStick(Points[0], Points[1]);

            int keys = (int)Length;
            if (Points.Count == 2 || ImpulseFactor == 0)
                keys = 2;

            curvePoints = new Vector2[keys];

            CreateCurveKeys();
        }

        public void Construct()
        {
            int nodes = Nodes;

            Points.Clear();

            // After adding 90 and wrapping to [-π, π], an angle of 0 or π would give every point
            // the same Y. CreateCurveKeys divides by the Y span, so angles near those values are
            // moved slightly off them.
            double angle = MathHelper.WrapAngle(MathHelper.ToRadians(DirectionAngle+90));
            if (angle > -0.001f && angle < 0.001f)
            {
                angle = 0.01f;
            }
            else if (angle > 3.14059274106507f && angle < 3.14259274106507f)
            {
                angle = 3.151592740789056f;
            }
            Vector2 vtc = Vector2.Zero;
            // vtc runs from the anchor to the tip, rounded to three decimals.
            vtc.X = (float)Math.Round((Length * Math.Cos(angle)), 3);
            vtc.Y = (float)Math.Round((Length * Math.Sin(angle)), 3);

            for (int i = 0; i < nodes; i++)
            {
                // Spreads the points evenly from anchor to tip; 5 nodes give factors 0, 0.25, 0.5,
                // 0.75 and 1.
                float factor = i * (1.0f / (nodes - 1));

                float posX = MathHelper.Lerp(0, vtc.X, factor);
                float posY = MathHelper.Lerp(0, vtc.Y, factor);

                // The first three points are pinned with zero inverse mass. Later points get 10/i,
                // such as 3.33 at i=3 and 2 at i=5, so points farther out have smaller inverse
                // mass. With three or fewer nodes, every point is pinned.
                float invMass = 0;
                if (i < 3) 
                {
                    invMass = 0; 
                }
                else
                {
                    invMass = (10f / i);
                }

                VPoint cloth = new VPoint(AnchorPos.X + posX, AnchorPos.Y + posY, invMass, Damping);
                Points.Add(cloth);
            }
            CreateConstraints();
        }

        /// <summary>
        /// Each key's position is the point's share of the total Y span from the first point to the
        /// last. Y values 0, 10 and 40 give positions 0, 0.25 and 1. These positions stay fixed;
        /// Update changes only the key values.
        /// </summary>
        private void CreateCurveKeys()
        {
            curveX.Keys.Clear();
            curveY.Keys.Clear();

            float totalDistance = Points.Last().Y - Points[0].Y;
            for (int i = 0; i < Points.Count; i++)
            {
                var p = Points[i];
                float dist = (p.Y - Points[0].Y) / totalDistance;
                curveX.Keys.Add(new CurveKey(dist, Points[i].X));
                curveY.Keys.Add(new CurveKey(dist, Points[i].Y));
            }
        }

        /// <summary>
        /// Stores the push that Update applies to the last point: the given impulse plus either
        /// gravity or GravityOverride.
        /// </summary>
        public void SetImpulse(Vector2 impulse, Vector2 gravity)
        {
            if (GravityOverride.HasValue)
            {
                this.impulse = impulse + GravityOverride.Value;
                return;
            }
            this.impulse = impulse + gravity;
        }

        public void Update(float elapsed)
        {
            if (ImpulseFactor != 0)
            {
                for (int i = 0; i < Points.Count; i++)
                {
                    // Only the last point receives the impulse, and only if it is free.
                    if (Points[i].InvMass > 0 && i == Points.Count-1)
                    {
                        Points[i].X += impulse.X * ImpulseFactor;
                        Points[i].Y += impulse.Y * ImpulseFactor;
                    }

                    if (Points[i].InvMass > 0)
                    {
                        Points[i].Refresh();
                    }
                }

                //solve constraints
                for (int j = 0; j < Stiffness; j++)
                {
                    for (int i = 0; i < Sticks.Count; i++)
                    {
                        Sticks[i].SolveConstraints();
                    }
                }
                
                
            }

            // The keys are indexed by point, so Points must not change size without
            // CreateConstraints rebuilding the keys. These copies run even when the simulation is
            // off.
            for (int i = 0; i < Points.Count; i++)
            {
                curveX.Keys[i].Value = Points[i].X;
                curveY.Keys[i].Value = Points[i].Y;
            }

            realLength = 0;
            for (int i = 0; i < Sticks.Count; i++)
            {
                realLength += Sticks[i].CurrentLength;
            }

            // Smooth tangents must be recomputed after the key values change, before the curves
            // are sampled.
            curveX.ComputeTangents(CurveTangent.Smooth);
            curveY.ComputeTangents(CurveTangent.Smooth);

            ComputeCurvePoints();
        }

        /// <summary>
        /// Adds one pair of vertices per stick, both offset by positionOffset, in black.
        /// </summary>
        public void DrawWireFrame(Vector2 positionOffset, PrimitiveBatch primitiveBatch)
        {
            Color color = Color.Black;
            for (int i = 0; i < Sticks.Count; i++)
            {
                primitiveBatch.AddVertex(positionOffset + new Vector2(Sticks[i].PointA.X, Sticks[i].PointA.Y), color);
                primitiveBatch.AddVertex(positionOffset + new Vector2(Sticks[i].PointB.X, Sticks[i].PointB.Y), color);
            }
        }

        #region CurveRelatedMethods

        /// <summary>
        /// Samples both curves at evenly spaced positions; 5 samples evaluate at 0, 0.25, 0.5, 0.75
        /// and 1, which run from the first point to the last.
        /// </summary>
        public void ComputeCurvePoints()
        {
            for (int i = 0; i < curvePoints.Length; i++)
            {
                float percent = i * (1f / (curvePoints.Length - 1));
                curvePoints[i].X = curveX.Evaluate(percent);
                curvePoints[i].Y = curveY.Evaluate(percent);
            }
        }

        /// <summary>
        /// Adds one vertex pair per consecutive pair of samples; the final pair repeats the last
        /// sample.
        /// </summary>
        public void DrawCurveLine(Vector2 positionOffset, PrimitiveBatch primitiveBatch)
        {
            Color color = Color.Gray;
            for (int i = 0; i < curvePoints.Length; i++)
            {
                int j = i + 1 >= curvePoints.Length ? i : i + 1;
                primitiveBatch.AddVertex(positionOffset + curvePoints[i], color);
                primitiveBatch.AddVertex(positionOffset + curvePoints[j], color);
            }
        }

        /// <summary>
        /// Builds the strand's strip as four vertices per segment and advances verticesToRender
        /// through the ref, so several locks can share one array. The crossing with
        /// Vector3.Backward gives the segment's perpendicular, scaled to half of Width. Only the
        /// first segment makes its own start edge; each later segment reuses the previous end edge,
        /// so neighbouring quads share vertices. It stops once the array is full.
        /// </summary>
        public void DrawHairVolume(Vector2 positionOffset, VertexPositionColorTexture[] vertices, ref int verticesToRender)
        {
            var color = VolumeColor;

            if (curvePoints.Length < 2)
            {
                return;
            }

            Vector2 lastPoint1 = Vector2.Zero;
            Vector2 lastPoint2 = Vector2.Zero;
            float lastLength = 0;
            for (int i = 0; i < curvePoints.Length - 1; i++)
            {
                int j = i + 1;

                Vector3 p1 = new Vector3(curvePoints[i], 0);
                Vector3 p2 = new Vector3(curvePoints[j], 0);
                Vector3 vectorAlongLine = Vector3.Normalize(Vector3.Cross(p2 - p1, Vector3.Backward));

                Vector2 width = (new Vector2(vectorAlongLine.X, vectorAlongLine.Y)) * (Width / 2);

                Vector2 point1;
                Vector2 point2;

                if (i == 0)
                {
                    point1 = curvePoints[i] - width;
                    point2 = curvePoints[i] + width;
                }
                else
                {
                    point1 = lastPoint1;
                    point2 = lastPoint2;
                }

                Vector2 point3 = curvePoints[j] - width;
                Vector2 point4 = curvePoints[j] + width;

                Vector2 segment = new Vector2(p2.X - p1.X, p2.Y - p1.Y);
                float segmentLength = segment.Length();

                Vector2 lineColorTest = new Vector2(0, 1);

                // lineColorTest holds the V coordinates of the segment's start (X) and end (Y),
                // spread along the strand. With 5 samples and V running 0..1, segment 1 spans V
                // 0.25 to 0.5.
                lineColorTest.X = textureCoordTopLeft.Y + ((i / (float)(curvePoints.Length - 1)) * (textureCoordBottomRight.Y - textureCoordTopLeft.Y));
                lineColorTest.Y = textureCoordTopLeft.Y + ((j / (float)(curvePoints.Length - 1)) * (textureCoordBottomRight.Y - textureCoordTopLeft.Y));

                if (verticesToRender >= vertices.Length)
                {
                    break;
                }
                // Vertices are written in the order start-left, end-left, start-right, end-right;
                // the left edge takes the top-left U and the right edge the bottom-right U.
                vertices[verticesToRender].Position = new Vector3(positionOffset.X + point1.X, positionOffset.Y + point1.Y, 0);
                vertices[verticesToRender].Color = color;
                vertices[verticesToRender++].TextureCoordinate = new Vector2(textureCoordTopLeft.X, lineColorTest.X);

                vertices[verticesToRender].Position = new Vector3(positionOffset.X + point3.X, positionOffset.Y + point3.Y, 0);
                vertices[verticesToRender].Color = color;
                vertices[verticesToRender++].TextureCoordinate = new Vector2(textureCoordTopLeft.X, lineColorTest.Y);

                vertices[verticesToRender].Position = new Vector3(positionOffset.X + point2.X, positionOffset.Y + point2.Y, 0);
                vertices[verticesToRender].Color = color;
                vertices[verticesToRender++].TextureCoordinate = new Vector2(textureCoordBottomRight.X, lineColorTest.X);

                vertices[verticesToRender].Position = new Vector3(positionOffset.X + point4.X, positionOffset.Y + point4.Y, 0);
                vertices[verticesToRender].Color = color;
                vertices[verticesToRender++].TextureCoordinate = new Vector2(textureCoordBottomRight.X, lineColorTest.Y);

                lastPoint1 = point3;
                lastPoint2 = point4;

                lastLength = lastLength + segmentLength;

                if (verticesToRender >= vertices.Length)
                {
                    break;
                }
            } //for
        }

        #endregion

        /// <summary>
        /// Draws a marker at each point, scaled to 0.5 around origin (5,5): pinned points in orange
        /// (200,100,0) and free points in black.
        /// </summary>
        public void DrawPoints(Vector2 positionOffset, SpriteBatch spriteBatch, Texture2D texture)
        {
            for (int i = 0; i < Points.Count; i++)
            {
                Vector2 size = new Vector2(0.5f);
                Color color = Color.Black;
                if (Points[i].InvMass == 0)
                {
                    color = new Color(200, 100, 0);
                }
                spriteBatch.Draw(texture, positionOffset + new Vector2(Points[i].X, Points[i].Y), null, color, 0f, new Vector2(5, 5), size, SpriteEffects.None, 0f);
            }
        }
    }

}
