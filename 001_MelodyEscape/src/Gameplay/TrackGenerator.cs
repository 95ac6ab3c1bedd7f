#define DEBUG_GENERATED_TRACK
#define USE_ENERGY_PEAKS_V2

using MelodyEngine;
using static MelodyEngine.IceMath;
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using MelodyReactor;
using Color = Microsoft.Xna.Framework.Color;
using Obstacle = MelodyEscape.Gameplay.Obstacle;

namespace MelodyEscape.Gameplay
{
    public class TrackGenerator
    {
        public static EventHandler LoadingStatusChanged;

        private static void OnLoadingStatusChanged(TrackGeneratorLoadingStatus loadingStatus, int percentage = 0)
        {
            if (LoadingStatusChanged != null)
            {
                TrackGeneratorLoadingStatusEventArgs args = new TrackGeneratorLoadingStatusEventArgs();
                args.LoadingPercentage = percentage;
                args.LoadingStatus = loadingStatus;

                LoadingStatusChanged(null, args);
            }
        }

        public Track Track { get; set; }
        public MusicData MusicData { get; set; }
        public TrackRandomizer TrackRandomizer { get; private set; }
        public Color[] BeatDeltaThresholdsPalette;
        public float[] BeatDeltaThresholds = new float[]
        {
            0.9f, 
            0.7f,
            0.4f,
            0.2f,
            0.15f,
            0.1f,
            0.05f,
            0.025f,
            0.001f
        };
        
        private List<Obstacle> obstaclesTempList = new List<Obstacle>();
        private int obstacleFinderMinID;

        public TrackGenerator(Track track, MusicData musicData)
        {
            Track = track;
            MusicData = musicData;
            TrackRandomizer = new TrackRandomizer(musicData.MusicInfo.TotalSamples);
            BeatDeltaThresholdsPalette = new Color[BeatDeltaThresholds.Length];

            BeatDeltaThresholdsPalette[0] = new Color(73, 10, 155);
            BeatDeltaThresholdsPalette[1] = new Color(73, 10, 61);
            BeatDeltaThresholdsPalette[2] = new Color(200, 21, 150);
            BeatDeltaThresholdsPalette[3] = new Color(189, 21, 80);
            BeatDeltaThresholdsPalette[4] = new Color(233, 127, 2);
            BeatDeltaThresholdsPalette[5] = new Color(248, 202, 0);
            BeatDeltaThresholdsPalette[6] = new Color(138, 155, 15);
            BeatDeltaThresholdsPalette[7] = new Color(209, 231, 81);
            BeatDeltaThresholdsPalette[8] = new Color(38, 173, 228);

            if (musicData.BPMStability <= BPMStability.Medium)
            {
                Track.SynchMethod = SyncMethod.EnergyPeaks;
            }
            else
            {
                Track.SynchMethod = SyncMethod.Tempo;
            }
        }
        
        public void GenerateTrackFromMusicData()
        {
            Track.DisplayTempo = (int)(MGame.Instance.MelodyReactor.AudioEngine.MusicData.MusicInfo.BPM);
            Track.DisplayTempoConfidenceID = (int)(MGame.Instance.MelodyReactor.AudioEngine.MusicData.BPMStability);

            if (MGame.Instance.TrackLoadRenderer != null)
            {
                MGame.Instance.TrackLoadRenderer.ShowTempoText(Track);
            }

            Track.Transitions.Clear();
            Track.Obstacles.Clear();
            Track.IgnoredBeats.Clear();
            Track.VoiceHeldSegments.Clear();
            Track.AngelJumps.Clear();

            OnLoadingStatusChanged(TrackGeneratorLoadingStatus.LoadingTransitions, 0);
            LoadTransitions();

            OnLoadingStatusChanged(TrackGeneratorLoadingStatus.LoadingHeldNotes, 0);
            LoadHeldSegments();

            OnLoadingStatusChanged(TrackGeneratorLoadingStatus.LoadingObstacles, 0);
            LoadObstacles();

            OnLoadingStatusChanged(TrackGeneratorLoadingStatus.GeneratingTerrain, 0);
            GenerateTerrain();
        }

        public void GenerateTrackFromCache(string[] cacheFileLines, bool ignoreDurationDifferences)
        {
            Track.Transitions.Clear();
            Track.Obstacles.Clear();
            Track.IgnoredBeats.Clear();
            Track.VoiceHeldSegments.Clear();
            Track.AngelJumps.Clear();

            // version
            string line1 = cacheFileLines[0];

            if (line1 != "1.02")
            {
                throw new Exception("Invalid or outdated track cache format version");
            }

            // metadata
            string line2 = cacheFileLines[1];
            var line2TempBaseSplit = line2.Split(';');

            if (line2TempBaseSplit.Length != 4)
            {
                throw new Exception("Invalid cache header: \"" + line2 + "\"");
            }

            int totalSamples = int.Parse(line2TempBaseSplit[0]);
            double duration = double.Parse(line2TempBaseSplit[1], System.Globalization.CultureInfo.InvariantCulture);
            float displayTempo = float.Parse(line2TempBaseSplit[2], System.Globalization.CultureInfo.InvariantCulture);
            int displayTempoConfIndex = int.Parse(line2TempBaseSplit[3]);

            Track.DisplayTempo = displayTempo;
            Track.DisplayTempoConfidenceID = displayTempoConfIndex;

            if (!ignoreDurationDifferences)
            {
                if (MusicData.MusicInfo.TotalSamples != totalSamples)
                {
                    throw new Exception("Different total samples count: \"" + line2 + "\"");
                }

                var deltaDuration = Math.Abs(MusicData.MusicInfo.Duration - duration);
                
                if (deltaDuration > 0.02)
                {
                    throw new Exception("Different music duration: \"" + line2 + "\"");
                }
            }

            if (MGame.Instance.TrackLoadRenderer != null)
            {
                MGame.Instance.TrackLoadRenderer.ShowTempoText(Track);
            }

            OnLoadingStatusChanged(TrackGeneratorLoadingStatus.LoadingTransitions, 0);
            string transitionLine = cacheFileLines[2];
            LoadTransitionsFromCache(transitionLine);
            
            OnLoadingStatusChanged(TrackGeneratorLoadingStatus.LoadingObstacles, 0);
            string obstaclesLine = cacheFileLines[3];
            LoadObstaclesFromCache(obstaclesLine);
            
            OnLoadingStatusChanged(TrackGeneratorLoadingStatus.GeneratingTerrain, 0);
            GenerateTerrain();
        }

        private void LoadTransitionsFromCache(string transitionsLine)
        {
            string[] transitions = transitionsLine.Split(';');

            for (int i = 0; i < transitions.Length; i++)
            {
                if (transitions[i] == "")
                {
                    continue;
                }

                string[] startEndInfos = transitions[i].Split('-');

                if (startEndInfos.Length != 2 || startEndInfos[0].Length < 3 || startEndInfos[1].Length < 3)
                {
                    throw new Exception("Invalid transition: \"" + transitions[i] + "\"");
                }

                int start = int.Parse(startEndInfos[0].Substring(2));
                int end = int.Parse(startEndInfos[1].Substring(2));

                IntensityLevel startLevel = Transition.GetIntensityLevelFromTextID(startEndInfos[0][0]);
                IntensityLevel endLevel = Transition.GetIntensityLevelFromTextID(startEndInfos[1][0]);

                Transition transition = new Transition();
                transition.Start = start;
                transition.End = end;
                transition.StartIntensityLevel = startLevel;
                transition.EndIntensityLevel = endLevel;

                AddTransition(transition, true);
            }
        }

        private void LoadObstaclesFromCache(string obstaclesLine)
        {
            if (String.IsNullOrWhiteSpace(obstaclesLine)) {
                System.Console.WriteLine("[cache] no valid obstacles data was found!");
                OnLoadingStatusChanged(TrackGeneratorLoadingStatus.LoadingObstacles, 100);
                return;
            }


            int percentage = 0;

            string[] obstacles = obstaclesLine.Split(';');

            for (int i = 0; i < obstacles.Length; i++)
            {
                string[] idData = obstacles[i].Split(':');

                if (idData.Length < 2)
                {
                    throw new Exception("Invalid obstacle: \"" + obstacles[i] + "\"");
                }

                int startID = int.Parse(idData[0]);
                IntensityLevel intensityLevel = IntensityLevel.Low;

                for (int j = 0; j < Track.Transitions.Count; j++)
                {
                    var transition = Track.Transitions[j];

                    if (startID < transition.End)
                    {
                        break;
                    }

                    intensityLevel = transition.EndIntensityLevel;
                }

                char obstacleID = idData[1][0];
                int size = 1;
                string[] segments = idData[1].Split('-');

                if (segments.Length > 1)
                {
                    size = int.Parse(segments[1]);
                }

                var obstacleType = Obstacle.GetTypeFromTextID(obstacleID);
                var obstacle = new Obstacle(Track, intensityLevel, startID, startID + size, obstacleType >= ObstacleType.LightOrbDown);
                obstacle.Type = obstacleType;

                if (obstacleID == 'A') {
                    obstacle.IsAngelJump = true;

                    AngelJumpInfo angelInfo = new AngelJumpInfo();
                    angelInfo.StartSampleID = obstacle.StartSampleID;
                    angelInfo.EndSampleID = obstacle.EndSampleID;
                    Track.AngelJumps.Add(angelInfo);
                }

                Track.Obstacles.Add(obstacle);
            }
            
            Track.Obstacles.Sort();

            Track.IgnoredBeats.Clear();

            for (int i = 0; i < Track.Obstacles.Count; i++)
            {
                var currentObstacle = Track.Obstacles[i];

                Obstacle nextObstacle = null;

                if (i < Track.Obstacles.Count - 1)
                {
                    if (Track.Obstacles[i + 1].IntensitySectionID == currentObstacle.IntensitySectionID)
                    {
                        nextObstacle = Track.Obstacles[i + 1];
                    }
                }

                currentObstacle.FinalizeObstacle(MusicData, nextObstacle);

                int newPercentage = 90 + (int)Math.Round((double)i / (double)Track.Obstacles.Count * 10, 0);

                if (newPercentage != percentage)
                {
                    percentage = newPercentage;
                    OnLoadingStatusChanged(TrackGeneratorLoadingStatus.LoadingObstacles, newPercentage);
                }
            }

            OnLoadingStatusChanged(TrackGeneratorLoadingStatus.LoadingObstacles, 100);
        }

        private List<PointIF> GenerateDashKeyPoints(int startSampleID, int intensitySectionID)
        {
            var keyPoints = new List<PointIF>();
            var end = MusicData.MusicInfo.TotalSamples - 1;

            if (intensitySectionID < Track.Transitions.Count)
            {
                var transition = Track.Transitions[intensitySectionID];
                
                end = transition.Start - 1;
            }

            PointI delta = new PointI(MusicData.SecondsToSamples(0.8f), MusicData.SecondsToSamples(1.6f));
            Vector2 speed = new Vector2(30, 90);
            int minFirstBlockStart = delta.X / 3;
            int maxFirstBlockStart = (int)(delta.X / 1.5f);

            int xPos = startSampleID + minFirstBlockStart;
            int lastXPos = end - maxFirstBlockStart;

            if (lastXPos - xPos < delta.X)
            {
                return keyPoints;
            }

            keyPoints.Add(new PointIF(xPos, 0));

            var levelSign = true;

            while (true)
            {
                xPos += TrackRandomizer.Integer(delta.X, delta.Y);

                if (xPos >= lastXPos - maxFirstBlockStart)
                {
                    break;
                }

                keyPoints.Add(new PointIF(xPos, TrackRandomizer.Float(speed.X, speed.Y) * (levelSign ? 1 : -1)));
                levelSign = !levelSign;
            }

            keyPoints.Add(new PointIF(lastXPos, 0));

            return keyPoints;
        }
        
        private void GenerateTerrain()
        {
            int percentage = 0;
            obstacleFinderMinID = 0;

            IntensityLevel currentIntensityLevel = IntensityLevel.Low;
            int currentIntensitySection = -1;
            Vector2 debugLastPos = Vector2.Zero;
            Vector2 debugLastStep = Vector2.Zero;

            Vector2 lastPos = new Vector2(0, 0);
            Obstacle lastObstacle = null;
            List<PointIF> dashKeyPoints = null;

            for (int i = 0; i < MusicData.MusicInfo.TotalSamples; i++)
            {
                #region base

                TrackPiece piece = new TrackPiece();
                piece.SampleID = i;
                piece.SlowMoFactor = 0;
                piece.IntensityLevel = currentIntensityLevel;
                piece.Draw = true;
                piece.HasLeftHole = false;
                piece.HasRightHole = false;
#if DEBUG_GENERATED_TRACK
                piece.Color = Color.Black;
#endif
                piece.Transition = null;
                piece.TransitionProgress = 0;
                piece.Obstacle = null;
                piece.IsObstaclePreZone = false;

                if (i > 0)
                {
                    lastPos = Track.TrackPieces[i - 1].TopRight;
                }

                Vector2 vectorStep = new Vector2(0, 0);
                var transition = FindTransition(i);
                int intensitySectionID = GetIntensitySectionID(i);

                #endregion

                #region transitions

                if (transition.HasValue)
                {
                    bool drawPiece = true;

                    vectorStep = GetTransitionOffset(i, transition.Value, out drawPiece);

                    piece.Transition = transition;
                    piece.TransitionProgress = transition.Value.GetProgress(i);

                    if (piece.TransitionProgress >= 0)
                    {
                        piece.IntensityLevel = transition.Value.EndIntensityLevel;
                        currentIntensityLevel = piece.IntensityLevel;
                    }

                    piece.Draw = drawPiece;
                    piece.IgnoreMelodyAngle = false;
                }
                
                #endregion

                #region obstacles

                else
                {
                     vectorStep.X = GetTrackSpeedOffset(piece.IntensityLevel);

                     if (piece.IntensityLevel == IntensityLevel.VeryHigh)
                     {
                        if (currentIntensitySection != intensitySectionID)
                        {
                            dashKeyPoints = GenerateDashKeyPoints(i, intensitySectionID);
                        }

                        piece.Draw = true;
                        piece.IgnoreMelodyAngle = false;

                        vectorStep.Y = 0;

                        if (intensitySectionID == -1)
                        {
                            throw new Exception("Invalid section ID at sampleID #" + i);
                        }

                        #region VERY HIGH LOUDNESS - KEY TERRAIN POINTS AND STEPS GENERATION

                        int prevPointIndex = -1;
                        int nextPointIndex = -1;
                        int totalPoints = dashKeyPoints.Count;

                        for (int j = 0; j < totalPoints; j++)
                        {
                            var point = dashKeyPoints[j];

                            if (point.X <= i)
                            {
                                prevPointIndex = j;

                                continue;
                            }
                            
                            if (point.X > i)
                            {
                                nextPointIndex = j;
                                break;
                            }
                        }

                        if (prevPointIndex != -1 && nextPointIndex != -1)
                        {
                            var prevPoint = dashKeyPoints[prevPointIndex];
                            var nextPoint = dashKeyPoints[nextPointIndex];

                            var pointsDX = nextPoint.X - prevPoint.X;
                            var pointsDY = nextPoint.Y - prevPoint.Y;

                            // Line
                            if (pointsDY != 0)
                            {
                                var pointsStep = i - prevPoint.X;

                                if (pointsStep == 0)
                                {
                                    var levelStep = new Vector2(vectorStep.X * pointsDX, pointsDY);

                                    debugLastPos = lastPos;
                                    debugLastStep = lastPos + levelStep;
                                }

                                bool smooth = true;

                                if (smooth)
                                {
                                    var steps = pointsDX;
                                    var diff = (debugLastStep.X - debugLastPos.X) / steps;
                                    var angle = (float)(Math.PI) / steps;
                                    var heightBonus = (debugLastPos.Y + debugLastStep.Y) / 2;
                                    var heightDiff = (debugLastPos.Y - debugLastStep.Y) / 2;

                                    var last = debugLastPos;

                                    var newPos = Vector2.Zero;

                                    for (int j = 1; j < steps + 1; j++)
                                    {
                                        newPos.X = debugLastPos.X + j * diff;
                                        float newAngle = j;
                                        // Make it a reversed cos
                                        newPos.Y = heightBonus + heightDiff * CosFromRadians(angle * newAngle);

                                        if (j - 1 == pointsStep)
                                        {
                                            vectorStep = newPos - last;

                                            if (pointsStep == 0)
                                            {
                                                vectorStep.Y = vectorStep.Y / 2;
                                            }
                                        }

                                        last = newPos;
                                    }
                                }
                                else
                                {
                                    vectorStep.Y = pointsDY / pointsDX;
                                }
                            }
                        }

                        #endregion
                    }

                    Obstacle obstacle = FindObstacle(i);

                    if (obstacle != null)
                    {
                        piece.Obstacle = obstacle;

                        if (i < piece.Obstacle.RenderingStartSampleID)
                        {
                            piece.IsObstaclePreZone = true;
                        }

                        if (i <= obstacle.RenderingEndSampleID)
                        {
                            if (obstacle.Size > 1)
                            {
                                if (piece.IntensityLevel == IntensityLevel.Medium || piece.IntensityLevel == IntensityLevel.High)
                                {
                                    bool smoothCurves = obstacle.IsSmoothCurve();

                                    if (piece.IntensityLevel == IntensityLevel.High && obstacle.Type == ObstacleType.Jump)
                                    {
                                        if (obstacle.IsAngelJump)
                                        {
                                            piece.IgnoreMelodyAngle = true;

                                            var smoothIn = 3 + obstacle.ActionZoneSampleSize - 1;
                                            var flatSlowMo = MusicData.SecondsToSamples(2);
                                            var smoothOut = 16;
                                            var smoothOutDelta = 16;
                                            var yStart = -8;
                                            var yMax = 60;
                                            var currentBlockIndex = i - (obstacle.StartSampleID - obstacle.ActionZoneSampleSize + 1);

                                            if (currentBlockIndex <= smoothIn)
                                            {
                                                float progress = (float)currentBlockIndex / (float)smoothIn;
                                                float radians = (float)(Math.PI / 2) * progress;
                                                vectorStep.Y = -yStart * SinFromRadians(radians);

                                                if (vectorStep.Y < 0)
                                                {
                                                    vectorStep.Y = 0;
                                                }
                                            }
                                            else
                                            {
                                                if (currentBlockIndex <= smoothIn + flatSlowMo)
                                                {
                                                    float progress = (float)(currentBlockIndex - smoothIn) / (float)flatSlowMo;

                                                    vectorStep.Y = MathHelper.SmoothStep(yStart, yMax, progress);
                                                }
                                                else
                                                {
                                                    vectorStep.Y = yMax;
                                                }

                                                var minSlowMo = 0.1f;
                                                var slowMoFactor = minSlowMo;
                                                var minMovementSpeed = 0.75f;
                                                currentBlockIndex = currentBlockIndex - (smoothIn + 1);

                                                piece.SlowMoFactor = 1;

                                                if (currentBlockIndex <= smoothOut)
                                                {
                                                    float progress = (float)currentBlockIndex / (float)smoothOut;

                                                    piece.SlowMoFactor = progress;
                                                    slowMoFactor = MathHelper.SmoothStep(1f, minSlowMo, progress);
                                                    var _movementSpeed = MathHelper.SmoothStep(1f, minMovementSpeed, progress);
                                                }
                                                else if (currentBlockIndex >= obstacle.Size - smoothOutDelta)
                                                {
                                                    float progress = (float)(currentBlockIndex - (obstacle.Size - smoothOutDelta)) / (float)(smoothOutDelta);

                                                    piece.SlowMoFactor = 1f - progress;
                                                    slowMoFactor = MathHelper.SmoothStep(minSlowMo, 1, progress);
                                                    var _movementSpeed = MathHelper.SmoothStep(minMovementSpeed, 1, progress);
                                                }

                                                piece.Draw = false;

                                                vectorStep.Y = vectorStep.Y * slowMoFactor;
                                                vectorStep.X = vectorStep.X * slowMoFactor;
                                            }
                                        }
                                        else
                                        {
                                            piece.IgnoreMelodyAngle = true;

                                            var smoothIn = 3 + obstacle.ActionZoneSampleSize - 1;
                                            var smoothOut = MusicData.SecondsToSamples(0.5f);
                                            var flatSize = obstacle.Size;
                                            var yStart = -8;
                                            var yMax = 60;

                                            var currentBlockIndex = i - (obstacle.StartSampleID - obstacle.ActionZoneSampleSize + 1);

                                            if (currentBlockIndex <= smoothIn)
                                            {
                                                float progress = (float)currentBlockIndex / (float)smoothIn;
                                                float radians = (float)(Math.PI / 2) * progress;
                                                vectorStep.Y = -yStart * SinFromRadians(radians);

                                                if (vectorStep.Y < 0)
                                                {
                                                    vectorStep.Y = 0;
                                                }
                                            }
                                            else if (currentBlockIndex <= smoothIn + smoothOut)
                                            {
                                                float progress = (float)(currentBlockIndex - smoothIn) / (float)smoothOut;

                                                vectorStep.Y = MathHelper.SmoothStep(yStart, yMax, progress);
                                                piece.Draw = false;
                                            }
                                            else
                                            {
                                                vectorStep.Y = yMax;
                                                piece.Draw = false;
                                            }
                                        }

                                        vectorStep.Y = vectorStep.Y * Track.SampleRateMultiplier;
                                    }
                                    else if (piece.IntensityLevel == IntensityLevel.High && obstacle.Type == ObstacleType.Wall)
                                    {
                                        piece.IgnoreMelodyAngle = true;

                                        var smoothIn = 3 + obstacle.ActionZoneSampleSize - 1;
                                        var flatSize = obstacle.Size;
                                        var yStart = -6;
                                        var currentBlockIndex = i - (obstacle.StartSampleID - obstacle.ActionZoneSampleSize + 1);

                                        if (currentBlockIndex <= smoothIn)
                                        {
                                            float progress = (float)currentBlockIndex / (float)smoothIn;
                                            float radians = (float)(Math.PI / 2) * progress;
                                            vectorStep.Y = yStart * SinFromRadians(radians);

                                            if (vectorStep.Y > 0)
                                            {
                                                vectorStep.Y = 0;
                                            }
                                        }
                                        else
                                        {
                                            var flatSides = 1 + obstacle.Size + (obstacle.RenderingStartSampleID - obstacle.StartSampleID - smoothIn);

                                            piece.Draw = false;
                                            vectorStep.X = GetTrackSpeedOffset(piece.IntensityLevel);
                                            vectorStep.Y = vectorStep.Y + obstacle.GetGroundVerticalDisplacement(i);

                                            currentBlockIndex = currentBlockIndex - smoothIn - 1;

                                            if (currentBlockIndex == 0)
                                            {
                                                var stepSize = vectorStep * flatSides;

                                                debugLastPos = lastPos;
                                                debugLastStep = lastPos + stepSize;
                                            }

                                            var steps = flatSides;
                                            var speed_steps = flatSides;

                                            var diff = (debugLastStep.X - debugLastPos.X) / steps;
                                            var angle = (float)(Math.PI) / steps;
                                            var heightBonus = (debugLastPos.Y + debugLastStep.Y) / 2;
                                            var heightDiff = (debugLastPos.Y - debugLastStep.Y) / 2;

                                            var last = debugLastPos;

                                            var newPos = Vector2.Zero;

                                            for (int j = 1; j < speed_steps + 1; j++)
                                            {
                                                newPos.X = debugLastPos.X + j * diff;
                                                float newAngle = j;
                                                // Make it a reversed cos
                                                newPos.Y = heightBonus + heightDiff * CosFromRadians(angle * newAngle);

                                                if (j - 1 == currentBlockIndex)
                                                {
                                                    vectorStep = newPos - last;

                                                    if (currentBlockIndex == 0)
                                                    {
                                                        vectorStep.Y = vectorStep.Y / 2;
                                                    }
                                                }

                                                last = newPos;
                                            }

                                            if (i >= (obstacle.RenderingEndSampleID - 1))
                                            {
                                                vectorStep.Y = 0;
                                            }
                                        }

                                        vectorStep.Y = vectorStep.Y * Track.SampleRateMultiplier;
                                    }
                                    else if (piece.IsObstaclePreZone)
                                    {

                                    }
                                    else
                                    {
                                        vectorStep.X = GetTrackSpeedOffset(piece.IntensityLevel);

                                        vectorStep.Y = vectorStep.Y + obstacle.GetGroundVerticalDisplacement(i);
                                        
                                        if (vectorStep.Y != 0)
                                        {
                                            if (smoothCurves)
                                            {
                                                var currentBlockIndex = i - piece.Obstacle.RenderingStartSampleID;

                                                if (i == piece.Obstacle.RenderingStartSampleID)
                                                {
                                                    var step = vectorStep * obstacle.Size;

                                                    debugLastPos = lastPos;
                                                    debugLastStep = lastPos + step;
                                                }

                                                var steps = obstacle.Size;
                                                var speed_steps = obstacle.Size;

                                                var diff = (debugLastStep.X - debugLastPos.X) / steps;
                                                var angle = (float)(Math.PI) / steps;
                                                var heightBonus = (debugLastPos.Y + debugLastStep.Y) / 2;
                                                var heightDiff = (debugLastPos.Y - debugLastStep.Y) / 2;

                                                var last = debugLastPos;

                                                var newPos = Vector2.Zero;

                                                for (int j = 1; j < speed_steps + 1; j++)
                                                {
                                                    newPos.X = debugLastPos.X + j * diff;
                                                    float newAngle = j;
                                                    // Make it a reversed cos
                                                    newPos.Y = heightBonus + heightDiff * CosFromRadians(angle * newAngle);

                                                    if (j - 1 == currentBlockIndex)
                                                    {
                                                        vectorStep = newPos - last;

                                                        if (currentBlockIndex == 0)
                                                        {
                                                            vectorStep.Y = vectorStep.Y / 2;
                                                        }
                                                    }

                                                    last = newPos;
                                                }

                                                if (i == (piece.Obstacle.RenderingEndSampleID))
                                                {
                                                    vectorStep.Y = 0;
                                                }
                                            }
                                            else
                                            {
                                                vectorStep.Y = vectorStep.Y / 2f;

                                                if (i == (piece.Obstacle.RenderingEndSampleID))
                                                {
                                                    vectorStep.Y = vectorStep.Y / 2f;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (piece.IntensityLevel == IntensityLevel.High)
                                {
                                    if (!piece.IsObstaclePreZone && obstacle.Type == ObstacleType.Jump)
                                    {
                                        piece.Draw = false;
                                    }
                                    else if (lastObstacle != null && lastObstacle != obstacle && lastObstacle.IntensitySectionID == obstacle.IntensitySectionID)
                                    {
                                        if (lastObstacle.Type == ObstacleType.Jump && i <= lastObstacle.RenderingEndSampleID)
                                        {
                                            piece.Draw = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                     
                    if (lastObstacle == null || (obstacle != lastObstacle && i > lastObstacle.RenderingEndSampleID))
                    {
                        lastObstacle = obstacle;
                    }

                    currentIntensitySection = intensitySectionID;
                }
                
                #endregion
                
                piece.TopLeft = lastPos;
                piece.TopRight = lastPos + vectorStep;
                
                Track.TrackPieces.Add(piece);

                int newPercentage = (int)Math.Round((double)i / (double)MusicData.MusicInfo.TotalSamples * 50, 0);
                if (newPercentage != percentage)
                {
                    percentage = newPercentage;
                    OnLoadingStatusChanged(TrackGeneratorLoadingStatus.GeneratingTerrain, newPercentage);
                }
            }

            LoadRenderingVertices();
            LoadObstacleRenderingVertices();
            CalculateTrackSize();
        }

        private Transition? FindTransition(int sampleID)
        {
            for (int i = 0; i < Track.Transitions.Count; i++)
            {
                if (Track.Transitions[i].Start > sampleID)
                {
                    return null;
                }

                if (sampleID >= Track.Transitions[i].Start && sampleID <= Track.Transitions[i].End)
                {
                    return Track.Transitions[i];
                }
            }

            return null;
        }

        private int GetIntensitySectionID(int sampleID)
        {
            int sectionID = 0;

            for (int i = 0; i < Track.Transitions.Count; i++)
            {
                if (Track.Transitions[i].Start > sampleID)
                {
                    return sectionID;
                }

                if (sampleID >= Track.Transitions[i].Start && sampleID <= Track.Transitions[i].End)
                {
                    return -1;
                }

                sectionID++;
            }

            return sectionID;
        }

        private Obstacle FindObstacle(int sampleID)
        {
            obstaclesTempList.Clear();
            
            for (int i = obstacleFinderMinID; i < Track.Obstacles.Count; i++)
            {
                var start = Track.Obstacles[i].StartSampleID - Track.Obstacles[i].ActionZoneSampleSize; // action zone start
                var finish = Track.Obstacles[i].RenderingEndSampleID + 1;
                
                if (sampleID >= start && sampleID <= finish)
                {
                    obstaclesTempList.Add(Track.Obstacles[i]);
                    obstacleFinderMinID = i;
                }
                else if (sampleID < start)
                {
                    break;
                }
            }

            if (obstaclesTempList.Count == 1)
            {
                return obstaclesTempList[0];
            }

            if (obstaclesTempList.Count > 1)
            {
                int greatestStartSampleObstacleId = 0;
                int greatestStartSampleID = obstaclesTempList[0].StartSampleID;

                for (int i = 1; i < obstaclesTempList.Count; i++)
                {
                    if (obstaclesTempList[i].StartSampleID >= greatestStartSampleID)
                    {
                        greatestStartSampleObstacleId = i;
                        greatestStartSampleID = obstaclesTempList[i].StartSampleID;
                    }
                }

                return obstaclesTempList[greatestStartSampleObstacleId];
            }
            
            return null;
        }

        private void CalculateTrackSize()
        {
            Vector2 min = new Vector2(9999, 9999);
            Vector2 max = new Vector2(-9999, -9999);

            for (int i = 0; i < Track.TrackPieces.Count; i++)
            {
                var trackPiece = Track.TrackPieces[i];
                var diff = trackPiece.TopRight - trackPiece.TopLeft;

                trackPiece.Angle = diff.Angle();
                Track.TrackPieces[i] = trackPiece;
                
                min.X = Math.Min(min.X, Track.TrackPieces[i].TopLeft.X);
                min.Y = Math.Min(min.Y, Track.TrackPieces[i].TopLeft.Y);
                max.X = Math.Max(max.X, Track.TrackPieces[i].TopRight.X);
                max.Y = Math.Max(max.Y, Track.TrackPieces[i].TopRight.Y);
            }

            Track.TrackOrigin = min;
            Track.TrackSize = max - min;

            if (Track.TrackSize.X < 1)
            {
                Track.TrackSize = new Vector2(1, Track.TrackSize.Y);
            }

            if (Track.TrackSize.Y < 1)
            {
                Track.TrackSize = new Vector2(Track.TrackSize.X, 1);
            }
        }

        #region Intensity Section

        private void LoadTransitions()
        {
            int defaultTransitionSamples = MusicData.SecondsToSamples(1);
            int defaultTransitionMiddleSamples = defaultTransitionSamples / 2;
            int defaultTransition34Samples = defaultTransitionSamples / 4;

            int minBlockSamplesToKeepEndBitOfTransition = defaultTransitionSamples * 2;

            if (MusicData.FilteredIntensitySections.Count == 0)
            {
                return;
            }

            // Remove too small audio sections
            int tooSmallIntensityLengthForEachSide = defaultTransitionSamples + defaultTransitionMiddleSamples;
            int tooSmallIntensityLengthForEachSide34 = tooSmallIntensityLengthForEachSide / 4;
            
            for (int i = 1; i < MusicData.FilteredIntensitySections.Count; i++)
            {
                var previousSection = MusicData.FilteredIntensitySections[i - 1];
                var thisSection = MusicData.FilteredIntensitySections[i];
                IntensitySection? nextSection = null;

                if (i < MusicData.FilteredIntensitySections.Count - 1)
                {
                    nextSection = MusicData.FilteredIntensitySections[i + 1];
                }

                int maxCrushSampleSize = tooSmallIntensityLengthForEachSide;

                if (nextSection != null 
                    && previousSection.IntensityLevel >= IntensityLevel.High 
                    && thisSection.IntensityLevel == IntensityLevel.Low
                    && previousSection.IntensityLevel == nextSection.Value.IntensityLevel)
                {
                    maxCrushSampleSize = tooSmallIntensityLengthForEachSide34;
                }

                if (thisSection.Length < maxCrushSampleSize)
                {
                    previousSection.End = thisSection.End;

                    MusicData.FilteredIntensitySections[i - 1] = previousSection;
                    MusicData.FilteredIntensitySections.RemoveAt(i);
                    i--;
                }
            }

            // Create first transition (start)

            if (MusicData.FilteredIntensitySections[0].IntensityLevel != IntensityLevel.Low)
            {
                int minStartLowBlockSize = 1;
                int transitionEndTime = defaultTransitionSamples + minStartLowBlockSize;
                
                if (MusicData.FilteredIntensitySections[0].End < transitionEndTime)
                {
                    var lowSection = MusicData.FilteredIntensitySections[0];
                    lowSection.IntensityLevel = IntensityLevel.Low;
                    MusicData.FilteredIntensitySections[0] = lowSection;
                }
                else
                {
                    Transition transition = new Transition();
                    transition.Start = MusicData.GetSafeSampleID(minStartLowBlockSize);
                    transition.End = MusicData.GetSafeSampleID(transitionEndTime);
                    transition.StartIntensityLevel = IntensityLevel.Low;
                    transition.EndIntensityLevel = MusicData.FilteredIntensitySections[0].IntensityLevel;

                    AddTransition(transition);
                }
            }

            if (MusicData.FilteredIntensitySections.Count == 1)
            {
                var firstSection = MusicData.FilteredIntensitySections[0];
                
                if (firstSection.IntensityLevel != IntensityLevel.Low)
                {
                    int minNonLowLength = minBlockSamplesToKeepEndBitOfTransition + defaultTransitionMiddleSamples;

                    if (firstSection.Length < minNonLowLength)
                    {
                        Console.WriteLine("Very special case, only one intensity but too short for low end");
                    }
                    else
                    {
                        Transition transition = new Transition();
                        transition.StartIntensityLevel = firstSection.IntensityLevel;
                        transition.EndIntensityLevel = IntensityLevel.Low;
                        transition.Start = MusicData.MusicInfo.TotalSamples - 1 - minBlockSamplesToKeepEndBitOfTransition;
                        transition.End = transition.Start + defaultTransitionSamples;

                        AddTransition(transition, false);
                    }
                }
            }
            else
            {
                for (int i = 1; i < MusicData.FilteredIntensitySections.Count; i++)
                {
                    var thisIntensitySection = MusicData.FilteredIntensitySections[i - 1];
                    var nextIntensitySection = MusicData.FilteredIntensitySections[i];

                    IntensitySection? secondNextIntensitySection = null;

                    if (i < MusicData.FilteredIntensitySections.Count - 1)
                    {
                        secondNextIntensitySection = MusicData.FilteredIntensitySections[i + 1];
                    }

                    if (thisIntensitySection.IntensityLevel == nextIntensitySection.IntensityLevel)
                    {
                        continue;
                    }

                    Transition newTransition = new Transition();
                    newTransition.StartIntensityLevel = thisIntensitySection.IntensityLevel;
                    newTransition.EndIntensityLevel = nextIntensitySection.IntensityLevel;

                    bool addLastMediumTransition = false;

                    Transition? extraTransition = null;

                    if (secondNextIntensitySection != null)
                    {
                        if (thisIntensitySection.IntensityLevel == IntensityLevel.High 
                            && nextIntensitySection.IntensityLevel == IntensityLevel.Low 
                            && secondNextIntensitySection.Value.IntensityLevel == IntensityLevel.High)
                        {
                            var min_angel_jump_silence_time = MusicData.SecondsToSamples(0);
                            var max_angel_jump_silence_time = MusicData.SecondsToSamples(8);

                            if (nextIntensitySection.Length >= min_angel_jump_silence_time 
                                &&  nextIntensitySection.Length <= max_angel_jump_silence_time)
                            {
                                addLastMediumTransition = true;
                                newTransition.IsAngelJump = true;
                                newTransition.EndIntensityLevel = secondNextIntensitySection.Value.IntensityLevel;
                        
                                newTransition.Start = MusicData.GetSafeSampleID(thisIntensitySection.End);
                                newTransition.End = MusicData.GetSafeSampleID(secondNextIntensitySection.Value.Start);

                                ++i; // skip
                            }
                        }
                    }
                    else
                    {
                        // Create End transition

                        if (nextIntensitySection.IntensityLevel != IntensityLevel.Low)
                        {
                            int minLng = minBlockSamplesToKeepEndBitOfTransition + defaultTransitionMiddleSamples;
                            
                            if (nextIntensitySection.Length < minLng)
                            {
                                newTransition.EndIntensityLevel = IntensityLevel.Low;
                            }
                            else
                            {
                                Transition t = new Transition();
                                t.StartIntensityLevel = newTransition.EndIntensityLevel;
                                t.EndIntensityLevel = IntensityLevel.Low;
                                t.Start = MusicData.MusicInfo.TotalSamples - 1 - minBlockSamplesToKeepEndBitOfTransition;
                                t.End = t.Start + defaultTransitionSamples;

                                extraTransition = t;
                            }
                        }
                    }

                    if (addLastMediumTransition)
                    {
                        AngelJumpInfo angelInfo = new AngelJumpInfo();
                        angelInfo.StartSampleID = newTransition.Start;
                        angelInfo.EndSampleID = newTransition.End;
                        Track.AngelJumps.Add(angelInfo);

                        bool added = AddTransition(newTransition);

                        if (!added)
                        {
                            Console.WriteLine("Invalid angel jump transition");
                        }
                        
                        if (i == MusicData.FilteredIntensitySections.Count - 1)
                        {
                            int minLng = minBlockSamplesToKeepEndBitOfTransition + defaultTransitionMiddleSamples;

                            if (secondNextIntensitySection.Value.Length >= minLng)
                            {
                                Transition t = new Transition();
                                t.StartIntensityLevel = newTransition.EndIntensityLevel;
                                t.EndIntensityLevel = IntensityLevel.Low;
                                t.Start = MusicData.MusicInfo.TotalSamples - 1 - minBlockSamplesToKeepEndBitOfTransition;
                                t.End = t.Start + defaultTransitionSamples;
                                
                                AddTransition(t, true);
                            }
                        }
                    }
                    else
                    {
                        if (newTransition.StartIntensityLevel == IntensityLevel.VeryHigh)
                        {
                            if (newTransition.EndIntensityLevel == IntensityLevel.High)
                            {
                                newTransition.Start = MusicData.GetSafeSampleID(thisIntensitySection.End - defaultTransitionMiddleSamples);
                                newTransition.End = MusicData.GetSafeSampleID(thisIntensitySection.End + defaultTransition34Samples);
                            }
                            else if (newTransition.EndIntensityLevel == IntensityLevel.Medium)
                            {
                                newTransition.Start = MusicData.GetSafeSampleID(thisIntensitySection.End - defaultTransitionMiddleSamples);
                                newTransition.End = MusicData.GetSafeSampleID(thisIntensitySection.End + defaultTransition34Samples);
                            }
                            else
                            {
                                newTransition.Start = MusicData.GetSafeSampleID(thisIntensitySection.End - defaultTransitionMiddleSamples);
                                newTransition.End = MusicData.GetSafeSampleID(thisIntensitySection.End + defaultTransitionMiddleSamples);
                            }
                        }
                        else if (newTransition.EndIntensityLevel == IntensityLevel.VeryHigh)
                        {
                            newTransition.Start = MusicData.GetSafeSampleID(thisIntensitySection.End - defaultTransitionMiddleSamples);

                            if (newTransition.StartIntensityLevel == IntensityLevel.Low)
                            {
                                newTransition.End = MusicData.GetSafeSampleID(thisIntensitySection.End + defaultTransitionMiddleSamples);
                            }
                            else
                            {
                                newTransition.End = MusicData.GetSafeSampleID(thisIntensitySection.End + defaultTransition34Samples);
                            }
                        }
                        else if (newTransition.StartIntensityLevel == IntensityLevel.High && newTransition.EndIntensityLevel == IntensityLevel.Low)
                        {
                            // larger transition lag to allow player to switch to mid-high intensity before the transition starts
                            newTransition.Start = MusicData.GetSafeSampleID(thisIntensitySection.End - defaultTransitionMiddleSamples);
                            newTransition.End = MusicData.GetSafeSampleID(thisIntensitySection.End + defaultTransitionSamples);
                        }
                        else
                        {
                            newTransition.Start = MusicData.GetSafeSampleID(thisIntensitySection.End - defaultTransitionMiddleSamples);
                            newTransition.End = MusicData.GetSafeSampleID(thisIntensitySection.End + defaultTransitionMiddleSamples);
                        }

                        AddTransition(newTransition);

                        if (extraTransition != null)
                        {
                            AddTransition(extraTransition.Value, true);
                        }
                    }
                }
            }

            ValidateTransitions();
        }

        public void ValidateTransitions()
        {
            for (int i = 1; i < Track.Transitions.Count; i++)
            {
                var tLast = Track.Transitions[i - 1];
                var tNext = Track.Transitions[i];
                
                if (tLast.EndIntensityLevel != tNext.StartIntensityLevel)
                {
                    Console.WriteLine("ERROR, invalid transition consistency! Forcing fix");

                    tLast.EndIntensityLevel = tNext.StartIntensityLevel;

                    Track.Transitions[i - 1] = tLast;
                }
            }
        }

        private bool AddTransition(Transition transition, bool ignoreValidityCheck = false)
        {
            float minTransitionTimeDistance = 0.5f;
            
            if (ignoreValidityCheck || IsValidTransition(transition, minTransitionTimeDistance))
            {
                bool addedAtEnd = false;

                for (int i = 0; i < Track.Transitions.Count; i++)
                {
                    var t = Track.Transitions[i];

                    if (transition.Start < t.Start)
                    {
                        Track.Transitions.Insert(i, transition);
                        addedAtEnd = true;

                        break;
                    }
                }

                if (!addedAtEnd)
                {
                    Track.Transitions.Add(transition);
                }

                return true;
            }

            Console.WriteLine("Invalid transition detected: " + transition.Start);

            return false;
        }

        private bool IsValidTransition(Transition transition, float minTimeDistance)
        {
            var minSampleDistance = MusicData.SecondsToSamples(minTimeDistance);
            
            foreach (var t in Track.Transitions)
            {
                if ((transition.Start >= t.Start && transition.Start <= t.End) || 
                    (transition.End >= t.Start && transition.End <= t.End) ||
                    (transition.Start <= t.Start && transition.End >= t.End))
                {
                    return false;
                }

                var dAfter = Math.Abs(transition.End - t.Start);
                var dBefore = Math.Abs(transition.Start - t.End);

                if (dAfter < minSampleDistance || dBefore < minSampleDistance)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region VOICE

        private void LoadHeldSegments()
        {
            int? start = null;

            for (int i = 0; i <= MusicData.MusicInfo.TotalSamples; i++)
            {
                bool currentSampleIsVoiceHeld = false;

                if (i < MusicData.MusicInfo.TotalSamples)
                {
                    currentSampleIsVoiceHeld = MusicData.Samples[i].IsVoiceHeld;
                }

                if (currentSampleIsVoiceHeld && start == null)
                {
                    start = i;
                }
                else if ((!currentSampleIsVoiceHeld || i == MusicData.MusicInfo.TotalSamples) && start != null)
                {
                    VoiceHeldSegment segment = new VoiceHeldSegment();
                    segment.StartSampleID = (int)start;
                    segment.EndSampleID = i - 1;
                    segment.BandsTotal = 4;

                    Track.VoiceHeldSegments.Add(segment);
                    
                    start = null;
                }
            }
        }
        
        private int GetMinHeldNoteSizeInSamples(IntensityLevel level)
        {
            var minSizeReductionTime = MusicData.SecondsToSamples(0.3f);

            switch (level)
            {
                case IntensityLevel.Low:
                    minSizeReductionTime = MusicData.SecondsToSamples(0.30f);
                    break;
            }

            return minSizeReductionTime;
        }

        private int GetMinSamplesForHeldFusion(IntensityLevel level)
        {
            var minTimeToFuseHeldNotes = MusicData.SecondsToSamples(0.4f);

            switch (level)
            {
                case IntensityLevel.Low:
                    minTimeToFuseHeldNotes = MusicData.SecondsToSamples(0.1f);
                    break;
                case IntensityLevel.High:
                    minTimeToFuseHeldNotes = MusicData.SecondsToSamples(0.46f);
                    break;
                case IntensityLevel.VeryHigh:
                    minTimeToFuseHeldNotes = MusicData.SecondsToSamples(0.46f);
                    break;
            }

            return minTimeToFuseHeldNotes;
        }

        private void AddObstacleToListFromHeldSegment(int startID, int endID)
        {
            if (endID < startID)
            {
                return;
            }

            Obstacle lastObstacle = null;

            if (Track.Obstacles.Count > 0)
            {
                lastObstacle = Track.Obstacles[Track.Obstacles.Count - 1];
            }

            int intensitySectionID = -1;
            var obstacleIntensityLevel = GetIntensityLevelFromTransitionsList(startID, out intensitySectionID);

            var minSizeReductionTime = GetMinHeldNoteSizeInSamples(obstacleIntensityLevel);
            var minTimeToFuseHeldNotes = GetMinSamplesForHeldFusion(obstacleIntensityLevel);
            
            PointI? extraSegment = null;
            Obstacle obstacle = new Obstacle(Track, obstacleIntensityLevel, startID, endID, false);
            obstacle.IntensitySectionID = intensitySectionID;

            bool isLightOrb = obstacle.IntensityLevel == IntensityLevel.Low;

            if (obstacle.IntensityLevel == IntensityLevel.VeryHigh && obstacle.Size == 1)
            {
                isLightOrb = true;
            }

            obstacle.IsLightOrb = isLightOrb;

#if USE_ENERGY_PEAKS_V2
            if (obstacle.IntensityLevel == IntensityLevel.Low && Track.DifficultyRules.EnergyPeaksAdjustments != EnergyPeaksAdjustments.Disabled)
            {
                var lowBeatMinSize = MusicData.SecondsToSamples(GetMinSpaceTimeForLoudness(obstacle.IntensityLevel).Y);

                for (int i = obstacle.StartSampleID + 1; i <= obstacle.EndSampleID + lowBeatMinSize; i++)
                {
                    if (i >= MusicData.MusicInfo.TotalSamples)
                    {
                        break;
                    }

                    var peak = Math.Max(MusicData.Samples[i].LevelDelta, MusicData.Samples[i].VoiceLevelDelta);
                    
                    if (peak < BeatDeltaThresholds[5])
                    {
                        continue;
                    }

                    var onsetID = obstacle.StartSampleID;

                    if (i > (obstacle.EndSampleID - (lowBeatMinSize / 2)))
                    {
                        var newEndID = i - MusicData.SecondsToSamples(GetMinSpaceTimeForLoudness(obstacle.IntensityLevel).Y);
                        obstacle.EndSampleID = newEndID;
                        obstacle.HasBeenReduced = true;
                    }

                    if (i - obstacle.StartSampleID <= 2 && peak > MusicData.Samples[obstacle.StartSampleID].LevelDelta)
                    {
                        obstacle.StartSampleID = i;
                    }
                    else
                    {
                        var newEndID = i - MusicData.SecondsToSamples(GetMinSpaceTimeForLoudness(obstacle.IntensityLevel).Y);
                        obstacle.EndSampleID = newEndID;
                        obstacle.HasBeenReduced = true;
                        extraSegment = new PointI(i, endID);
                    }
                }
            }
#endif

            bool ignoreObstacle = false;

            if (lastObstacle != null)
            {
                var delta = obstacle.StartSampleID - lastObstacle.EndSampleID - 1;

                if (delta <= minTimeToFuseHeldNotes)
                {
                    var extraRoomNeeded = minTimeToFuseHeldNotes - delta;

                    if (lastObstacle.EndSampleID - extraRoomNeeded - lastObstacle.StartSampleID >= minSizeReductionTime)
                    {
                        lastObstacle.EndSampleID = lastObstacle.EndSampleID - extraRoomNeeded;
                        lastObstacle.HasBeenReduced = true;
                    }
                    else
                    {
                        lastObstacle.EndSampleID = obstacle.EndSampleID;
                        ignoreObstacle = true;
                    }


                    if (lastObstacle.StartSampleID >= lastObstacle.EndSampleID)
                    {
                        lastObstacle.EndSampleID = lastObstacle.StartSampleID + 1;
                    }
                }
            }

            if (!ignoreObstacle)
            {
                if (obstacle.Size >= minSizeReductionTime)
                {
                    Track.Obstacles.Add(obstacle);
                }
            }

            if (extraSegment != null)
            {
                AddObstacleToListFromHeldSegment(extraSegment.Value.X, extraSegment.Value.Y);
            }
        }

        private PointI GetMinSampleTimesBeforeTransition(IntensityLevel transitionStartIntensity, IntensityLevel transitionEndtIntensity, bool isAngelJump = false)
        {
            PointF minSecondsSilenceBeforeTransitionStart = PointF.Zero;

            minSecondsSilenceBeforeTransitionStart.X = 0.1f;
            minSecondsSilenceBeforeTransitionStart.Y = 0.5f;

            if (transitionStartIntensity == IntensityLevel.Low)
            {
                minSecondsSilenceBeforeTransitionStart.X = 0.15f;
                minSecondsSilenceBeforeTransitionStart.Y = 0.15f;
            }

            if (isAngelJump)
            {
                minSecondsSilenceBeforeTransitionStart.X = minSecondsSilenceBeforeTransitionStart.X * 2;
                minSecondsSilenceBeforeTransitionStart.Y = minSecondsSilenceBeforeTransitionStart.Y * 2;
            }

            PointI minSamplesSilenceBeforeTransitionStart = new PointI(MusicData.SecondsToSamples(minSecondsSilenceBeforeTransitionStart.X), MusicData.SecondsToSamples(minSecondsSilenceBeforeTransitionStart.Y));

            if (minSamplesSilenceBeforeTransitionStart.X < 1)
            {
                minSamplesSilenceBeforeTransitionStart.X = 1;
            }

            if (minSamplesSilenceBeforeTransitionStart.Y < 1)
            {
                minSamplesSilenceBeforeTransitionStart.Y = 1;
            }

            return minSamplesSilenceBeforeTransitionStart;
        }

        private PointI GetMinSampleTimesAfterTransition(IntensityLevel transitionStartIntensity, IntensityLevel transitionEndtIntensity, bool isAngelJump = false)
        {
            PointF minSecondsSilenceBetweenTransitions = PointF.Zero;

            minSecondsSilenceBetweenTransitions.X = 0.1f;
            minSecondsSilenceBetweenTransitions.Y = 0.1f;

            if (transitionStartIntensity == IntensityLevel.Low && transitionEndtIntensity == IntensityLevel.Low)
            {
                minSecondsSilenceBetweenTransitions.X = minSecondsSilenceBetweenTransitions.Y = 0.15f;
            }

            if (transitionStartIntensity == IntensityLevel.VeryHigh)
            {
                minSecondsSilenceBetweenTransitions.X = 0.45f;
                minSecondsSilenceBetweenTransitions.Y = 0.45f;
            }

            if (isAngelJump)
            {
                minSecondsSilenceBetweenTransitions.X = minSecondsSilenceBetweenTransitions.X * 4;
                minSecondsSilenceBetweenTransitions.Y = minSecondsSilenceBetweenTransitions.Y * 4;
            }

            PointI minSamplesSilenceBetweenTransitions = new PointI(MusicData.SecondsToSamples(minSecondsSilenceBetweenTransitions.X), MusicData.SecondsToSamples(minSecondsSilenceBetweenTransitions.Y));

            if (minSamplesSilenceBetweenTransitions.X < 1)
            {
                minSamplesSilenceBetweenTransitions.X = 1;
            }

            if (minSamplesSilenceBetweenTransitions.Y < 1)
            {
                minSamplesSilenceBetweenTransitions.Y = 1;
            }

            return minSamplesSilenceBetweenTransitions;
        }

        private void LoadObstacles()
        {
            int percentage = 0;
            
            var minSamplesSilenceBeforeTransitionStart = GetMinSampleTimesBeforeTransition(IntensityLevel.Low, IntensityLevel.Low);
            
            minSamplesSilenceBeforeTransitionStart = PointI.Zero;

            int maxSamplesSilenceFromStartToEnd = MusicData.SecondsToSamples(1f);

            // Held objects
            for (int i = 0; i < Track.VoiceHeldSegments.Count; i++)
            {
                VoiceHeldSegment segment = Track.VoiceHeldSegments[i];
                int start = segment.StartSampleID;
                int end = segment.EndSampleID;
                bool ignoreSegment = false;

                if (end > MusicData.MusicInfo.TotalSamples - maxSamplesSilenceFromStartToEnd - 1)
                {
                    end = MusicData.MusicInfo.TotalSamples - maxSamplesSilenceFromStartToEnd - 1;

                    if (end <= segment.StartSampleID)
                    {
                        ignoreSegment = true;
                    }
                }

                if (start < minSamplesSilenceBeforeTransitionStart.Y)
                {
                    if (end > minSamplesSilenceBeforeTransitionStart.Y)
                    {
                        segment.StartSampleID = minSamplesSilenceBeforeTransitionStart.Y;
                        start = segment.StartSampleID;
                    }
                    else
                    {
                        ignoreSegment = true;
                    }
                }

                if (!ignoreSegment)
                {
                    for (int j = 0; j < Track.Transitions.Count; j++)
                    {
                        var t = Track.Transitions[j];

                        var minTimeBeforeStart = GetMinSampleTimesBeforeTransition(t.StartIntensityLevel, t.EndIntensityLevel, t.IsAngelJump);
                        var minTimeAfterEnd = GetMinSampleTimesAfterTransition(t.StartIntensityLevel, t.EndIntensityLevel, t.IsAngelJump);

                        Vector2 minMaxTransitionTimes = new Vector2(t.Start - minTimeBeforeStart.Y, t.End + minTimeAfterEnd.Y);
                        Vector2 minMaxHeldSegmentTimes = new Vector2(start, end);

                        if (Utils.IsSegmentIntersection(minMaxHeldSegmentTimes, minMaxTransitionTimes))
                        {
                            ignoreSegment = true;

                            if (segment.StartSampleID <= t.Start - minTimeBeforeStart.Y && segment.EndSampleID > t.Start - minTimeBeforeStart.Y)
                            {
                                start = segment.StartSampleID;
                                end = t.Start - minTimeBeforeStart.Y;
                                AddObstacleToListFromHeldSegment(start, end);
                            }

                            if (segment.EndSampleID <= (t.End + minTimeAfterEnd.Y))
                            {
                                break;
                            }

                            int segmentSafeEndID = -1;

                            if (j == Track.Transitions.Count - 1)
                            {
                                var safeHeldBeats = GetMinSampleTimesBeforeTransition(t.EndIntensityLevel, t.EndIntensityLevel, t.IsAngelJump);

                                segmentSafeEndID = MusicData.GetSafeSampleID(MusicData.MusicInfo.TotalSamples - safeHeldBeats.Y);
                            }
                            else
                            {
                                var safeHeldBeats = GetMinSampleTimesBeforeTransition(t.EndIntensityLevel, Track.Transitions[j + 1].StartIntensityLevel, t.IsAngelJump);

                                segmentSafeEndID = MusicData.GetSafeSampleID(Track.Transitions[j + 1].Start - safeHeldBeats.Y);
                            }

                            start = t.End + minTimeAfterEnd.Y;
                            end = segment.EndSampleID;

                            if (end > segmentSafeEndID)
                            {
                                end = segmentSafeEndID;
                            }

                            AddObstacleToListFromHeldSegment(start, end);

                            break;
                        }
                    }
                }

                if (!ignoreSegment)
                {
                    AddObstacleToListFromHeldSegment(start, end);
                }
                else
                {
                    Track.IgnoredBeats.Add(start);
                }
            
                int newPercentage = (int)Math.Round((double)i / (double)Track.VoiceHeldSegments.Count * 25, 0);

                if (newPercentage != percentage)
                {
                    percentage = newPercentage;
                    OnLoadingStatusChanged(TrackGeneratorLoadingStatus.LoadingObstacles, newPercentage);
                }
            }

            int percentage_step = 25;

            // Angel jumps
            for (int i = 0; i < Track.AngelJumps.Count; i++)
            {
                AngelJumpInfo angelInfo = Track.AngelJumps[i];

                int intensitySectionID = -1;
                var obstacleIntensityLevel = GetIntensityLevelFromTransitionsList(angelInfo.StartSampleID, out intensitySectionID);

                var angelMinSizeReductionTime = GetMinHeldNoteSizeInSamples(obstacleIntensityLevel);
                GetMinSamplesForHeldFusion(obstacleIntensityLevel);

                int end = angelInfo.EndSampleID - MusicData.SecondsToSamples(0.2f);
                if (end - angelInfo.StartSampleID < angelMinSizeReductionTime)
                {
                    end = angelInfo.StartSampleID + 1;
                }

                Obstacle obstacle = new Obstacle(Track, obstacleIntensityLevel, angelInfo.StartSampleID, end, false);
                obstacle.IntensitySectionID = intensitySectionID;
                obstacle.IsAngelJump = true;

                obstacle.FixType();

                for (int j = 0; j < Track.Transitions.Count; j++)
                {
                    if (Track.Transitions[j].IsAngelJump && Track.Transitions[j].Start == angelInfo.StartSampleID)
                    {
                        Track.Transitions.RemoveAt(j);
                    }
                }

                Track.Obstacles.Add(obstacle);
                Track.Obstacles.Sort();
            }
            
            OnLoadingStatusChanged(TrackGeneratorLoadingStatus.LoadingObstacles, percentage_step);

            int beatLastEndSampleID = 0;
            Transition? beatLastTransition = null;

            IntensityLevel beatLastTransitionEndIntensityLevel = IntensityLevel.Low;

            for (int i = 0; i <= Track.Transitions.Count; i++)
            {
                Transition? transitionNext = null;

                if (i < Track.Transitions.Count)
                {
                    transitionNext = Track.Transitions[i];
                }

                minSamplesSilenceBeforeTransitionStart = GetMinSampleTimesAfterTransition(IntensityLevel.Low, IntensityLevel.Low);
                var minSamplesSilenceBetweenTransitions = GetMinSampleTimesBeforeTransition(IntensityLevel.Low, IntensityLevel.Low);
                
                if (beatLastTransition != null)
                {
                     minSamplesSilenceBeforeTransitionStart = GetMinSampleTimesAfterTransition(beatLastTransition.Value.StartIntensityLevel, beatLastTransition.Value.EndIntensityLevel, beatLastTransition.Value.IsAngelJump);
                }
                else
                {
                    minSamplesSilenceBeforeTransitionStart = PointI.Zero;
                }

                if (transitionNext != null)
                {
                    minSamplesSilenceBetweenTransitions = GetMinSampleTimesBeforeTransition(transitionNext.Value.StartIntensityLevel, transitionNext.Value.EndIntensityLevel);
                }

                int startID = beatLastEndSampleID + minSamplesSilenceBeforeTransitionStart.X;
                int safeStartID = beatLastEndSampleID + minSamplesSilenceBeforeTransitionStart.Y;

                int endID = 0;
                int safeEndID = 0;

                if (i == Track.Transitions.Count)
                {
                    minSamplesSilenceBetweenTransitions = new PointI(maxSamplesSilenceFromStartToEnd, maxSamplesSilenceFromStartToEnd);

                    endID = MusicData.MusicInfo.TotalSamples - minSamplesSilenceBetweenTransitions.X;
                    safeEndID = MusicData.MusicInfo.TotalSamples - minSamplesSilenceBetweenTransitions.Y;
                }
                else
                {
                    endID = Track.Transitions[i].Start - minSamplesSilenceBetweenTransitions.X;
                    safeEndID = Track.Transitions[i].Start - minSamplesSilenceBetweenTransitions.Y;
                }

                if (endID >= MusicData.MusicInfo.TotalSamples)
                {
                    endID = MusicData.MusicInfo.TotalSamples - minSamplesSilenceBetweenTransitions.Y;
                }

                if (endID - startID >= minSamplesSilenceBetweenTransitions.Y)
                {
                    var detectedOnsets = DetectOnsets(startID, endID, safeStartID, safeEndID, beatLastTransitionEndIntensityLevel);
                    AddObstaclesFromOnsetInfosList(detectedOnsets);
                }
            
                if (transitionNext != null)
                {
                    beatLastEndSampleID = transitionNext.Value.End;
                    beatLastTransitionEndIntensityLevel = transitionNext.Value.EndIntensityLevel;
                    beatLastTransition = transitionNext;
                }

                int newPercentage = 25 + (int)Math.Round((double)i / (double)Track.Transitions.Count * 65, 0);

                if (newPercentage != percentage)
                {
                    percentage = newPercentage;
                    OnLoadingStatusChanged(TrackGeneratorLoadingStatus.LoadingObstacles, newPercentage);
                }
            }

            Track.Obstacles.Sort();

            int minTimeToFuseHeldNotes = MusicData.SecondsToSamples(0.20f);
            int minSizeReductionTime = MusicData.SecondsToSamples(0.12f);
            int extraBeats = 0;

            Track.IgnoredBeats.Clear();

            for (int i = 0; i < Track.Obstacles.Count; i++)
            {
                var currentObstacle = Track.Obstacles[i];
                Obstacle lastObstacle = i > 0 ? Track.Obstacles[i - 1] : null;

                if (lastObstacle != null)
                {
                    if (lastObstacle.Note != currentObstacle.Note)
                    {
                        if ((int)lastObstacle.Type % 4 == (int)currentObstacle.Type % 4)
                        {
                            currentObstacle.Type = (ObstacleType)(((int)currentObstacle.Note + 1) % 4);
                            currentObstacle.FixType();
                        } 
                    }

                    if (currentObstacle.IntensityLevel == IntensityLevel.Medium || currentObstacle.IntensityLevel == IntensityLevel.High || currentObstacle.IntensityLevel == IntensityLevel.VeryHigh)
                    {
                        if (!lastObstacle.IsLightOrb)
                        {
                            var delta = currentObstacle.StartSampleID - lastObstacle.RenderingEndSampleID;
                            var requiredDelta = currentObstacle.IntensityLevel == IntensityLevel.Medium ? minTimeToFuseHeldNotes : minSizeReductionTime;

                            if (delta < requiredDelta)
                            {
                                bool mustIgnoreLocalBeat = true;

                                if (currentObstacle.Size > 1)
                                {
                                    var i_section_id = -1;
                                    var currentObstacleIntensityLevel = GetIntensityLevelFromTransitionsList(currentObstacle.StartSampleID, out i_section_id);
                                    var held_minSizeReductionTime = GetMinHeldNoteSizeInSamples(currentObstacleIntensityLevel);
                                    var extraTime = requiredDelta - delta;

                                    if (currentObstacle.Size - extraTime >= held_minSizeReductionTime)
                                    {
                                        currentObstacle.StartSampleID += extraTime;
                                        mustIgnoreLocalBeat = false;
                                    }
                                }

                                if (mustIgnoreLocalBeat)
                                {
                                    extraBeats++;
                                    Track.IgnoredBeats.Add(currentObstacle.StartSampleID);
                                    Track.Obstacles.RemoveAt(i);
                                    --i;
                                    continue;
                                }
                            }
                        }
                    }
                }

                Obstacle nextObstacle = null;

                if (i < Track.Obstacles.Count - 1)
                {
                    if (Track.Obstacles[i + 1].IntensitySectionID == currentObstacle.IntensitySectionID)
                    {
                        nextObstacle = Track.Obstacles[i + 1];
                    }
                }

                currentObstacle.FinalizeObstacle(MusicData, nextObstacle);

                int newPercentage = 90 + (int)Math.Round((double)i / (double)Track.Obstacles.Count * 10, 0);
                if (newPercentage != percentage)
                {
                    percentage = newPercentage;
                    OnLoadingStatusChanged(TrackGeneratorLoadingStatus.LoadingObstacles, newPercentage);
                }
            }

            OnLoadingStatusChanged(TrackGeneratorLoadingStatus.LoadingObstacles, 100);
        }

        private void AddObstaclesFromOnsetInfosList(List<OnsetInfo> beats)
        {
            for (int i = 0; i < beats.Count; i++)
            {
                var nextBeat = beats[i];
                int intensitySectionID = -1;
                IntensityLevel intensityLevel = GetIntensityLevelFromTransitionsList(nextBeat.SampleID, out intensitySectionID);
                Obstacle newObstacle = new Obstacle(Track, intensityLevel, nextBeat.SampleID, nextBeat.IsLightOrb);
                newObstacle.IntensitySectionID = intensitySectionID;
                Track.Obstacles.Add(newObstacle);
            }
        }

        private IntensityLevel GetIntensityLevelFromTransitionsList(int sampleID, out int sectionID)
        {
            IntensityLevel defaultIntensityLevel = IntensityLevel.Low;

            sectionID = 0;
            
            for (int i = 0; i < Track.Transitions.Count; i++)
            {
                var prevTrans = Track.Transitions[i];

                int middleSampleID = prevTrans.Start + (prevTrans.End - prevTrans.Start) / 2;

                if (sampleID < middleSampleID)
                {
                    return prevTrans.StartIntensityLevel;
                }

                defaultIntensityLevel = prevTrans.EndIntensityLevel;
                ++sectionID;
            }

            return defaultIntensityLevel;
        }

        private Point GetNeighborBeats(List<int> beats, int target)
        {
            int prev = -1000;
            int next = MusicData.MusicInfo.TotalSamples + 1000;

            for (int i = 0; i < beats.Count; i++)
            {
                int beat = beats[i];

                if (beat < target)
                {
                    prev = Math.Max(prev, beat);
                }
                else if (beat > target)
                {
                    next = Math.Min(next, beat);
                }
            }

            return new Point(prev, next);
        }

        private PointF GetMinSpaceTimeForLoudness(IntensityLevel loudness)
        {
            var currentRule = Track.DifficultyRules.EnergyPeaksAdjustments;

            switch (loudness)
            {
                case IntensityLevel.VeryHigh:
                    if (currentRule == EnergyPeaksAdjustments.Disabled)
                    {
                        return new PointF(0.48f, 0.26f);
                    }

                    if (currentRule == EnergyPeaksAdjustments.HighDensity)
                    {
                        return new PointF(0.3f, 0.2f);
                    }

                    return new PointF(0.45f, 0.2f);
                case IntensityLevel.High:
                    if (currentRule == EnergyPeaksAdjustments.Disabled)
                    {
                        return new PointF(0.48f, 0.26f);
                    }

                    if (currentRule == EnergyPeaksAdjustments.HighDensity)
                    {
                        return new PointF(0.3f, 0.2f);
                    }

                    return new PointF(0.45f, 0.2f);
                case IntensityLevel.Medium:
                    if (currentRule == EnergyPeaksAdjustments.Disabled)
                    {
                        return new PointF(0.43f, 0.26f);
                    }

                    if (currentRule == EnergyPeaksAdjustments.HighDensity)
                    {
                        return new PointF(0.3f, 0.2f);
                    }

                    return new PointF(0.40f, 0.2f);
                default:
                    if (currentRule == EnergyPeaksAdjustments.Disabled)
                    {
                        return new PointF(0.26f, 0.26f);
                    }

                    if (currentRule == EnergyPeaksAdjustments.HighDensity)
                    {
                        return new PointF(0.17f);
                    }

                    return new PointF(0.2f);
            }
        }

        private Vector2 IsObstacleNearby(int beatSampleID, int safeDistanceSamples, int minDistanceSamples, bool resizeLongObstacles)
        {
            Vector2 result = Vector2.Zero;

            foreach (Obstacle obstacle in Track.Obstacles)
            {
                int selfDistanceToStart = obstacle.StartSampleID - beatSampleID;
                int selfDistanceToEnd = obstacle.EndSampleID - beatSampleID;
                int absDeltaStart = Math.Abs(selfDistanceToStart);
                int absDeltaEnd = Math.Abs(selfDistanceToEnd);

                if (absDeltaStart < safeDistanceSamples || (obstacle.Size > 1 && ((absDeltaEnd < safeDistanceSamples) || (beatSampleID >= obstacle.StartSampleID && beatSampleID <= obstacle.EndSampleID))))
                {
                    if ((selfDistanceToStart > 0 && selfDistanceToStart >= minDistanceSamples) || (selfDistanceToEnd < 0 && absDeltaEnd >= minDistanceSamples * 2))
                    {
                        result.Y = 1;
                        continue;
                    }
                    
                    if (resizeLongObstacles && selfDistanceToEnd < -minDistanceSamples && (obstacle.Size > minDistanceSamples * 2))
                    {
                        var newEndID = beatSampleID - minDistanceSamples * 2;

                        var intensity = obstacle.IntensityLevel;
                        var minSizeReductionTime = GetMinHeldNoteSizeInSamples(intensity);

                        var currentBeatSize = newEndID - obstacle.StartSampleID + 1;

                        if (currentBeatSize >= minSizeReductionTime)
                        {
                            obstacle.EndSampleID = newEndID;
                            obstacle.HasBeenReduced = true;
                            result.Y = 1;
                        }
                        else
                        {
                            result.X = 1;
                            break;
                        }

                        continue;
                    }

                    result.X = 1;
                    break;
                }
            }
            
            return result;
        }
        
        private Vector2 IsOnsetNearby(List<OnsetInfo> onsetsList, int beatSampleID, IntensityLevel intensity, int safeDistanceSamples, int minDistanceSamples)
        {
            int deltaSamplesForEachDifficultyLevel = MusicData.SecondsToSamples(0.06f);

            if (deltaSamplesForEachDifficultyLevel < 1)
            {
                deltaSamplesForEachDifficultyLevel = 1;
            }

            Vector2 result = Vector2.Zero;
            var totalLevelDelta = Math.Max(MusicData.Samples[beatSampleID].LevelDelta, MusicData.Samples[beatSampleID].VoiceLevelDelta);

            foreach (OnsetInfo onset in onsetsList)
            {
                var onsetThresholdID = 0;

                for (int i = 0; i < BeatDeltaThresholds.Length; i++)
                {
                    if (totalLevelDelta >= BeatDeltaThresholds[i])
                    {
                        break;
                    }
                    
                    onsetThresholdID++;   
                }

                int extraAdditionalDistance = 0;
                int minOnset = 4;

                if (Track.DifficultyRules.EnergyPeaksAdjustments == EnergyPeaksAdjustments.Disabled)
                {
                    minOnset = 0;
                }

                if (Track.DifficultyRules.EnergyPeaksAdjustments == EnergyPeaksAdjustments.RegularDensity)
                {
                    minOnset = 1;
                }
                
                if (onsetThresholdID > minOnset)
                {
                    extraAdditionalDistance = deltaSamplesForEachDifficultyLevel * (onsetThresholdID - minOnset);
                }

                int dOnset = Math.Abs(onset.SampleID - beatSampleID);
                int absDeltaOnset = Math.Abs(dOnset);

                if (absDeltaOnset < safeDistanceSamples + extraAdditionalDistance)
                {
                    if (dOnset > 0 && dOnset >= minDistanceSamples + extraAdditionalDistance)
                    {
                        result.Y = 1;
                        continue;
                    }
                    
                    result.X = 1;
                    break;
                }
            }

            return result;
        }

        private List<OnsetInfo> DetectOnsets(int startID, int endID, int safeStartID, int safeEndID, IntensityLevel intensity)
        {
            var stableBPM = MusicData.MusicInfo.BPMConfidence;

            if (MusicData.BPMStability <= BPMStability.Medium || (intensity == IntensityLevel.Low && MusicData.BPMStability <= BPMStability.Perfect))
            {
                List<PointIF> sortedPeaksList = new List<PointIF>();

                for (int i = startID; i <= endID; i++)
                {
                    var sampleLevel = Math.Max(MusicData.Samples[i].LevelDelta, MusicData.Samples[i].VoiceLevelDelta);

                    sampleLevel = Math.Max(sampleLevel, MusicData.Samples[i].BassAndSnareBestDelta * 0.2f);
                    
                    if (sampleLevel > 0.001f)
                    {
                        sortedPeaksList.Add(new PointIF(i, sampleLevel));
                    }
                }

                sortedPeaksList.Sort();
                sortedPeaksList.Reverse();

                // Beats detection, level 1
                List<OnsetInfo> onsetsList = new List<OnsetInfo>();
                bool detectedAtLevel = DetectOnsetsAboveThreshold(onsetsList, sortedPeaksList, startID, endID, safeStartID, safeEndID, intensity);

                if (detectedAtLevel)
                {
                    return onsetsList;
                }
            }

            // beats detection, level 2
            List<OnsetInfo> onsetsList2 = new List<OnsetInfo>();

            DetectOnsetsOnTempo(onsetsList2, startID, endID, safeStartID, safeEndID, intensity);

            return onsetsList2;
        }

        private bool DetectOnsetsAboveThreshold(List<OnsetInfo> onsetsList, List<PointIF> sortedLevelDeltas, int startID, int endID, int safeStartID, int safeEndID, IntensityLevel intensity)
        {
            float onsetDistanceThreshold = 0;
            float onsetThreshold = 0;

            switch (intensity)
            {
                case IntensityLevel.Low:
                    onsetDistanceThreshold = 0.09f;
                    onsetThreshold = 0.074f;
                    break;
                case IntensityLevel.Medium:
                    onsetDistanceThreshold = 0.05f;
                    onsetThreshold = 0.05f;
                    break;
                case IntensityLevel.High:
                case IntensityLevel.VeryHigh:
                    onsetDistanceThreshold = 0.010f;
                    onsetThreshold = 0.02f;
                    break;
            }

            PointF minSpaceTimeForLoudness = GetMinSpaceTimeForLoudness(intensity);
            int minSafeDistanceContainsCoSamples = MusicData.SecondsToSamples(minSpaceTimeForLoudness.X);
            int minSafeDistanceOnsetContainsCoSamples = MusicData.SecondsToSamples(minSpaceTimeForLoudness.Y);

            for (int i = 0; i < sortedLevelDeltas.Count; i++)
            {
                int sampleIndex = sortedLevelDeltas[i].X;
                var sample = MusicData.Samples[sampleIndex];

                if (sample.LevelDelta < onsetDistanceThreshold && sample.VoiceLevelDelta < onsetThreshold && sample.BassAndSnareBestDelta * 0.2f < onsetDistanceThreshold)
                {
                    continue;
                }

                bool isLightOrb = intensity == IntensityLevel.Low;
                Vector2 resultDist = IsObstacleNearby(sampleIndex, minSafeDistanceContainsCoSamples, minSafeDistanceOnsetContainsCoSamples, false);
                Vector2 resultDistOnset = IsOnsetNearby(onsetsList, sampleIndex, intensity, minSafeDistanceContainsCoSamples, minSafeDistanceOnsetContainsCoSamples);

                if (resultDist.X == 0 && resultDistOnset.X == 0)
                {
                    if (resultDist.Y != 0 || resultDistOnset.Y != 0)
                    {
                        isLightOrb = true;
                    }

                    if (sampleIndex < safeStartID || sampleIndex > safeEndID)
                    {
                        isLightOrb = true;
                    }

                    OnsetInfo beatInfo = new OnsetInfo();
                    beatInfo.SampleID = sampleIndex;
                    beatInfo.IsLightOrb = isLightOrb;
                    beatInfo.IsIgnored = false;
                    beatInfo.IsTempoBeat = false;
                    onsetsList.Add(beatInfo);
                }
            }

            onsetsList.Sort();

            int evenBeatsCounter = 0;
            int evenBeats = 1;

            if (Track.DifficultyRules.EnergyPeaksAdjustments == EnergyPeaksAdjustments.HighDensity)
            {
                evenBeats = 3;
            }

            for (int i = 0; i < onsetsList.Count; i++)
            {
                if (!onsetsList[i].IsLightOrb)
                {
                    var isLast = false;

                    if (evenBeatsCounter > 0)
                    {
                        isLast = true;
                    }
                    
                    if (evenBeatsCounter >= evenBeats)
                    {
                        evenBeatsCounter = 0;
                    }
                    else
                    {
                        evenBeatsCounter++;
                    }

                    if (isLast)
                    {
                        var onset = onsetsList[i];
                        onset.IsLightOrb = true;
                        onsetsList[i] = onset;
                    }

                    continue;
                }

                evenBeatsCounter++;

                if (evenBeatsCounter >= evenBeats)
                {
                    evenBeatsCounter = 0;
                    continue;
                }
            }

            if (intensity == IntensityLevel.Low && MusicData.BPMStability >= BPMStability.Good)
            {
                return SectionNotOnBeat(onsetsList, sortedLevelDeltas, startID, endID, safeStartID, safeEndID, intensity);
            }
            
            return true;
        }

        private bool SectionNotOnBeat(List<OnsetInfo> onsetsList, List<PointIF> sortedLevelDeltas, int startID, int endID, int safeStartID, int safeEndID, IntensityLevel intensity)
        {
            List<OnsetInfo> testOnSetsList = new List<OnsetInfo>();

            DetectOnsetsOnTempo(testOnSetsList, startID, endID, safeStartID, safeEndID, intensity);
            
            int safeBeatsBefore = 0;
            int safeBeatsAfter = 0;

            for (int i = 0; i < MusicData.Beats.Count; i++)
            {
                if (MusicData.Beats[i] <= safeStartID)
                {
                    safeBeatsBefore = i;
                }

                if (MusicData.Beats[i] > safeEndID)
                {
                    break;
                }

                safeBeatsAfter = i;
            }

            int totalOnBeatOnsets = 0;
            int totalOffBeatEditorOnsets = 0;

            int totalSafeBeats = safeBeatsAfter - safeBeatsBefore;

            if (totalSafeBeats >= 3)
            {
                for (int i = safeBeatsBefore; i < safeBeatsAfter; i++)
                {
                    var onBeat = false;
                    var offBeat = false;
                    var beatSampleA = MusicData.Beats[i];
                    var beatSampleB = MusicData.Beats[i + 1];

                    for (int j = 0; j < testOnSetsList.Count; j++)
                    {
                        if (testOnSetsList[j].SampleID == MusicData.Beats[i])
                        {
                            onBeat = true;
                            break;
                        }
                    }

                    if (onBeat)
                    {
                        totalOnBeatOnsets++;
                        continue;
                    }
                    else
                    {
                        for (int j = 0; j < onsetsList.Count; j++)
                        {
                            var onsetID = onsetsList[j].SampleID;

                            if (onsetID > beatSampleA && onsetID < beatSampleB)
                            {
                                offBeat = true;
                                break;
                            }
                        }

                        if (offBeat)
                        {
                            totalOffBeatEditorOnsets++;
                            continue;
                        }

                        continue;
                    }
                }

                if (totalOnBeatOnsets > 3)
                {
                    if (totalOffBeatEditorOnsets == 0)
                    {
                        totalOffBeatEditorOnsets = 1;
                    }

                    float ratio = (float)totalOnBeatOnsets / (float)totalOffBeatEditorOnsets;

                    if (ratio >= 5)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private void DetectOnsetsOnTempo(List<OnsetInfo> onsetsList, int startID, int endID, int safeStartID, int safeEndID, IntensityLevel intensity)
        {
            if (MusicData.Beats.Count == 0)
            {
                return;
            }

            float onsetDistanceThreshold = 0;
            float onsetThreshold = 0;

            switch (intensity)
            {
                case IntensityLevel.Low:
                    onsetDistanceThreshold = 0.06f;
                    onsetThreshold = 0.04f;
                    break;
                case IntensityLevel.Medium:
                    onsetDistanceThreshold = 0.03f;
                    onsetThreshold = 0.04f;
                    break;
                case IntensityLevel.High:
                    onsetDistanceThreshold = 0.008f;
                    onsetThreshold = 0.02f;
                    break;
            }

            PointF minSpaceTimeForLoudness = GetMinSpaceTimeForLoudness(intensity);
            int minSafeDistanceContainsCoSamples = MusicData.SecondsToSamples(minSpaceTimeForLoudness.X);
            int minSafeDistanceOnsetContainsCoSamples = MusicData.SecondsToSamples(minSpaceTimeForLoudness.Y);
            var double_bpm = Math.Round(MusicData.MusicInfo.BPM / 60d * MusicData.MusicInfo.SamplesPerSeconds);

            var bpm_bar_start_id = MusicData.BPMBarStartBeatID;
            var bpm_bar_steps = 1;
            int ignoredBeats = 0;
            int processedBeats = 0;

            var forceDoubleBPM = false;

            if (MusicData.MusicInfo.BPM <= 88 && Track.DifficultyRules.TempoAdjustments == TempoAdjustments.DoubleLowTempo)
            {
                forceDoubleBPM = true;
            }
            else if (Track.DifficultyRules.TempoAdjustments == TempoAdjustments.ExtremeDensity && intensity >= IntensityLevel.Medium)
            {
                forceDoubleBPM = true;
            }
            
            bool doTempoDoubling = false;
            bool lowerOddBeat = false;

            // Check whether the bpm matches the 24th note pattern
            if ((MusicData.MusicInfo.BPM >= 154 && intensity <= IntensityLevel.Medium) || (Track.DifficultyRules.TempoAdjustments == TempoAdjustments.Disabled && MusicData.MusicInfo.BPM >= 154))
            {
                int onBeatCount = 0, offBeatCount = 0;
                float totalOnBeatLevel = 0, totalOffBeatLevel = 0;

                for (int i = 0; i < MusicData.Beats.Count; i++)
                {
                    int sampleID = MusicData.Beats[i];

                    if (sampleID < startID || sampleID > endID)
                    {
                        continue;
                    }
                    
                    float deltaLevel = MusicData.Samples[sampleID].LevelDelta;

                    if (i % 2 == bpm_bar_start_id % 2)
                    {
                        ++onBeatCount;
                        totalOnBeatLevel += deltaLevel;
                    }
                    else
                    {
                        ++offBeatCount;
                        totalOffBeatLevel += deltaLevel;
                    }
                }

                if (onBeatCount > 0) { totalOnBeatLevel /= onBeatCount; }
                if (offBeatCount > 0) { totalOffBeatLevel /= offBeatCount; }

                float oddVsEvenLevelRatio = totalOffBeatLevel / totalOnBeatLevel;

                if (oddVsEvenLevelRatio >= 1.19f)
                {
                    doTempoDoubling = true;
                    lowerOddBeat = true;
                }
                else if (oddVsEvenLevelRatio <= 0.81f || totalOnBeatLevel <= 0.12f)
                {
                    doTempoDoubling = true;
                }

                if (Track.DifficultyRules.TempoAdjustments == TempoAdjustments.Disabled && !doTempoDoubling)
                {
                    doTempoDoubling = true;
                    lowerOddBeat = oddVsEvenLevelRatio < 0.94f;
                }
            }

            if (doTempoDoubling)
            {
                bpm_bar_steps = 2;

                if (lowerOddBeat) {
                    bpm_bar_start_id = (bpm_bar_start_id + 1) % 4;
                }
            }

            int tempoOffsetBase = 0;

            if (bpm_bar_steps == 2)
            {
                tempoOffsetBase = (bpm_bar_start_id % 2 == 0) ? 0 : 1;
            }

            List<Point> beatOverrides = new List<Point>();

            if (forceDoubleBPM)
            {
                int tempoOffset = 0;

                if (Track.DifficultyRules.TempoAdjustments == TempoAdjustments.ExtremeDensity && bpm_bar_start_id < MusicData.Beats.Count)
                {
                    int firtBeatSampleID = MusicData.Beats[bpm_bar_start_id];

                    for (int i = 0; i < MusicData.Ticks.Count; i++)
                    {
                        if (MusicData.Ticks[i].SampleID == firtBeatSampleID)
                        {
                            tempoOffset = i % 8;
                            break;
                        }
                    }
                }

                for (int i = 0; i < MusicData.Ticks.Count; i++)
                {
                    int sampleID = MusicData.Ticks[i].SampleID;

                    if (i > 0)
                    {
                        int delta = (sampleID - MusicData.Ticks[i - 1].SampleID);

                        if (delta < 4)
                        {
                            continue;
                        }
                    }

                    int tempoOffsetAddition = 0;

                    if (Track.DifficultyRules.TempoAdjustments == TempoAdjustments.ExtremeDensity)
                    {
                        tempoOffsetAddition = 1;

                        if ((i - tempoOffset) % 8 == 0)
                        {
                            tempoOffsetAddition = 0;
                        }
                    }
                    else
                    {
                        if (!MusicData.Beats.Contains(sampleID))
                        {
                            tempoOffsetAddition = 1;
                        }
                    }
                    
                    beatOverrides.Add(new Microsoft.Xna.Framework.Point(sampleID, tempoOffsetAddition));
                }
            }
            else
            {
                for (int i = tempoOffsetBase; i < MusicData.Beats.Count; i += bpm_bar_steps)
                {
                    var tempoOffsetAddition = 0;

                    if (i % (2 * bpm_bar_steps) != bpm_bar_start_id % (2 * bpm_bar_steps))
                    {
                        tempoOffsetAddition += 1;
                    }

                    beatOverrides.Add(new Microsoft.Xna.Framework.Point(MusicData.Beats[i], tempoOffsetAddition));
                }
            }

            for (int i = 0; i < beatOverrides.Count; i++)
            {
                bool forceTempoBeatAddition = false;

                if (intensity == IntensityLevel.Low)
                {
                    forceTempoBeatAddition = true;
                }
                else if (beatOverrides[i].Y > 0)
                {
                    forceTempoBeatAddition = true;
                }
            
                int sampleID = beatOverrides[i].X;

                if (sampleID >= startID && sampleID <= endID)
                {
                    if (intensity == IntensityLevel.VeryHigh)
                    {
                        if (MusicData.Samples[sampleID].Level < 0.35f)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (MusicData.Samples[sampleID].LevelDelta < onsetDistanceThreshold && 
                            MusicData.Samples[sampleID].VoiceLevelDelta < onsetThreshold && 
                            MusicData.Samples[sampleID].BassAndSnareBestDelta * 0.2f < onsetDistanceThreshold)
                        {
                            ignoredBeats++;
                            continue;
                        }
                    }


                    if (sampleID < safeStartID || sampleID > safeEndID)
                    {
                        forceTempoBeatAddition = true;
                    }
                    
                    var useLargerThreshold = false;

                    if (intensity > IntensityLevel.Low)
                    {
                        if (MusicData.Samples[sampleID].LevelDelta > onsetDistanceThreshold * 4)
                        {
                            useLargerThreshold = true;
                        }
                    }

                    Vector2 resultDist = IsObstacleNearby(sampleID, minSafeDistanceContainsCoSamples, minSafeDistanceOnsetContainsCoSamples, useLargerThreshold);

                    if (resultDist.X == 0)
                    {
                        if (resultDist.Y != 0)
                        {
                            forceTempoBeatAddition = true;
                        }

                        OnsetInfo beatInfo = new OnsetInfo();
                        beatInfo.SampleID = sampleID;
                        beatInfo.IsLightOrb = forceTempoBeatAddition;
                        beatInfo.IsIgnored = false;
                        beatInfo.IsTempoBeat = true;
                        onsetsList.Add(beatInfo);
                    }
                }

                processedBeats++;
            }

            float ratioOfBeatsIgnoredDueToReasons = (float)ignoredBeats / (float)processedBeats;
        }

        #endregion

        #region RENDERING GENERATION

        private void LoadObstacleRenderingVertices()
        {
            int percentage = 75;
            
            for (int i = 0; i < Track.TrackPieces.Count; i++)
            {
                TrackPiece _piece = Track.TrackPieces[i];

                if (_piece.Obstacle != null)
                {
                    if (_piece.Obstacle.StartSampleID == i)
                    {
                        _piece.ObstacleVertices = _piece.Obstacle.GetRenderingVertices(Track.TrackPieces[_piece.Obstacle.RenderingStartSampleID], Track.TrackPieces[_piece.Obstacle.RenderingEndSampleID]);
                    }
                }

                Track.TrackPieces[i] = _piece;

                int newPercentage = 75 + (int)Math.Round(((double)i / (double)Track.TrackPieces.Count) * 25, 0);

                if (newPercentage != percentage)
                {
                    percentage = newPercentage;
                    OnLoadingStatusChanged(TrackGeneratorLoadingStatus.GeneratingTerrain, newPercentage);
                }
            }
        }

        private void LoadRenderingVertices()
        {
            int percentage = 50;

            Track.TrackVertices.Clear();
            
            bool hasHole = false;
            Color solidColor = Color.White;
            TrackPiece? lastPiece = null;
            float horizontalDelta = 2800;
            Vector2 step = new Vector2(-horizontalDelta, 0);

            AddNewQuad(ref step, Vector2.Zero, false, solidColor, false);

            bool addLeftBeak = false;

            for (int i = 0; i < Track.TrackPieces.Count; i++) {
                Vector2 start = Track.TrackPieces[i].TopLeft;
                Vector2 end = Track.TrackPieces[i].TopRight;

                if (Track.TrackPieces[i].Draw) {
                    if (i == Track.TrackPieces.Count - 1) {
                        AddNewQuad(ref step, end, true, solidColor, false);
                        AddNewQuad(ref step, new Vector2(end.X + horizontalDelta, end.Y), true, solidColor, false);
                    } else if (lastPiece != null && !lastPiece.Value.Draw) {
                        step.X -= 28f;
                        step.Y += 28f;

                        if (lastPiece.Value.Transition != null && lastPiece.Value.Transition.Value.IsAngelJump)
                        {
                            step.X -= 140f;
                        }

                        CreateLeftBorder(ref step);

                        addLeftBeak = true;
                    } else if (end.Y != start.Y) {
                        hasHole = true;
                        AddNewQuad(ref step, start, addLeftBeak, solidColor, false);
                        addLeftBeak = false;
                    } else if (hasHole) {
                        hasHole = false;
                        AddNewQuad(ref step, start, addLeftBeak, solidColor, false);
                        addLeftBeak = true;
                    }
                }
                else if (lastPiece != null && lastPiece.Value.Draw) {
                    if (Track.TrackPieces[i].Transition != null && Track.TrackPieces[i].Transition.Value.StartIntensityLevel == IntensityLevel.VeryHigh )
                    {   
                        var plrDist = 500f;
                    
                        switch (Track.TrackPieces[i].Transition.Value.EndIntensityLevel)
                        {
                            case IntensityLevel.Medium:
                                plrDist = 600;
                                break;
                            case IntensityLevel.High:
                                plrDist = 750;
                                break;
                        }

                        AddNewQuad(ref step, start + new Vector2(plrDist, 0), true, Color.White, false);
                    }
                    else
                    {
                        AddNewQuad(ref step, start, true, Color.White, false);
                    }

                    int l = 10;

                    for (int j = 1; j <= l; j++)
                    {
                        var scale = (float)j / (float)l;
                        var hOffset = new Vector2(MathHelper.SmoothStep(5, 1, scale), MathHelper.SmoothStep(0, 5, scale));
                        AddNewQuad(ref step, step + hOffset, true, Color.White, false, 1);
                    }
                } else {
                    step = end;
                }

                lastPiece = Track.TrackPieces[i];

                int newPercentage = 50 + (int)Math.Round(((double)i / (double)Track.TrackPieces.Count) * 25, 0);

                if (newPercentage != percentage)
                {
                    percentage = newPercentage;
                    OnLoadingStatusChanged(TrackGeneratorLoadingStatus.GeneratingTerrain, newPercentage);
                }
            }
        }
        
        private void CreateLeftBorder(ref Vector2 lastPos)
        {
            int l = 10;

            for (int j = l; j >= 1; j--)
            {
                var scale = (float)j / (float)l;
                var hOffset = new Vector2(MathHelper.SmoothStep(5, 1, scale), MathHelper.SmoothStep(0, -5, scale));
                AddNewQuad(ref lastPos, lastPos + hOffset, true, Color.White, false, 2);
            }
        }

        private void AddNewQuad(ref Vector2 topLeft, Vector2 topRight, bool useHighGround, Color color, bool smooth, short border = 0)
        {
            float texWidth = 1;
            float heightGround = 700;
            float texHeight = 1024;
            float borderHeight = 64;
            
            if (useHighGround) {
                heightGround = 700;
            } else {
                heightGround = 700;
            }

            heightGround *= 2;

            Vector2 bottomLeft = topLeft + new Vector2(0, heightGround);
            Vector2 bottomRight = topRight + new Vector2(0, heightGround);

            VertexPositionColorTexture[] vertices = new VertexPositionColorTexture[4];

            // Base terrain quad
            vertices[0].Position = new Vector3(topLeft.X, topLeft.Y, 0);
            vertices[0].TextureCoordinate = new Vector2(topLeft.X / texWidth, 0);

            vertices[1].Position = new Vector3(bottomLeft.X, bottomLeft.Y, 0);
            vertices[1].TextureCoordinate = new Vector2(bottomLeft.X / texWidth, 1);

            vertices[2].Position = new Vector3(topRight.X, topRight.Y, 0);
            vertices[2].TextureCoordinate = new Vector2(topRight.X / texWidth, 0);

            vertices[3].Position = new Vector3(bottomRight.X, bottomRight.Y, 0);
            vertices[3].TextureCoordinate = new Vector2(bottomRight.X / texWidth, 1);

            
            VertexPositionColorTexture[] lineVertices = new VertexPositionColorTexture[4];

            float lineHeightOffset = 0;
            float lineWidth = borderHeight;
            Vector2 slope;

            if (topLeft.Y != topRight.Y)
            {
                slope = topRight - topLeft;
                slope.Angle();
            }

            Vector2 topLeftLine = topLeft - new Vector2(lineHeightOffset, lineWidth);
            Vector2 topRightLine = topRight - new Vector2(lineHeightOffset, lineWidth);
            Vector2 bottomLeftLine = topLeft + new Vector2(0, 5);
            Vector2 bottomRightLine = topRight + new Vector2(0, 5);


            float typicalValue = 0.875f;
            float iridescentValue = 1;

            // Border line quad
            lineVertices[0].Position = new Vector3(topLeftLine.X, topLeftLine.Y, 0);
            lineVertices[0].TextureCoordinate = new Vector2(topLeftLine.X / texHeight, typicalValue);

            lineVertices[1].Position = new Vector3(bottomLeftLine.X, bottomLeftLine.Y, 0);
            lineVertices[1].TextureCoordinate = new Vector2(bottomLeftLine.X / texHeight, iridescentValue);

            lineVertices[2].Position = new Vector3(topRightLine.X, topRightLine.Y, 0);
            lineVertices[2].TextureCoordinate = new Vector2(topRightLine.X / texHeight, typicalValue);

            lineVertices[3].Position = new Vector3(bottomRightLine.X, bottomRightLine.Y, 0);
            lineVertices[3].TextureCoordinate = new Vector2(bottomRightLine.X / texHeight, iridescentValue);

            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i].Color = Track.GroundColor;
                lineVertices[i].Color = this.TrackRandomizer.Color();
                lineVertices[i].Color = Color.White;

                Track.TrackVertices.Add(vertices[i]);
                Track.TrackBorderVertices.Add(lineVertices[i]);
            }

            topLeft = topRight;
        }

        #endregion

        #region TRACK SHAPING

        public float GetTrackSpeedOffset(IntensityLevel loudness)
        {
            float offset = 0;

            switch (loudness)
            {
                case IntensityLevel.Medium:
                    var lowValue = 0f;

                    switch (Track.DifficultyRules.MovementSpeed)
                    {
                        case MovementSpeed.Slow:
                            lowValue = 23;
                            break;
                        case MovementSpeed.Medium:
                            lowValue = 24;
                            break;
                        default:
                            lowValue = 25;
                            break;
                    }

                    offset = lowValue;
                    break;
                    
                case IntensityLevel.High:
                    var adjust = -2;

                    switch (Track.DifficultyRules.MovementSpeed)
                    {
                        case MovementSpeed.Slow:
                            offset = 40 + adjust;
                            break;
                        case MovementSpeed.Medium:
                            offset = 42 + adjust;
                            break;
                        default:
                            offset = 44 + adjust;
                            break;
                    }

                    break;
                case IntensityLevel.VeryHigh:
                    var extraIntensityDistance = 12f;

                    switch (Track.DifficultyRules.MovementSpeed)
                    {
                        case MovementSpeed.Slow:
                            offset = 42 + extraIntensityDistance;
                            break;
                        case MovementSpeed.Medium:
                            offset = 44 + extraIntensityDistance;
                            break;
                        default:
                            offset = 46 + extraIntensityDistance;
                            break;
                    }
                    break;
                default:
                    offset = 6;
                    break;
            }

            return offset * Track.SampleRateMultiplier;
        }
        
        private float GetTransitionVerticalTrackOffset(IntensityLevel startLoudness, IntensityLevel endLoudness)
        {
            float offset = 0;

            switch (startLoudness)
            {
                case IntensityLevel.Low:
                    switch (endLoudness)
                    {
                        case IntensityLevel.Medium:
                            offset = 3;
                            break;
                        case IntensityLevel.High:
                            offset = 4f;
                            break;
                        case IntensityLevel.VeryHigh:
                            offset = 8f;
                            break;
                    }
                    break;
                case IntensityLevel.Medium:
                    switch (endLoudness)
                    {
                        case IntensityLevel.Low:
                            offset = -1.5f;
                            break;
                        case IntensityLevel.High:
                            offset = 8;
                            break;
                        case IntensityLevel.VeryHigh:
                            offset = 8;
                            break;
                    }
                    break;
                case IntensityLevel.High:
                    switch (endLoudness)
                    {
                        case IntensityLevel.Low:
                            offset = -1f;
                            break;
                        case IntensityLevel.Medium:
                            offset = -4f;
                            break;
                        case IntensityLevel.VeryHigh:
                            offset = 8f;
                            break;
                    }
                    break;
                case IntensityLevel.VeryHigh:
                    switch (endLoudness)
                    {
                        case IntensityLevel.Low:
                            offset = -2f;
                            break;
                        case IntensityLevel.Medium:
                            offset = -4f;
                            break;
                        case IntensityLevel.High:
                            offset = -8f;
                            break;
                    }
                    break;
            }

            return offset * Track.SampleRateMultiplier * 0.8f;
        }

        private float GetSmoothVerticalStep(float value, float progress)
        {
            if (progress < 0.5f)
            {
                return IceMath.Lerp(0, value, progress * 2, true);
            }
            else
            {
                return IceMath.Lerp(value, 0, (progress - 0.5f) * 2, true);
            }
        }

        private Vector2 GetTransitionOffset(int sampleID, Transition transition, out bool drawPiece)
        {
            drawPiece = true;
            
            if (transition.StartIntensityLevel == IntensityLevel.VeryHigh)
            {
                drawPiece = false;
            }

            Vector2 step = Vector2.Zero;
            var xStart = GetTrackSpeedOffset(transition.StartIntensityLevel);
            var xEnd = GetTrackSpeedOffset(transition.EndIntensityLevel);

            if (!transition.IsAngelJump)
            {
                int transitionLength = transition.Length;
                float yStartOffset = GetTransitionVerticalTrackOffset(transition.StartIntensityLevel, transition.EndIntensityLevel);
                float progress = transition.GetProgress(sampleID);
                float yProgress = progress;

                if (transition.EndIntensityLevel == IntensityLevel.VeryHigh)
                {
                    var midScreenX = xEnd * 1;

                    if (yProgress <= 0.25f)
                    {
                        xStart = IceMath.Lerp(xStart, midScreenX, yProgress * 4, true);
                    }
                    else
                    {
                        xStart = midScreenX;
                    }
                }

                step.X = IceMath.Lerp(xStart, xEnd, progress, true);
                step.Y = GetSmoothVerticalStep(yStartOffset, progress);
            }

            return step;
        }
        
        #endregion
    }
}
