/*
 * Models one obstacle on the music track as a range of audio sample indices, from StartSampleID to
 * EndSampleID. The constructor reads the note key at the start sample, takes it modulo 4 as a base
 * type, and FixType rewrites that type by intensity, size and light-orb rules. FinalizeObstacle
 * then sets the input window, the sample range to render, the expected buttons, the color and the
 * arrow orientation. During play, SetState and its wrappers switch animations and tints on the
 * scene items held by the track piece at StartSampleID, and report scores and failures to Track.
 * Terrain geometry is built per intensity into one static vertex list shared by every obstacle.
 */
using System;
using Microsoft.Xna.Framework;
using MelodyEngine;
using MelodyEngine.SceneItems;
using MelodyEngine.Drawing;
using System.Collections.Generic;
using MelodyReactor;

namespace MelodyEscape.Gameplay
{
    /// <summary>
    /// Represents all non wall and non ground obstacles
    /// the game must jump over (or trigger by dash/circle)
    /// </summary>
    public class Obstacle : IComparable
    {
        #region Fields


        /// <summary>
        /// Public constant of 3. SetActivationZone assigns the overflow from its own literals, 3 or
        /// 4, and does not read this value.
        /// </summary>
        public const int DEFAULT_OBSTACLE_OVERFLOW_ZONE_SIZE = 3;

        /// <summary>
        /// Animation names handed to PlayCompositeEntityAnimation, together with the ANIM_
        /// constants further down. They are looked up by exact string on both the indicator and the
        /// action entity, so renaming one here means renaming it in the entity's animation set as
        /// well.
        /// </summary>
        const string ANIM_ACTION = "Action";
        const string ANIM_DISABLED = "Disabled";

        /// <summary>
        /// Tints passed to SetColor when an obstacle fails (a uniform gray of 0.45 per channel) or
        /// fails within grace (a pale blue-white). ACTIVE_COLOR tints the active arrow bones and
        /// OUTLINE_COLOR the outline bone in SetSceneItemColor.
        /// </summary>
        public static Color FAIL_COLOR = new Color(new Vector3(0.45f));
        public static Color FAIL_GRACE_COLOR = new Color(new Vector3(0.82f, 0.9f, 1f));
        public static Color ACTIVE_COLOR = Color.White;
        public static Color OUTLINE_COLOR = Color.White;
        /// <summary>
        /// Scratch list shared by every Obstacle. GetRenderingVertices clears it, the Add*Vertices
        /// helpers append four vertices per quad, and the result is copied out with ToArray, so one
        /// call's vertices never carry into the next.
        /// </summary>
        static List<ObstactleVertexPositionTexturColor> VerticesTempList = new List<ObstactleVertexPositionTexturColor>();
        static string[] boneApproachTypes = { "Approach", "ApproachCasual" };
        /// <summary>
        /// Sprite keys of the seven wall parts in the action entity. SetSceneItemColor tints them
        /// with the ground color and skips index 0 at Normal intensity, the same skip the brick
        /// loop in ExplodeWall makes.
        /// </summary>
        static string[] WallPartsNames = { "1", "2", "3", "4", "5", "6", "7" };

        #region Bones Refences

        /// <summary>
        /// Keys into a composite entity's SceneItemBank and bone names matched against keyframe
        /// BoneTransforms. SetSceneItemColor, Idle and CreateObstacleSceneItem cast the items found
        /// under these keys to Sprite.
        /// </summary>
        const string boneArrowStringRef = "Arrow";
        const string boneArrowBStringRef = "ArrowB";
        const string boneHeldArrowStringRef = "HeldArrow";
        const string boneHeldArrowActiveStringRef = "HeldArrowActive";
        const string boneArrowActiveStringRef = "ArrowActive";
        const string boneArrowBActiveStringRef = "ArrowB_Active";

        const string boneApproachStringRef = "Approach";
        const string boneOutlineStringRef = "Outline";
        const string bonePillarStringRef = "Pillar";

        const string orbStringRef = "Orb";
        const string orbActivatedStringRef = "OrbActivated";

        const string tailStringRef = "Tail";
        const string tailFillStringRef = "TailFill";

        #endregion

        #region Animations Strings

        const string ANIM_IDLE = "Idle";
        const string ANIM_ACTIVATING = "Activating";
        const string ANIM_FAILED = "Failed";
        const string ANIM_FAILED_LONG = "FailedLong";
        const string ANIM_FILL_STOP = "FillStop";
        
        #endregion


        /// <summary>
        /// Owning track. Nearly every method reaches through it to the music data, track pieces,
        /// difficulty rules, colors and particle effects, and the constructor already uses it
        /// inside FindType, so it must be valid from construction on.
        /// </summary>
        public Track Track;
        /// <summary>
        /// Set to -1 by the constructor; nothing in this class changes it afterwards.
        /// </summary>
        public int IntensitySectionID;
        public bool Enabled;
        public bool InputError;
        /// <summary>
        /// Starts as Missed, and SetState resets it to Missed for the Idle, Disabled, Failed and
        /// FailedGrace transitions and whenever it is called on a disabled obstacle.
        /// </summary>
        public ObstacleTimingResult TimingResult;
        /// <summary>
        /// Left null by the constructor and linked by FinalizeObstacle.
        /// </summary>
        public Obstacle NextObstacle;
        public MelodyReactor.IntensityLevel IntensityLevel;
        /// <summary>
        /// Size is EndSampleID minus StartSampleID, so the three-argument constructor, which passes
        /// start + 1, yields Size 1. Many rules below treat Size 1 as a short obstacle and Size
        /// &gt; 1 as a long one. StartSampleID also indexes Track.TrackPieces and the music
        /// samples, so it must be a valid index into both.
        /// </summary>
        public int StartSampleID;
        public int EndSampleID;
        /// <summary>
        /// Sample range to draw, computed in FinalizeObstacle. For Normal and higher it starts some
        /// samples after StartSampleID, and at every intensity it ends a few samples past
        /// EndSampleID.
        /// </summary>
        public int RenderingStartSampleID;
        public int RenderingEndSampleID;
        /// <summary>
        /// SetActivationZone sets 4 samples of lead and 3 of overflow (4 at Extreme), then adjusts
        /// them by the difficulty's timing window. DrawDebug shows the window from StartSampleID
        /// minus this value to StartSampleID plus the overflow.
        /// </summary>
        public int ActionZoneSampleSize;//how many samples left before jump/action trigger
        public int ActionZoneSampleOverFlow;//how many samples after jump/action trigger allows the wall to over lap the trigger if jump isn't pressed, if < 0 = hole
        public int BandsValue;
        public ObstacleType Type;
        /// <summary>
        /// Raw key of the sample at StartSampleID, stored by FindType. DrawDebug marks it on a
        /// strip of 12 slots.
        /// </summary>
        public int Note;
        /// <summary>
        /// When set, FixType forces Type back to Jump as its final step, and GetExportType writes
        /// 'A' whatever Type holds.
        /// </summary>
        public bool IsAngelJump;
        /// <summary>
        /// Assigned only at the end of SetState. Activate, Fail, FailGrace and InteruptFill read it
        /// to decide whether their transition is allowed.
        /// </summary>
        public ObstacleState State;
        /// <summary>
        /// The indicator flag gates most visual work in SetState and SetColor. The action flag
        /// decides whether SetColor passes the action entity on to SetSceneItemColor.
        /// </summary>
        public bool HasIndicatorSceneItemLoaded;
        public bool HasActionSceneItemLoaded;
        /// <summary>
        /// Comes from the constructor argument and is forced true by FixType at Low intensity and
        /// for Extreme Size 1 obstacles. It shifts Type into the light-orb values, widens the
        /// timing window further in SetActivationZone and selects the orb visuals.
        /// </summary>
        public bool IsLightOrb;

        /// <summary>
        /// Read only by DrawDebug, which paints the size bar green for samples not yet reached when
        /// this is set.
        /// </summary>
        public bool HasBeenReduced;
        public float ApproachVisualProgress;

        /// <summary>
        /// The obstacle color
        /// </summary>
        public Color Color;

        /// <summary>
        /// The obstacle secondary color (only used in some case)
        /// </summary>
        public Color SecondaryColor;

        /// <summary>
        /// Button type to validate the input
        /// </summary>
        public ColorButton InputColorButton;

        /// <summary>
        /// Button type to validate the input
        /// </summary>
        public DirectionButton InputDirectionButton;

        /// <summary>
        /// The obstacle color code, it is also the color button id
        /// </summary>
        public int ColorCode;

        /// <summary>
        /// The secondary obstacle color code (for arrows and double arrows)
        /// </summary>
        public int SecondaryColorCode;

        /// <summary>
        /// The obstacle orientation (for arrows and wall)
        /// </summary>
        public ObstacleOrientation Orientation;

        /// <summary>
        /// The obstacle secondary orientation, used for double arrows
        /// or angeljump
        /// </summary>
        public ObstacleOrientation SecondaryOrientation;

        /// <summary>
        /// Tells wheter the input is correct or not
        /// </summary>
        public bool InputColorValidated;

        /// <summary>
        /// Tells wheter the input is correct or not
        /// </summary>
        public bool InputDirectionValidated;

        /// <summary>
        /// Cached by the Low branch of SetSceneItemColor and read by Fill. They stay null until
        /// that branch has run, and Fill does nothing while they are null.
        /// </summary>
        MelodyEngine.SceneItems.Sprite tailSprite;
        MelodyEngine.SceneItems.Sprite tailFillSprite;

        #endregion

        #region Properties

        public int Size
        {
            get
            {
                return EndSampleID - StartSampleID;
            }
        }
        #endregion

        #region Utility

        /// <summary>
        /// Returns the obstacle type based on its saved char ID
        /// </summary>
        public static ObstacleType GetTypeFromTextID(char typeID)
        {
            // Inverse of GetExportType, except that 'A' and 'U' both map to Jump, so IsAngelJump
            // is not recovered here. Any char without a case throws.
            switch (typeID)
            {
                case 'A':
                    return ObstacleType.Jump;
                case 'U':
                    return ObstacleType.Jump;
                case 'D':
                    return ObstacleType.Backslide;
                case 'L':
                    return ObstacleType.Wall;
                case 'R':
                    return ObstacleType.FrontDive;
                case '8':
                    return ObstacleType.LightOrbUp;
                case '2':
                    return ObstacleType.LightOrbDown;
                case '4':
                    return ObstacleType.LightOrbLeft;
                case '6':
                    return ObstacleType.LightOrbRight;
                default:
                    throw new Exception("Invalid obstacle type ID: '" + typeID + "'");
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Single-sample obstacle: the end passed on is start + 1, which makes Size 1.
        /// </summary>
        public Obstacle(Track track, MelodyReactor.IntensityLevel level, int startSampleID, bool isLightOrb) :
            this(track, level, startSampleID, startSampleID + 1, isLightOrb)
        {
        }

        /// <summary>
        /// Counter built with 30. SetState resets it each time the obstacle enters the Disabled
        /// state.
        /// </summary>
        public IceCounter DisableCounter = new IceCounter(30);

        /// <summary>
        /// Every field is set before FindType runs, because FindType and FixType read Track,
        /// StartSampleID, EndSampleID, IntensityLevel and IsLightOrb. The derived Type therefore
        /// depends on all of these constructor arguments.
        /// </summary>
        public Obstacle(Track track, MelodyReactor.IntensityLevel level, int startSampleID, int endSampleID, bool isLightOrb)
        {
            this.Track = track;
            this.TimingResult = ObstacleTimingResult.Missed;
            this.IntensitySectionID = -1;
            this.NextObstacle = null;
            this.Enabled = true;
            this.StartSampleID = startSampleID;
            this.EndSampleID = endSampleID;
            this.IsLightOrb = isLightOrb;

            this.IntensityLevel = level;
            this.HasIndicatorSceneItemLoaded = false;
            this.HasActionSceneItemLoaded = false;

            this.IsAngelJump = false;
            this.State = ObstacleState.Idle;

            this.ActionZoneSampleSize = 0;
            this.ActionZoneSampleOverFlow = 0;

            this.ApproachVisualProgress = 0;
            this.HasBeenReduced = false;

            this.InputColorButton = ColorButton.None;
            this.InputDirectionButton = DirectionButton.None;
            this.InputColorValidated = false;
            this.InputDirectionValidated = false;
            this.ColorCode = 0;

            // Must stay last. It indexes musicData.Samples at StartSampleID and then applies
            // FixType, which needs Size and IntensityLevel to be in place already.
            FindType();
        }


        /// <summary>
        /// Returns obstacle informations string
        /// </summary>
        public override string ToString()
        {
            // Example: a Jump from 100 to 101 rendered from 106 to 107 prints {Obstacle: Jump;
            // Size: 1; Start: 100, End: 101 Rendering: 106; 107}.
            return "{Obstacle: " + this.Type + "; Size: " + Size + "; Start: " + StartSampleID + ", End: " + EndSampleID + " Rendering: " +
                RenderingStartSampleID + "; " + RenderingEndSampleID + "}";
        }

        /// <summary>
        /// Returns the char that represents the obstacle type when saving
        /// the json file.
        /// We use characters that are directly above the numbers that represent
        /// samplesize (so 1 = A, 2 = S etc), and also are easier to identify.
        /// </summary>
        public string GetExportType()
        {
            // Angel jumps are checked before the type switch, so they export 'A' even though
            // FixType has also set their Type to Jump.
            if (IsAngelJump)
                return "A";

            switch (this.Type)
            {
                case ObstacleType.Jump:
                    return "U";
                case ObstacleType.Backslide:
                    return "D";
                case ObstacleType.Wall:
                    return "L";
                case ObstacleType.FrontDive:
                    return "R";
                case ObstacleType.LightOrbUp:
                    return "8";
                case ObstacleType.LightOrbDown:
                    return "2";
                case ObstacleType.LightOrbLeft:
                    return "4";
                case ObstacleType.LightOrbRight:
                    return "6";
                default:
                    // A type without a case exports this marker string instead of throwing, unlike
                    // GetTypeFromTextID, which throws on an unknown char.
                    return "[ERROR]";
            }
        }

        /// <summary>
        /// Returns the score of the obstacle (used by track generator)
        /// </summary>
        public int GetScorePoints()
        {
            // Base points come from Track.SCORE_POINTS indexed by the numeric type value, so that
            // table needs an entry for every type value, including the light-orb ones. Long
            // obstacles add two points per sample: Size 3 adds 6, while Size 1 adds nothing.
            int score = Track.SCORE_POINTS[(int)this.Type];
            if (Size > 1)
                score += Size * 2;

            return score;
        }
        #endregion

        #region Setup
        /// <summary>
        /// Called when the obstacle and all its sibling obstacles
        /// have been loaded. Allows the obstacle to determine its
        /// type and rendering parameters.
        /// </summary>
        public void FinalizeObstacle(MusicData musicData, Obstacle nextObstacle)
        {
            //Must be called before rendering setup
            SetActivationZone();

            //Link obstacle
            this.NextObstacle = nextObstacle;

            //2. Determine rendering length/start/end values
            int renderPreRoll = (int)Math.Round(3.0 / Track.SampleRateMultiplier, 0);

            // renderPreRoll is 3 divided by Track.SampleRateMultiplier, rounded by Math.Round's
            // default round-to-even rule. A multiplier of 1 gives 3, 2 gives 2 (1.5 rounds to 2),
            // and 4 gives 1 (0.75 rounds up). Low intensity and light orbs start rendering exactly
            // at StartSampleID; other obstacles start 3 + renderPreRoll samples later.
            if (IntensityLevel == MelodyReactor.IntensityLevel.Low || IsLightOrb)
            {
                RenderingStartSampleID = StartSampleID;
            }
            else
            {
                // Example at multiplier 1 with Start 100: Normal obstacles and High non-jumps
                // start rendering at GetSafeSampleID(106). High jumps override this with Start + 4
                // (104) for Size 1 and with Start itself for longer jumps. Extreme long obstacles
                // move one sample further, to 107.
                RenderingStartSampleID = musicData.GetSafeSampleID(StartSampleID + 3 + renderPreRoll);

                if (IntensityLevel == MelodyReactor.IntensityLevel.High && Type == ObstacleType.Jump)
                {
                    if (Size == 1)
                        RenderingStartSampleID = musicData.GetSafeSampleID(StartSampleID + 3 + 1);
                    else
                        RenderingStartSampleID = StartSampleID;
                }
                else if (IntensityLevel == MelodyReactor.IntensityLevel.Extreme && this.Size > 1)
                {
                    //Extreme: 11311
                    RenderingStartSampleID++;
                }
            }

            // The end always adds 3 + renderPreRoll past EndSampleID at every intensity, Low
            // included. For example, End 101 at multiplier 1 gives GetSafeSampleID(107).
            RenderingEndSampleID = musicData.GetSafeSampleID(EndSampleID + 3 + renderPreRoll);

            //High && short jump obstacle size = 1
            //Include some tail after the highpoint of the jump arch
            if (IntensityLevel == MelodyReactor.IntensityLevel.High && Size == 1 && Type == ObstacleType.Jump)
            {
                // Adds the sample count that SecondsToSamples returns for 0.08 seconds on top of
                // the already padded end, for example 107 plus that count.
                RenderingEndSampleID = musicData.GetSafeSampleID(RenderingEndSampleID + musicData.SecondsToSamples(0.08f));
            }

            //Visuals
            InputColorButton = ColorButton.None;
            // SetInputButtons clears both buttons again itself. SetBaseColorAndOrientation has to
            // come after it, because it reads the buttons just chosen and throws if both are None.
            InputDirectionButton = DirectionButton.None;
            SetInputButtons(Track.DifficultyRules.InputMethod);
            SetBaseColorAndOrientation();
        }

        /// <summary>
        /// Is the obstacle a smooth curve long jump at high intensity
        /// </summary>
        public bool IsSmoothCurve()
        {
            // True only for a High-intensity Jump lasting at least as many samples as half a
            // second converts to. The Size > 1 test keeps one-sample jumps out even when half a
            // second converts to one sample or fewer. AddObstacleVertices uses the result to
            // choose the cosine arch.
            var notesLength = 0.5f;
            var minimumSize = Track.MelodyReactor.AudioEngine.MusicData.SecondsToSamples(notesLength);

            if (Size > 1 && Size >= minimumSize &&
            IntensityLevel == MelodyReactor.IntensityLevel.High && Type == ObstacleType.Jump)
                return true;

            return false;
        }

        /// <summary>
        /// Find obstacle type using the MIDI note's key
        /// </summary>
        void FindType()
        {
            var musicData = Track.MelodyReactor.AudioEngine.MusicData;

            var octave = musicData.Samples[StartSampleID].SelectedVoiceOctave;
            var note = musicData.Samples[StartSampleID].Key;
            this.Note = note;

            // The base type is the key modulo 4, using the numbering noted in
            // CreateObstacleSceneItem. For example, key 62 gives 2 and key 61 gives 1. The octave
            // read above takes no part in the choice.
            Type = (ObstacleType)(note % 4);

            FixType();
        }

        /// <summary>
        /// Called from track generator, will fix some rules
        /// and edge cases
        /// </summary>
        public void FixType()
        {
            //Redefine type of some obstacles depending on basic rules

            //Normal long walls to frontdives
            if (IntensityLevel == MelodyReactor.IntensityLevel.Normal && Size > 1 && Type == ObstacleType.Wall)
                Type = ObstacleType.FrontDive;
            //Extreme long walls to frontdives
            else if (IntensityLevel == MelodyReactor.IntensityLevel.Extreme && Size > 1 && Type == ObstacleType.Wall)
                Type = ObstacleType.FrontDive;

            //Low sizes to lightorbs
            if (IntensityLevel == MelodyReactor.IntensityLevel.Low && !IsLightOrb)
                IsLightOrb = true;

            //Extreme sizes 0 to lightorbs
            if (IntensityLevel == MelodyReactor.IntensityLevel.Extreme && Size == 1)
                IsLightOrb = true;

            //Apply lightorb type
            if (IsLightOrb)
            {
                // Reached when IsLightOrb was passed in, or was just forced by the Low rule or the
                // Extreme Size 1 rule above. Adding four moves base value 0 to 3 up by four, for
                // example Wall's 2 becomes 6. The switches in SetInputButtons pair Jump with
                // LightOrbUp, Backslide with LightOrbDown, Wall with LightOrbLeft and FrontDive
                // with LightOrbRight. The wall-to-frontdive rewrite for long Normal and Extreme
                // walls runs before this shift.
                Type = (ObstacleType)((int)Type + 4);
            }

            // Applied last, so an angel jump ends as Jump whatever the key or the light-orb rules
            // produced.
            if (IsAngelJump)
            {
                Type = ObstacleType.Jump;
            }
        }

        /// <summary>
        /// Sets the action zone activation sample size
        /// </summary>
        void SetActivationZone()
        {
            Track.TrackGenerator.GetTrackSpeedOffset(IntensityLevel);

            // All four intensities start with 4 samples of lead. Overflow is 3, except 4 at
            // Extreme.
            switch (IntensityLevel)
            {
                case MelodyReactor.IntensityLevel.Low:
                    ActionZoneSampleSize = 4;
                    ActionZoneSampleOverFlow = 3;
                    break;
                case MelodyReactor.IntensityLevel.Normal:
                    ActionZoneSampleSize = 4;
                    ActionZoneSampleOverFlow = 3;
                    break;
                case MelodyReactor.IntensityLevel.High:
                    ActionZoneSampleSize = 4;
                    ActionZoneSampleOverFlow = 3;
                    break;
                case MelodyReactor.IntensityLevel.Extreme:
                    ActionZoneSampleSize = 4;
                    ActionZoneSampleOverFlow = 4;
                    break;
            }

            // Light orbs apply the timing window to both sides: VeryWide adds 2 and 2, Wide adds 1
            // and 1, and Short removes 1 and 1. For example, a Normal orb on VeryWide gets 6
            // samples of lead and 5 of overflow.
            if (IsLightOrb)
            {
                if (Track.DifficultyRules.InputTimingWindow == InputTimingWindow.VeryWide)
                {
                    ActionZoneSampleSize += 2;
                    ActionZoneSampleOverFlow += 2;
                }
                else if (Track.DifficultyRules.InputTimingWindow == InputTimingWindow.Wide)
                {
                    ActionZoneSampleSize++;
                    ActionZoneSampleOverFlow++;
                }
                else if (Track.DifficultyRules.InputTimingWindow == InputTimingWindow.Short)
                {
                    ActionZoneSampleSize--;
                    ActionZoneSampleOverFlow--;
                }
            }
            else
            {
                // Other obstacles widen only the lead on VeryWide and ignore Wide. Short trims
                // both sides, so an Extreme obstacle on Short gets 3 and 3.
                if (Track.DifficultyRules.InputTimingWindow == InputTimingWindow.VeryWide)
                {
                    ActionZoneSampleSize++;
                }
                else if (Track.DifficultyRules.InputTimingWindow == InputTimingWindow.Short)
                {
                    ActionZoneSampleSize--;
                    ActionZoneSampleOverFlow--;
                }
            }
        }


        /// <summary>
        /// Returns vertical displacement of track
        /// to prepare for collitions
        /// </summary>
        public float GetGroundVerticalDisplacement(int sampleID)
        {
            // The result depends only on intensity and type. Low, any type without a case
            // (including High light-orb types) and Extreme non-walls stay 0. At Normal, every type
            // other than Wall, light-orb types included, gets 3.5.
            float displacementValue = 0;

            //What is the current rhythm?
            IntensityLevel level = this.IntensityLevel;

            switch (level)
            {
                case MelodyReactor.IntensityLevel.Normal:

                    //If it is a frontdive or longjump, then go down
                    switch (Type)
                    {
                        case ObstacleType.FrontDive:
                            displacementValue = 3.5f;
                            break;
                        case ObstacleType.Wall:
                            //Divelesses
                            displacementValue = -20;
                            break;
                        default:
                            displacementValue = 3.5f;
                            break;
                    }
                    break;
                case MelodyReactor.IntensityLevel.High:
                    switch (Type)
                    {
                        case ObstacleType.Backslide:
                            displacementValue = 4;
                            break;
                        case ObstacleType.Jump:
                            displacementValue = 78;
                            break;
                        case ObstacleType.Wall:
                            //Divelesses
                            displacementValue = -16;
                            break;
                        case ObstacleType.FrontDive:
                            displacementValue = 7;
                            break;
                    }
                    break;
                case MelodyReactor.IntensityLevel.Extreme:
                    switch (Type)
                    {
                        case ObstacleType.Wall:
                            //Divelesses
                            displacementValue = -16;
                            break;
                    }
                    break;
                default:
                    displacementValue = 0;
                    break;
            }

            // Scaled by Track.SampleRateMultiplier. At multiplier 2, a High Jump's 78 becomes 156
            // and a Normal diveless wall's -20 becomes -40.
            displacementValue *= Track.SampleRateMultiplier;
            return displacementValue;
        }

        /// <summary>
        /// Sets the input color and directional buttons
        /// </summary>
        void SetInputButtons(InputMethod inputMethod)
        {
            this.InputColorButton = ColorButton.None;
            this.InputDirectionButton = DirectionButton.None;

            // Color mode: the button depends only on intensity, so every obstacle in one intensity
            // asks for the same button. It returns before any direction is set.
            if (inputMethod == InputMethod.Color)
            {
                switch (IntensityLevel)
                {
                    case MelodyReactor.IntensityLevel.Low:
                        this.InputColorButton = ColorButton.Y;
                        break;
                    case MelodyReactor.IntensityLevel.Normal:
                        this.InputColorButton = ColorButton.B;
                        break;
                    case MelodyReactor.IntensityLevel.High:
                        this.InputColorButton = ColorButton.X;
                        break;
                    case MelodyReactor.IntensityLevel.Extreme:
                        this.InputColorButton = ColorButton.A;
                        break;
                    default:
                        break;
                }
                return;
            }

            //Index based on type
            if (inputMethod == InputMethod.DirectionOrColor && !IsLightOrb)
            {
                // DirectionOrColor: obstacles that are not light orbs get only a direction from
                // their type and no color button. Light orbs skip this block and fall through to
                // the color mapping below, so they still get a color.
                switch (Type)
                {
                    case ObstacleType.Jump:
                        this.InputDirectionButton = DirectionButton.Up;
                        break;
                    case ObstacleType.Backslide:
                        this.InputDirectionButton = DirectionButton.Down;
                        break;
                    case ObstacleType.Wall:
                        this.InputDirectionButton = DirectionButton.Left;
                        break;
                    case ObstacleType.FrontDive:
                        this.InputDirectionButton = DirectionButton.Right;
                        break;
                    default:
                        break;
                }
                return;
            }


            // All other input methods, and light orbs under DirectionOrColor, map type to a color
            // button. A base type and its light-orb counterpart share the same button.
            switch (Type)
            {
                case ObstacleType.Jump:
                case ObstacleType.LightOrbUp:
                    this.InputColorButton = ColorButton.Y;
                    break;
                case ObstacleType.Backslide:
                case ObstacleType.LightOrbDown:
                    this.InputColorButton = ColorButton.A;
                    break;
                case ObstacleType.Wall:
                case ObstacleType.LightOrbLeft:
                    this.InputColorButton = ColorButton.X;
                    break;
                case ObstacleType.FrontDive:
                case ObstacleType.LightOrbRight:
                    this.InputColorButton = ColorButton.B;
                    break;
                default:
                    break;
            }

            //Add direction button
            if (inputMethod == InputMethod.DirectionAndColorTandem ||
                inputMethod == InputMethod.DirectionAndColorMix)
            {
                // Tandem and Mix add a direction taken from the base type. Light-orb types match
                // no case and keep DirectionButton.None.
                switch (Type)
                {
                    case ObstacleType.Jump:
                        this.InputDirectionButton = DirectionButton.Up;
                        break;
                    case ObstacleType.Backslide:
                        this.InputDirectionButton = DirectionButton.Down;
                        break;
                    case ObstacleType.Wall:
                        this.InputDirectionButton = DirectionButton.Left;
                        break;
                    case ObstacleType.FrontDive:
                        this.InputDirectionButton = DirectionButton.Right;
                        break;
                    default:
                        break;
                }

                if (inputMethod == InputMethod.DirectionAndColorMix)
                {
                    // Mix replaces the type's color with one picked by the start sample modulo 4.
                    // For example, StartSampleID 102 gives ColorButton value 2, so one obstacle's
                    // color and direction are chosen independently.
                    this.InputColorButton = (ColorButton)(StartSampleID % 4);
                }
            }

        }

        /// <summary>
        /// Initializes the first time visual,
        /// must be called after the rule's input method is choosen
        /// </summary>
        void SetBaseColorAndOrientation()
        {
            //At least one is always set
            if (InputColorButton == ColorButton.None && InputDirectionButton == DirectionButton.None)
                throw new Exception("No input assigned to obstacle");



            //Set color
            if (InputColorButton != ColorButton.None)
            {
                // Color buttons map to codes 0 to 3 for Y, A, X and B. An obstacle with only a
                // direction gets code 4, which selects the shared direction color further down.
                switch (InputColorButton)
                {
                    case ColorButton.Y:
                        ColorCode = 0;
                        break;
                    case ColorButton.A:
                        ColorCode = 1;
                        break;
                    case ColorButton.X:
                        ColorCode = 2;
                        break;
                    case ColorButton.B:
                        ColorCode = 3;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                ColorCode = 4;//Direction
            }



            //Directional color
            if (Track.DifficultyRules.InputMethod == InputMethod.DirectionOrColor && !MGame.Instance.Settings.UseDirectionColor)
            {
                // In DirectionOrColor mode with UseDirectionColor off, a direction overrides the
                // code with 0 to 3 for Up, Down, Left and Right, so direction-only obstacles take
                // colors from the palette. A light orb here has no direction, matches no case and
                // keeps the code from its color button.
                switch (InputDirectionButton)
                {
                    case DirectionButton.Up:
                        ColorCode = 0;
                        break;
                    case DirectionButton.Down:
                        ColorCode = 1;
                        break;
                    case DirectionButton.Left:
                        ColorCode = 2;
                        break;
                    case DirectionButton.Right:
                        ColorCode = 3;
                        break;
                    default:
                        break;
                }
            }

            // Codes 0 to 3 index Track.ObstacleColors, so that array needs at least four entries.
            // Code 4 uses Track.ObstacleDirectionColor.
            if (ColorCode <= 3)
                this.Color = Track.ObstacleColors[ColorCode];
            else
                this.Color = Track.ObstacleDirectionColor;

            // SecondaryColor is assigned here only when double arrows are on and a direction
            // exists. In every other case it keeps whatever value it already had.
            if (Track.IsUsingDoubleArrows && InputDirectionButton != DirectionButton.None)
                this.SecondaryColor = Track.ObstacleDirectionColor;


            //Orientation
            int buttonId = InputColorButton != ColorButton.None ? 
                (int)InputColorButton : (int)InputDirectionButton;

            // The chosen button's numeric value is reinterpreted as a DirectionButton. When a
            // color button exists, its value picks the orientation; otherwise the direction itself
            // does. A value that matches none of the four directions leaves Orientation unchanged.
            DirectionButton button = (DirectionButton)buttonId;
            switch (button)
            {
                case DirectionButton.Up:
                    Orientation = ObstacleOrientation.Up;
                    break;
                case DirectionButton.Down:
                    Orientation = ObstacleOrientation.Down;
                    break;
                case DirectionButton.Left:
                    Orientation = ObstacleOrientation.Left;
                    break;
                case DirectionButton.Right:
                    Orientation = ObstacleOrientation.Right;
                    break;
                default:
                    break;
            }
            // Defaults to Down and follows the direction button when there is one.
            // SetSceneItemColor rotates the second arrow by it, or the first arrow when directions
            // are reversed.
            SecondaryOrientation = ObstacleOrientation.Down;
            if (InputDirectionButton != DirectionButton.None)
            {
                switch (InputDirectionButton)
                {
                    case DirectionButton.Up:
                        SecondaryOrientation = ObstacleOrientation.Up;
                        break;
                    case DirectionButton.Down:
                        SecondaryOrientation = ObstacleOrientation.Down;
                        break;
                    case DirectionButton.Left:
                        SecondaryOrientation = ObstacleOrientation.Left;
                        break;
                    case DirectionButton.Right:
                        SecondaryOrientation = ObstacleOrientation.Right;
                        break;
                    default:
                        break;
                }
            }
        }


        //Set color
        void SetColor(Color color, Color secondaryColor)
        {
            // Updates both the scene sprites and the track geometry. The sprites change only when
            // the indicator flag is set and its entity exists. The action entity is passed on only
            // when its own flag is set; otherwise null goes through and the wall parts keep their
            // tint.
            var entity = GetCompositeEntity();
            var actionEntity = GetActionCompositeEntity();

            if (HasIndicatorSceneItemLoaded && entity != null)
            {
                if (!HasActionSceneItemLoaded)
                    actionEntity = null;

                SetSceneItemColor(entity, actionEntity, color, secondaryColor);
            }

            // The vertex colors of the start piece's obstacle geometry are overwritten in place.
            // Alpha is forced to 255 on the local copy (XNA Color is a struct), so the geometry
            // draws opaque while the sprite tints set above keep the alpha that was passed in.
            if (Track.TrackPieces[StartSampleID].ObstacleVertices != null)
            {
                color.A = 255;
                for (int i = 0; i < Track.TrackPieces[StartSampleID].ObstacleVertices.Length; i++)
                {
                    Track.TrackPieces[StartSampleID].ObstacleVertices[i].Color = color;
                }
            }
        }

        void SetSceneItemColor(CompositeEntity compositeEntity, CompositeEntity actionEntity, Color color, Color secondaryColor)
        {
            // setShine marks the Low and light-orb cases. For these, the approach and outline
            // bones are rotated and the approach art column is chosen at the end of this method.
            bool setShine = false;

            //Setup color/size/additional circles on sprite tint based on INTENSITY
            switch (IntensityLevel)
            {
                // Low obstacles cache the tail sprites in the fields used by Fill. The tail takes
                // the obstacle color and the fill is white.
                case MelodyReactor.IntensityLevel.Low:
                    ((Sprite)compositeEntity.SceneItemBank[orbStringRef]).Tint = color;
                    ((Sprite)compositeEntity.SceneItemBank[orbActivatedStringRef]).Tint = color;
                    ((Sprite)compositeEntity.SceneItemBank[boneApproachStringRef]).Tint = color;
                    ((Sprite)compositeEntity.SceneItemBank[boneOutlineStringRef]).Tint = OUTLINE_COLOR;
                    tailSprite = (Sprite)compositeEntity.SceneItemBank[tailStringRef];
                    tailSprite.Tint = color;
                    tailFillSprite = (Sprite)compositeEntity.SceneItemBank[tailFillStringRef];
                    tailFillSprite.Tint = Color.White;
                    setShine = true;
                    break;
                case MelodyReactor.IntensityLevel.Normal:
                case MelodyReactor.IntensityLevel.High:
                case MelodyReactor.IntensityLevel.Extreme:

                    // Light orbs at Normal and higher tint only the orb, approach, outline and
                    // activated sprites, and skip all arrow and pillar setup.
                    if (IsLightOrb)
                    {
                        ((Sprite)compositeEntity.SceneItemBank[orbStringRef]).Tint = color;
                        ((Sprite)compositeEntity.SceneItemBank[boneApproachStringRef]).Tint = color;
                        ((Sprite)compositeEntity.SceneItemBank[boneOutlineStringRef]).Tint = OUTLINE_COLOR;
                        ((Sprite)compositeEntity.SceneItemBank[orbActivatedStringRef]).Tint = color;
                        setShine = true;
                        break;
                    }

                    //Invert color for switched input directions/color
                    bool inverseColor = MGame.Instance.Settings.InvertColorDirectionMix;
                    // The setting is flipped when the pad's selected device is an XInput gamepad.
                    // Reversal only takes effect with DirectionAndColorMix input, where it swaps
                    // the colors and rotations of the two arrows.
                    if (Track.VirtualPad.SelectedInputDevice == InputDevice.XInputGamepad)
                        inverseColor = !inverseColor;

                    //Reverse color assigment when mixing color/direction inputs
                    bool reverseDirections = Track.DifficultyRules.InputMethod == 
                        InputMethod.DirectionAndColorMix && inverseColor;

                    //Use secondary arrow
                    bool useSecondaryArrowVisual = Size > 1 && !Track.IsUsingDoubleArrows;
                    
                    //Main icon
                    ((Sprite)compositeEntity.SceneItemBank[boneArrowActiveStringRef]).Tint = ACTIVE_COLOR;

                    //Pillar and arrow color
                    ((Sprite)compositeEntity.SceneItemBank[bonePillarStringRef]).Tint = color;
                    // The pillar's layer modifier is fixed at 3. Below it, the held-arrow bone is
                    // shown only for long obstacles drawn without double arrows.
                    compositeEntity.SceneItemBank[bonePillarStringRef].LayerModifier = 3;

                    ((Sprite)compositeEntity.SceneItemBank[boneArrowStringRef]).Tint = reverseDirections ? 
                        secondaryColor : color;

                    //Set visibility of held arrows
                    compositeEntity.FindBone(boneHeldArrowStringRef).MasterVisibility = useSecondaryArrowVisual;
                    
                    //Held Arrow color and active color
                    if (useSecondaryArrowVisual)
                    {
                        ((Sprite)compositeEntity.SceneItemBank[boneHeldArrowStringRef]).Tint = color;
                        ((Sprite)compositeEntity.SceneItemBank[boneHeldArrowActiveStringRef]).Tint = ACTIVE_COLOR;
                    }
                    
                    //Second arrow coloring and active color
                    if (Track.IsUsingDoubleArrows)
                    {
                        // Tandem input paints the second arrow in the main color instead of the
                        // direction color set by SetBaseColorAndOrientation. With reversal, arrow
                        // A takes secondaryColor and arrow B takes the main color.
                        if (Track.DifficultyRules.InputMethod == InputMethod.DirectionAndColorTandem)
                            secondaryColor = color;
                        ((Sprite)compositeEntity.SceneItemBank[boneArrowBStringRef]).Tint = reverseDirections ?
                            color : secondaryColor;
                        ((Sprite)compositeEntity.SceneItemBank[boneArrowBActiveStringRef]).Tint = ACTIVE_COLOR;
                    }

                    //Handle special color on diveless walls
                    if (Type == ObstacleType.Wall && Size == 1 && actionEntity != null)
                    {
                        // Size 1 walls recolor their parts to the ground color, and Normal leaves
                        // part "1" at index 0 alone. The parts come from the action entity, which
                        // is null unless its item is loaded, and then no recoloring happens.
                        for (int i = IntensityLevel == MelodyReactor.IntensityLevel.Normal ? 1 : 0; i < WallPartsNames.Length; i++)
                        {
                            ((Sprite)actionEntity.SceneItemBank[WallPartsNames[i]]).Tint = Track.GroundColor;
                        }
                    }

                    //Set rotation in animation frames
                    float rotation = Track.SpriteRotationsValues[(int)Orientation];
                    // Both rotations come from Track.SpriteRotationsValues indexed by orientation.
                    // Reversal swaps them, so arrow A points along the secondary orientation and
                    // arrow B along the primary one.
                    float rotationSecondary = Track.SpriteRotationsValues[(int)SecondaryOrientation];

                    if (reverseDirections)
                    {
                        rotationSecondary = rotation;
                        rotation = Track.SpriteRotationsValues[(int)SecondaryOrientation];
                    }

                    // Rewrites the transforms inside every keyframe of every animation on this
                    // entity, not only the current bone state, so the placements hold whichever
                    // animation plays later.
                    foreach (var anim in compositeEntity.Animations)
                    {
                        foreach (var keyframe in anim.KeyFrames)
                        {
                            for (int i = 0; i < keyframe.BoneTransforms.Count; i++)
                            {
                                string entityName = keyframe.BoneTransforms[i].BoneReference;
                                CompositeBoneTransform trans = keyframe.BoneTransforms[i];
                                if (entityName == boneArrowStringRef)
                                {
                                    trans.Rotation = rotation;
                                    trans.Position = new Vector2(0, 60);

                                    // Arrow A sits at (0, 60), or at (-36, 60) beside arrow B's
                                    // (36, 60) when double arrows are on. At Normal, each arrow
                                    // moves 6 toward the center, to -30 and 30.
                                    if (Track.IsUsingDoubleArrows)
                                        trans.Position = new Vector2(-36, 60);

                                    //Small, normal, high
                                    if (IntensityLevel == MelodyReactor.IntensityLevel.Normal)
                                    {
                                        trans.Scale = new Vector2(0.9f);

                                        if (Track.IsUsingDoubleArrows)
                                        {
                                            trans.Position += new Vector2(6, 0);
                                            trans.Scale = new Vector2(1);
                                        }
                                    }
                                    else if (IntensityLevel == MelodyReactor.IntensityLevel.High)
                                    {
                                        // Arrow scale grows with intensity: Normal 0.9 (1 with
                                        // double arrows), High 1.1 (1.2 with double arrows), and
                                        // Extreme 1.4 either way. Arrow B follows the double-arrow
                                        // values.
                                        trans.Scale = new Vector2(1.1f);

                                        if (Track.IsUsingDoubleArrows)
                                            trans.Scale = new Vector2(1.2f);
                                    }
                                    else if (IntensityLevel == MelodyReactor.IntensityLevel.Extreme)
                                    {
                                        trans.Scale = new Vector2(1.4f);
                                        
                                        if (Track.IsUsingDoubleArrows)
                                        {
                                            trans.Position += new Vector2(0, 0);
                                            trans.Scale = new Vector2(1.4f);
                                        }
                                    }
                                }
                                else if (Track.IsUsingDoubleArrows && entityName == boneArrowBStringRef)
                                {
                                    trans.Rotation = rotationSecondary;
                                    trans.Position = new Vector2(36, 60);

                                    if (IntensityLevel == MelodyReactor.IntensityLevel.Normal)
                                    {
                                        trans.Position += new Vector2(-6, 0);
                                        trans.Scale = new Vector2(1);
                                    }
                                    else if (IntensityLevel == MelodyReactor.IntensityLevel.High)
                                    {
                                        trans.Scale = new Vector2(1.2f);
                                    }
                                    else if (IntensityLevel == MelodyReactor.IntensityLevel.Extreme)
                                    {
                                        trans.Scale = new Vector2(1.4f);
                                        if (Track.IsUsingDoubleArrows)
                                        {
                                            trans.Position += new Vector2(0, 0);
                                            trans.Scale = new Vector2(1.4f);
                                        }
                                    }
                                }
                                else if (entityName == bonePillarStringRef)
                                {
                                    var transform = keyframe.BoneTransforms[i];

                                    // The pillar is 1.8 wide at every level and 2.4, 2.6 or 3.4
                                    // tall at Normal, High and Extreme.
                                    float scaleX = 1.8f;
                                    float scaleY = 2.4f;

                                    if (IntensityLevel == MelodyReactor.IntensityLevel.High)
                                    {
                                        scaleX = 1.8f;
                                        scaleY = 2.6f;
                                    }
                                    else if (IntensityLevel == MelodyReactor.IntensityLevel.Extreme)
                                    {
                                        scaleX = 1.8f;
                                        scaleY = 3.4f;
                                    }

                                    transform.Scale = new Vector2(scaleX, scaleY);
                                }
                                else if (entityName == boneHeldArrowStringRef)
                                {
                                    var transform = keyframe.BoneTransforms[i];

                                    if (IntensityLevel == MelodyReactor.IntensityLevel.Normal)
                                    {
                                        transform.Position = new Vector2(-28, 108);
                                        transform.Scale = new Vector2(1.5f, 0.5f);
                                    }
                                    else if (IntensityLevel == MelodyReactor.IntensityLevel.High)
                                    {
                                        transform.Position = new Vector2(-30, 118);
                                        transform.Scale = new Vector2(1.6f, 0.75f);
                                    }
                                    else if (IntensityLevel == MelodyReactor.IntensityLevel.Extreme)
                                    {
                                        transform.Position = new Vector2(-30, 118);
                                        transform.Scale = new Vector2(2f, 1.15f);
                                    }

                                    //Smaller arrow offset
                                    transform.Position = new Vector2(0, 60);
                                }
                            }
                        }
                    }
                    break;
            }

            #region Convert normal approach to circles

            // Approach rotation by orientation: Right 90 degrees, Down 180 and Left 270, converted
            // to radians. Up and any other value give 0.
            if (setShine)
            {
                float angel = 0;
                switch (Orientation)
                {
                    case ObstacleOrientation.Down:
                        angel = MathHelper.ToRadians(180);
                        break;
                    case ObstacleOrientation.Left:
                        angel = MathHelper.ToRadians(270);
                        break;
                    case ObstacleOrientation.Right:
                        angel = MathHelper.ToRadians(90);
                        break;
                    default:
                        angel = 0;
                        break;
                }

                Sprite approachSprite = (Sprite)compositeEntity.
                    SceneItemBank[boneApproachStringRef];

                //approachSprite.SourceRectangle is get & set, not by reference???
                var rect = approachSprite.SourceRectangle.Value;
                // SourceRectangle is a nullable Rectangle, and .Value hands back a copy of the
                // struct, so the X change only takes effect once the copy is assigned back. The
                // setting picks between two source columns, 185 and 0.
                rect.X = MGame.Instance.Settings.UseAlternateLightOrbsArt ? 185 : 0;
                approachSprite.SourceRectangle = rect;

                // Applies the rotation to the approach and outline transforms in every keyframe of
                // every animation, in the same way as the arrow loop above.
                foreach (var anim in compositeEntity.Animations)
                {
                    foreach (var keyframe in anim.KeyFrames)
                    {
                        for (int i = 0; i < keyframe.BoneTransforms.Count; i++)
                        {
                            if (keyframe.BoneTransforms[i].BoneReference == boneApproachStringRef
                                || keyframe.BoneTransforms[i].BoneReference == boneOutlineStringRef)
                            {
                                var trans = keyframe.BoneTransforms[i];
                                trans.Rotation = angel;
                            }
                        }
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Returns score of how much the obstacle should
        /// increase the combo chain
        /// </summary>
        public int GetChainScore()
        {
            // Only a one-sample light orb adds 1. Everything else, long light orbs included, adds
            // 2.
            return IsLightOrb && Size == 1 ? 1 : 2;
        }

        /// <summary>
        /// Sets up the particle effect to match the
        /// obstacle's color
        /// </summary>
        void SetParticleEffectColor(MelodyEngine.SceneItems.ParticleEffect particleEffect, Color color)
        {
            Utils.SetParticleEffectColor(particleEffect, color);
        }


        /// <summary>
        /// Creates static indicator item depending on color/direction and intensity and 
        /// puts it in an item set
        /// </summary>
        public static ObstacleSceneItem CreateObstacleSceneItem(MelodyReactor.IntensityLevel level, int obstacleType)
        {
            //obstacleType = type % 4. 0=jump,1=backslide,2=wall,3=dive
            var objSceneItem = new ObstacleSceneItem();

            // Built without an owner, so only the intensity and the base type decide which
            // template is copied.
            objSceneItem.ParentObstacle = null;

            switch (level)
            {
                case MelodyReactor.IntensityLevel.Low:
                    // At Low, only Backslide gets an entity, copied from the ObstacleLow template.
                    // Its tail and fill source widths are zeroed, so nothing of the tail shows
                    // until Idle or Fill sets a width. Other Low types return an item with a null
                    // entity.
                    if (obstacleType == (int)ObstacleType.Backslide)
                    {
                        objSceneItem.CompositeEntity = MGame.Instance.TrackScene.CreateCopy<CompositeEntity>("ObstacleLow");

                        Sprite tail = (Sprite)objSceneItem.CompositeEntity.SceneItemBank[tailStringRef];
                        Sprite tailFill = (Sprite)objSceneItem.CompositeEntity.SceneItemBank[tailFillStringRef];

                        tail.SourceRectangle = new Rectangle(tail.SourceRectangle.Value.X,
                            tail.SourceRectangle.Value.Y, 0, tail.SourceRectangle.Value.Height);
                        tailFill.SourceRectangle = new Rectangle(tailFill.SourceRectangle.Value.X,
                            tailFill.SourceRectangle.Value.Y, 0, tailFill.SourceRectangle.Value.Height);
                    }
                    break;
                case MelodyReactor.IntensityLevel.Normal:
                    // Normal, High and Extreme pick a template per base type. High and Extreme
                    // share the wall template, and all three levels use the same arrow templates
                    // for Jump and FrontDive. Any other value leaves the entity null.
                    if (obstacleType == (int)ObstacleType.Wall)
                        objSceneItem.CompositeEntity = MGame.Instance.TrackScene.CreateCopy<CompositeEntity>("ObstacleWallNormal");
                    else if (obstacleType == (int)ObstacleType.Backslide)
                        objSceneItem.CompositeEntity = MGame.Instance.TrackScene.CreateCopy<CompositeEntity>("ObstacleIntermediateNormal");
                    else if (obstacleType == (int)ObstacleType.Jump)
                        objSceneItem.CompositeEntity = MGame.Instance.TrackScene.CreateCopy<CompositeEntity>("ObstacleArrow");
                    else if (obstacleType == (int)ObstacleType.FrontDive)
                        objSceneItem.CompositeEntity = MGame.Instance.TrackScene.CreateCopy<CompositeEntity>("ObstacleDoubleArrow");
                    break;
                case MelodyReactor.IntensityLevel.High:
                    if (obstacleType == (int)ObstacleType.Wall)
                        objSceneItem.CompositeEntity = MGame.Instance.TrackScene.CreateCopy<CompositeEntity>("ObstacleWallHigh");
                    else if (obstacleType == (int)ObstacleType.Backslide)
                        objSceneItem.CompositeEntity = MGame.Instance.TrackScene.CreateCopy<CompositeEntity>("ObstacleIntermediateHigh");
                    else if (obstacleType == (int)ObstacleType.Jump)
                        objSceneItem.CompositeEntity = MGame.Instance.TrackScene.CreateCopy<CompositeEntity>("ObstacleArrow");
                    else if (obstacleType == (int)ObstacleType.FrontDive)
                        objSceneItem.CompositeEntity = MGame.Instance.TrackScene.CreateCopy<CompositeEntity>("ObstacleDoubleArrow");
                    break;
                case MelodyReactor.IntensityLevel.Extreme:
                    if (obstacleType == (int)ObstacleType.Wall)
                        objSceneItem.CompositeEntity = MGame.Instance.TrackScene.CreateCopy<CompositeEntity>("ObstacleWallHigh");
                    else if (obstacleType == (int)ObstacleType.Backslide)
                        objSceneItem.CompositeEntity = MGame.Instance.TrackScene.CreateCopy<CompositeEntity>("ObstacleIntermediateDash");
                    else if (obstacleType == (int)ObstacleType.Jump)
                        objSceneItem.CompositeEntity = MGame.Instance.TrackScene.CreateCopy<CompositeEntity>("ObstacleArrow");
                    else if (obstacleType == (int)ObstacleType.FrontDive)
                        objSceneItem.CompositeEntity = MGame.Instance.TrackScene.CreateCopy<CompositeEntity>("ObstacleDoubleArrow");
                    break;
            }

            // Only a created entity is hidden, registered with the track scene and marked for
            // deletion. An item with a null entity is returned untouched.
            if (objSceneItem.CompositeEntity != null)
            {
                objSceneItem.CompositeEntity.Visible = false;
                MGame.Instance.TrackScene.RegisterSceneItem(objSceneItem.CompositeEntity);
                objSceneItem.CompositeEntity.MarkForDelete = true;
            }

            return objSceneItem;
        }


        #endregion

        #region Update / States
        /// <summary>
        /// Advances obstacle to a new state
        /// </summary>
        public void SetState(ObstacleState newState)
        {
            // While Enabled is false, every transition is ignored: only TimingResult is reset and
            // State keeps its value.
            if (!Enabled)
            {
                TimingResult = ObstacleTimingResult.Missed;
                return;
            }

            switch (newState)
            {
                // Idle clears the input flags and reapplies the obstacle's own colors, undoing
                // fail tints that SetColor left on the sprites and vertices.
                case ObstacleState.Idle:
                    InputError = false;
                    InputColorValidated = false;
                    InputDirectionValidated = false;
                    TimingResult = ObstacleTimingResult.Missed;
                    if (HasIndicatorSceneItemLoaded)
                    {
                        SetColor(this.Color, this.SecondaryColor);
                        PlayCompositeEntityAnimation(ANIM_IDLE);
                    }
                    break;
                // Enabled is cleared here, and State is assigned at the end of this call. The
                // early-return check only applies from the next call on.
                case ObstacleState.Disabled:
                    TimingResult = ObstacleTimingResult.Missed;
                    Enabled = false;
                    DisableCounter.Reset();
                    if (HasIndicatorSceneItemLoaded)
                    {
                        //Disabled
                        PlayCompositeEntityAnimation(ANIM_DISABLED);
                    }
                    break;
                case ObstacleState.Activated:
                    // Without a loaded indicator, Activated plays nothing and reports no score.
                    // With one, the activating animation plays, Low and light-orb obstacles fire
                    // particles, and Track.ObstacleScored is called.
                    if (HasIndicatorSceneItemLoaded)
                    {
                        PlayCompositeEntityAnimation(ANIM_ACTIVATING);

                        //Popping light
                        if (Track.TrackPieces[StartSampleID].ObstacleIndicatorSceneItem.Value.CompositeEntity != null)
                        {
                            if (IsLightOrb || IntensityLevel == MelodyReactor.IntensityLevel.Low)
                            {
                                MelodyEngine.SceneItems.ParticleEffect particleEffect = Track.ExplosionParticleEffects[(int)IntensityLevel];
                                SetParticleEffectColor(particleEffect, this.Color);
                                Vector2 particleEffectOffset = new Vector2(7, -190);
                                // The effect is picked from Track.ExplosionParticleEffects by
                                // intensity and offset from the base (7, -190). Low keeps the
                                // base, Normal becomes (43, -184), High (63, -178) and Extreme
                                // (100, -201).
                                switch (IntensityLevel)
                                {
                                    case MelodyReactor.IntensityLevel.Normal:
                                        particleEffectOffset.X = 43;
                                        particleEffectOffset.Y += 6;
                                        break;
                                    case MelodyReactor.IntensityLevel.High:
                                        particleEffectOffset.X = 63;
                                        particleEffectOffset.Y += 12;
                                        break;
                                    case MelodyReactor.IntensityLevel.Extreme:
                                        particleEffectOffset.X = 100;
                                        particleEffectOffset.Y = -201;
                                        break;
                                }

                                particleEffect.Visible = true;
                                particleEffect.Position = Track.TrackPieces[StartSampleID].
                                    ObstacleIndicatorSceneItem.Value.CompositeEntity.Position + particleEffectOffset;

                                particleEffect.Position = Track.Melody.TruePosition + particleEffectOffset;
                                particleEffect.Play();
                            }
                        }
                        Track.ObstacleScored(this);
                    }
                    break;
                // Failed always calls Track.ObstacleFailed, even without a loaded indicator. With
                // one, it grays the visuals and plays the long fail animation for long Low
                // obstacles.
                case ObstacleState.Failed:
                    TimingResult = ObstacleTimingResult.Missed;
                    if (HasIndicatorSceneItemLoaded)
                    {
                        SetColor(FAIL_COLOR, FAIL_COLOR);

                        if (Size > 1 && IntensityLevel == MelodyReactor.IntensityLevel.Low)
                        {
                            PlayCompositeEntityAnimation(ANIM_FAILED_LONG);
                        }
                        else
                        {
                            PlayCompositeEntityAnimation(ANIM_FAILED);
                        }
                    }
                    Track.ObstacleFailed(this);
                    break;
                // FailedGrace tints the obstacle pale and plays the activating animation rather
                // than a fail animation, then reports through Track.ObstacleFailedGrace.
                case ObstacleState.FailedGrace:
                    TimingResult = ObstacleTimingResult.Missed;
                    if (HasIndicatorSceneItemLoaded)
                    {
                        SetColor(FAIL_GRACE_COLOR, FAIL_GRACE_COLOR);
                        PlayCompositeEntityAnimation(ANIM_ACTIVATING);
                    }
                    Track.ObstacleFailedGrace(this);
                    break;
                // An interrupted fill grays the obstacle but plays the fill-stop animation only
                // for long Low obstacles. TimingResult keeps its value here, unlike in the fail
                // states.
                case ObstacleState.ActivatedFillInterrupted:
                    if (HasIndicatorSceneItemLoaded)
                    {
                        SetColor(FAIL_COLOR, FAIL_COLOR);
                        if (Size > 1 && IntensityLevel == MelodyReactor.IntensityLevel.Low)
                        {
                            PlayCompositeEntityAnimation(ANIM_FILL_STOP);
                        }
                    }
                    break;
                case ObstacleState.ActivatedFillStop:
                    // Runs without checking HasIndicatorSceneItemLoaded.
                    // PlayCompositeEntityAnimation only skips entities that are absent from the
                    // start piece.
                    PlayCompositeEntityAnimation(ANIM_FILL_STOP);
                    break;
                default:
                    break;
            }

            // Assigned after the switch, so every transition on an enabled obstacle records the
            // new state, even one that changed nothing visible.
            State = newState;
        }

        /// <summary>
        /// Returns the compositeEntity for 1 frame 
        /// </summary>
        CompositeEntity GetCompositeEntity()
        {
            // Looks up the indicator item stored on the track piece at StartSampleID. Returns null
            // when the slot is empty or holds no entity.
            if (Track.TrackPieces[StartSampleID].ObstacleIndicatorSceneItem.HasValue &&
                Track.TrackPieces[StartSampleID].ObstacleIndicatorSceneItem.Value.CompositeEntity != null)
            {
                return Track.TrackPieces[StartSampleID].ObstacleIndicatorSceneItem.Value.CompositeEntity;
            }
            return null;
        }

        /// <summary>
        /// Returns the compositeEntity for 1 frame 
        /// </summary>
        CompositeEntity GetActionCompositeEntity()
        {
            // Same lookup for the action item on the start piece, with the same null result when
            // it is absent.
            if (Track.TrackPieces[StartSampleID].ObstacleActionSceneItem.HasValue &&
                Track.TrackPieces[StartSampleID].ObstacleActionSceneItem.Value.CompositeEntity != null)
            {
                return Track.TrackPieces[StartSampleID].ObstacleActionSceneItem.Value.CompositeEntity;
            }
            return null;
        }

        void PlayCompositeEntityAnimation(string anim)
        {
            // Plays the same named animation on the indicator entity and on the action entity,
            // each only if present; a missing one is skipped.
            if (Track.TrackPieces[StartSampleID].ObstacleIndicatorSceneItem.HasValue &&
                Track.TrackPieces[StartSampleID].ObstacleIndicatorSceneItem.Value.CompositeEntity != null)
            {
                Track.TrackPieces[StartSampleID].ObstacleIndicatorSceneItem.Value.CompositeEntity.PlayAnimation(anim);
            }

            if (Track.TrackPieces[StartSampleID].ObstacleActionSceneItem.HasValue &&
                Track.TrackPieces[StartSampleID].ObstacleActionSceneItem.Value.CompositeEntity != null)
            {
                Track.TrackPieces[StartSampleID].ObstacleActionSceneItem.Value.CompositeEntity.PlayAnimation(anim);
            }
        }

        /// <summary>
        /// Play action animations
        /// </summary>
        public void ExplodeWall()
        {
            // Only walls react, and only at Normal or High intensity when the start piece holds an
            // action item.
            if (Type != ObstacleType.Wall)
                return;

            if (IntensityLevel == MelodyReactor.IntensityLevel.Normal || IntensityLevel == MelodyReactor.IntensityLevel.High)
            {
                if (Track.TrackPieces[StartSampleID].ObstacleActionSceneItem.HasValue)
                {
                    CompositeEntity compositeEntity = Track.TrackPieces[StartSampleID].ObstacleActionSceneItem.Value.CompositeEntity;

                    //Animate entity with transforms
                    compositeEntity.PlayAnimation(ANIM_ACTION);

                    //Fire dust at the same time
                    for (int i = IntensityLevel == MelodyReactor.IntensityLevel.High ? 0 : 1; i < 7; i++)
                    {
                        // Brick velocities start at (64, 12) for High and (43, 10) for Normal, and
                        // even indices take 6 off X and 4 off Y. For example, High brick 0 gets
                        // (58, 8) and Normal brick 3 gets (43, 10). Normal starts at brick 1,
                        // matching the skip in the wall-part tinting.
                        Vector2 pos = new Vector2(64, 12);

                        if (IntensityLevel == MelodyReactor.IntensityLevel.Normal)
                        {
                            pos.X = 43;
                            pos.Y = 10;
                        }

                        if (i % 2 == 0)
                        {
                            pos.X -= 6;
                            pos.Y -= 4;
                        }

                        // Each brick effect is recolored to the ground color, moved onto the wall
                        // entity's part named by Track.WallBrickNames at the same index, then
                        // reset and replayed. A burst still running from a previous wall restarts.
                        Utils.SetParticleTypeColor(Track.WallBrickParticleEffects[i].Emitter.ParticleTypes[0], Track.GroundColor, false);
                        Utils.SetParticleTypeVelocity(Track.WallBrickParticleEffects[i].Emitter.ParticleTypes[0], pos);

                        Track.WallBrickParticleEffects[i].Visible = true;
                        Track.WallBrickParticleEffects[i].Position = compositeEntity.SceneItemBank[Track.WallBrickNames[i]].Position;
                        Track.WallBrickParticleEffects[i].Reset();
                        Track.WallBrickParticleEffects[i].Play();

                        if (i == 2)
                        {
                            // Brick 2 also fires the intensity's explosion effect in the
                            // obstacle's color, offset by 40 on Y from that brick.
                            SetParticleEffectColor(Track.ExplosionParticleEffects[(int)IntensityLevel], this.Color);
                            Track.ExplosionParticleEffects[(int)IntensityLevel].Visible = true;
                            Track.ExplosionParticleEffects[(int)IntensityLevel].Position = Track.WallBrickParticleEffects[i].Position + new Vector2(0, 40);
                            Track.ExplosionParticleEffects[(int)IntensityLevel].Play();
                        }
                    }
                }

            }
        }
        #endregion

        #region Utilities

        public void Activate()
        {
            // Only an Idle obstacle activates; later calls do nothing until it returns to Idle.
            if (State == ObstacleState.Idle)
                SetState(ObstacleState.Activated);
        }

        /// <summary>
        /// Visual method only called when the fill action is interupted
        /// </summary>
        public void InteruptFill()
        {
            // Only allowed from Activated, so failed or already interrupted obstacles are left as
            // they are.
            if (State == ObstacleState.Activated)
                SetState(ObstacleState.ActivatedFillInterrupted);
        }


        /// <summary>
        /// Updates the sprite visual when filling a jump
        /// (Only in use for low intensity long obstacles)
        /// </summary>
        /// <param name="currentPos"></param>
        public void Fill(float currentPos)
        {
            // Only long Low obstacles with cached tail sprites respond. The fill width is the
            // distance from the fill sprite's X to currentPos, clamped to the tail's width. With a
            // tail 200 wide and the fill at X 500, currentPos 620 gives 120, anything left of 500
            // gives 0 and anything past 700 gives 200.
            if (Size <= 1)
                return;

            else if (IntensityLevel == MelodyReactor.IntensityLevel.Low)
            {
                float originalWidth;
                float newWidth;
                if (tailSprite != null && tailFillSprite != null)
                {
                    originalWidth = tailSprite.SourceRectangle.Value.Width;
                    newWidth = MathHelper.Clamp(currentPos - tailFillSprite.PositionX, 0, originalWidth);
                    tailFillSprite.SourceRectangle = new Rectangle(tailFillSprite.SourceRectangle.Value.X,
                        tailFillSprite.SourceRectangle.Value.Y, (int)newWidth, tailFillSprite.SourceRectangle.Value.Height);
                }
            }
        }

        /// <summary>
        /// A visual method to reset any visual changes/waiting state
        /// that may have occured when this obstacle is in its idle state. 
        /// </summary>
        public void Idle()
        {
            // Low obstacles reset their tail before the state change. The tail's source width
            // becomes the X distance between the start and end track pieces (0 for Size 1) and the
            // fill's width becomes 0, both with source X 0. The .Value reads expect the start
            // piece to hold an indicator item.
            if (IntensityLevel == MelodyReactor.IntensityLevel.Low)
            {
                float originalWidth = 0;

                if (IntensityLevel == MelodyReactor.IntensityLevel.Low && Size > 1)
                {
                    originalWidth = (Track.TrackPieces[EndSampleID].TopLeft.X -
                        Track.TrackPieces[StartSampleID].TopLeft.X);
                }

                var pillarIndex = 0;

                // These locals look the sprites up directly and shadow the cached fields, which
                // this method leaves unchanged.
                Sprite tailSprite = (Sprite)Track.TrackPieces[StartSampleID].ObstacleIndicatorSceneItem.Value.
                        CompositeEntity.SceneItemBank[tailStringRef];
                Sprite tailFillSprite = (Sprite)Track.TrackPieces[StartSampleID].ObstacleIndicatorSceneItem.Value.
                        CompositeEntity.SceneItemBank[tailFillStringRef];

                tailSprite.SourceRectangle = new Rectangle(pillarIndex, tailSprite.SourceRectangle.Value.Y,
                    (int)originalWidth, tailSprite.SourceRectangle.Value.Height);

                tailFillSprite.SourceRectangle = new Rectangle(pillarIndex, tailFillSprite.SourceRectangle.Value.Y,
                    0, tailFillSprite.SourceRectangle.Value.Height);
            }

            // Also reached by non-Low obstacles. SetState(Idle) reapplies the colors and the idle
            // animation when the indicator is loaded.
            SetState(ObstacleState.Idle);
        }

        public void Fail()
        {
            // Fail and FailGrace act only from Idle, so an obstacle that was already activated
            // cannot fail afterwards.
            if (State == ObstacleState.Idle)
                SetState(ObstacleState.Failed);
        }

        public void FailGrace()
        {
            if (State == ObstacleState.Idle)
                SetState(ObstacleState.FailedGrace);
        }
        #endregion

        #region 2D Rendering
        public void DrawDebug()
        {
            // The label width grows by 4 for each step of the intensity enum's value; for example,
            // value 2 gives 12 pixels.
            float labelHeight = 76;
            int labelWidth = 4 * ((int)IntensityLevel + 1);
            float margin = 26;

            var currentSampleID = Track.MelodyReactor.AudioEngine.MusicData.MusicInfo.CurrentSampleID;
            //This visual debug was mainly to debug rhythm placements earlier
            var piece = Track.TrackPieces[StartSampleID];
            Vector2 pos = piece.TopLeft + new Vector2(0, 1);
            Color xnaColorForball = Color;

            //Draw size bar
            if (Size > 1)
            {
                Color barColor = xnaColorForball;
                barColor.A = 255;
                // Bar segments run from StartSampleID through EndSampleID inclusive, each reaching
                // to the next piece's top-left X. Segments at or before the playing sample draw
                // white; later ones draw in the obstacle color, or in green when HasBeenReduced is
                // set.
                for (int i = StartSampleID; i <= EndSampleID; i++)
                {
                    int nextI = Track.MelodyReactor.AudioEngine.MusicData.GetSafeSampleID(i + 1);
                    var start = Track.TrackPieces[i].TopLeft;
                    var end = Track.TrackPieces[nextI].TopLeft;

                    start.Y = end.Y;

                    if (i <= currentSampleID)
                    {
                        barColor = Color.White;
                    }
                    else
                    {
                        barColor = Color;
                        if (HasBeenReduced)
                            barColor = new Color(0, 255, 128);
                    }

                    DrawingManager.DrawFilledRectangle(DrawingLayers.UI, start + new Vector2(0, margin + 2),
                        new Vector2(end.X - start.X, 8), barColor, DrawingBlendingType.Opaque);
                }
            }

            // The label turns white while the playing sample is inside the action window. For
            // example, Start 100 with a lead of 4 and an overflow of 3 gives samples 96 to 103.
            if (currentSampleID >= StartSampleID - ActionZoneSampleSize && currentSampleID <= StartSampleID + ActionZoneSampleOverFlow)
            {
                xnaColorForball = Color.White;
            }

            // The block above is 400 tall and spans from the start piece's left edge to its right
            // edge. It is translucent black for light orbs and translucent magenta otherwise.
            Vector2 obstaclePos = Track.TrackPieces[StartSampleID].TopRight;

            //Draw cycle block
            DrawingManager.DrawFilledRectangle(DrawingLayers.UI, pos + new Vector2(0, -400),
                new Vector2(obstaclePos.X - pos.X, 400), IsLightOrb ?
                new Color(0.0f, 0.0f, 0.0f, 0.5f) : new Color(1, 0.0f, 1, 0.5f));

            //Draw front label
            DrawingManager.DrawFilledRectangle(DrawingLayers.UI, pos + new Vector2(2, margin),
                new Vector2(labelWidth + 4, labelHeight + 4), Color.Black);

            //Draw front label
            DrawingManager.DrawFilledRectangle(DrawingLayers.UI, pos + new Vector2(4, margin + 2),
                new Vector2(labelWidth, labelHeight), xnaColorForball);

            //Draw action label
            int secondSampleID = StartSampleID - ActionZoneSampleSize;
            // The lead side is clamped at 0 and the overflow end at the last track piece.
            if (secondSampleID < 0)
                secondSampleID = 0;

            // Example: Start 2 with a lead of 4 starts the bar at piece 0. The end piece is capped
            // at the last track piece index.
            var start2 = Track.TrackPieces[secondSampleID];
            var end2 = Track.TrackPieces[Math.Min(StartSampleID + ActionZoneSampleOverFlow, Track.TrackPieces.Count - 1)];

            var pos2 = start2.TopLeft;//sample will either be in intensity or octave mode
            DrawingManager.DrawFilledRectangle(DrawingLayers.UI, new Vector2(pos2.X, pos2.Y + 1),
                new Vector2(end2.TopRight.X - pos2.X, 10), xnaColorForball);

            //Draw debug frequency label
            for (int i = 0; i < 12; i++)
            {
                // Twelve slots, 9 pixels apart. The red marker appears only when Note is between 0
                // and 11, so higher keys show no marker.
                DrawingManager.DrawFilledRectangle(DrawingLayers.UI, new Vector2(pos.X + 10, pos.Y + 20 + (i) * 9),
                    new Vector2(10, 7), Color.Black);

                if (i == Note)
                {
                    //Draw currently active note marker
                    DrawingManager.DrawFilledRectangle(DrawingLayers.UI, new Vector2(
                        pos.X + 11, pos.Y + 20 + (i) * 9 + 1), new Vector2(8, 5), Color.Red);
                }
            }
        }


        /// <summary>
        /// Returns the Vertices for the requested sample 
        /// </summary>
        public ObstactleVertexPositionTexturColor[] GetRenderingVertices(TrackPiece trackPieceStart, TrackPiece trackPieceEnd)
        {
            // Low intensity adds nothing and returns an empty array. Other levels append to the
            // shared list, which is copied out, so the returned array stays valid after the next
            // call clears the list.
            VerticesTempList.Clear();

            switch (IntensityLevel)
            {
                case MelodyReactor.IntensityLevel.Low:
                    break;
                case MelodyReactor.IntensityLevel.Normal:
                    DrawNormalLoudness(trackPieceStart, trackPieceEnd);
                    break;
                case MelodyReactor.IntensityLevel.High:
                    DrawHighLoudness(trackPieceStart, trackPieceEnd);
                    break;
                case MelodyReactor.IntensityLevel.Extreme:
                    DrawExtremeLoudness(trackPieceStart, trackPieceEnd);
                    break;
                default:
                    break;
            }

            return VerticesTempList.ToArray();
        }

        void DrawLowLoudness(Vector2 startPos, Vector2 endPos)
        {
        }



        /// <summary>
        /// Used to draw blocks
        /// </summary>
        /// <param name="topLeft"></param>
        /// <param name="topRight"></param>
        /// <param name="bottomLeft"></param>
        /// <param name="bottomRight"></param>
        /// <param name="color"></param>
        void AddQuadVertices(Vector2 topLeft, Vector2 topRight, Vector2 bottomLeft, Vector2 bottomRight, Color color, int border = 0)
        {
            //Calculate UV coordinates, x, y is actual manual 'position'
            float pixelWidthCache = 1;
            float pixelHeightCache = 1;

            // Vertices are added in the order top-left, bottom-left, top-right, bottom-right. U is
            // the X position itself (the divisor is 1), and V runs from 0 on the top edge to that
            // side's height on the bottom edge, so textures map one unit per pixel. The border
            // value is stored on all four vertices.
            VerticesTempList.Add(new ObstactleVertexPositionTexturColor(
                topLeft, color, new Vector2(topLeft.X / pixelWidthCache, 0), border));

            VerticesTempList.Add(new ObstactleVertexPositionTexturColor(
                bottomLeft, color, new Vector2(bottomLeft.X / pixelWidthCache, (bottomLeft.Y - topLeft.Y) / pixelHeightCache), border));

            VerticesTempList.Add(new ObstactleVertexPositionTexturColor(
                topRight, color, new Vector2(topRight.X / pixelWidthCache, 0), border));

            VerticesTempList.Add(new ObstactleVertexPositionTexturColor(
                bottomRight, color, new Vector2(bottomRight.X / pixelWidthCache, (bottomRight.Y - topRight.Y) / pixelHeightCache), border));
        }

        /// <summary>
        /// Redraw for alt. obstacle art
        /// </summary>
        void AddObstacleVertices(Vector2 topLeft, Vector2 topRight,
            Vector2 bottomLeft, Vector2 bottomRight, bool roundBorders, Color color)
        {
            // Without rounded borders, the whole shape is a single quad with border value 3.
            if (!roundBorders)
            {
                AddQuadVertices(topLeft, topRight, bottomLeft, bottomRight, color, 3);
                return;
            }

            // Rounded shapes pull both sides in by 24 to leave room for the corner slices built at
            // the end, then cut the body into strips up to 8 pixels wide.
            float widthPart = 8;

            //Get obstacle dimensions
            float height = bottomLeft.Y - topLeft.Y;

            //Manually indent obstacle to make space for angled corners
            float indent = 24;
            topLeft.X += indent;
            bottomLeft.X += indent;

            topRight.X -= indent;
            bottomRight.X -= indent;

            //Part 1, long jump on high
            if (IsSmoothCurve())
            {
                // Smooth curve: steps is the width divided by the strip width and rounded down, so
                // a width of 100 gives 12 strips of about 8.33. Each strip's top-right Y is the
                // midpoint of the two top Ys plus half their difference times cos(pi * i / steps).
                // This traces half a cosine from topLeft.Y at i = 0 to topRight.Y at i = steps,
                // with the bottom following at a fixed height.
                var prevTopLeft = (topLeft);
                var prevTopRight = (topRight);

                float newWidth = (topRight.X - topLeft.X);
                // A body narrower than 8 pixels uses one strip of its own width.
                if (widthPart > newWidth)
                    widthPart = newWidth;

                var steps = (int)Math.Floor((prevTopRight.X - prevTopLeft.X) / widthPart);
                var subWidth = (prevTopRight.X - prevTopLeft.X) / steps;
                var angel = MathHelper.Pi * 1 / steps;
                var consineY = (prevTopLeft.Y + prevTopRight.Y) / 2;
                var cosineX = (prevTopLeft.Y - prevTopRight.Y) / 2;


                var currentTopLeft = prevTopLeft;
                Vector2 currentTopRight = Vector2.Zero;

                for (int i = 1; i < steps + 1; i++)
                {
                    currentTopRight.X = prevTopLeft.X + (i * subWidth);
                    currentTopRight.Y = consineY + cosineX * IceMath.CosFromRadians(angel * i);

                    AddQuadVertices(currentTopLeft, currentTopRight,
                        currentTopLeft + new Vector2(0, height), currentTopRight + new Vector2(0, height), color, 0);
                    currentTopLeft = currentTopRight;
                }
            }
            else
            {
                // Straight body: steps is the bottom width divided by 8 and rounded up, so a width
                // of 100 gives 13. The last step snaps to the exact corners, so rounding in
                // segment / steps leaves no gap at the right edge.
                var segment = topRight - topLeft;
                var segmentBottom = bottomRight - bottomLeft;
                var steps = (int)Math.Ceiling((float)segmentBottom.X / widthPart);

                Vector2 sizeA = segment / steps;
                Vector2 sizeB = segment / steps;

                Vector2 prevTopLeft = topLeft;
                Vector2 prevBottomLeft = bottomLeft;

                for (int i = 1; i <= steps; i++)
                {
                    Vector2 currentTopRight = topLeft + i * sizeA;
                    Vector2 currentBottomRight = bottomLeft + i * sizeB;

                    if (i == steps)
                    {
                        currentTopRight = topRight;
                        currentBottomRight = bottomRight;
                    }

                    AddQuadVertices(prevTopLeft, currentTopRight, prevBottomLeft, currentBottomRight, color, 0);

                    prevTopLeft = currentTopRight;
                    prevBottomLeft = currentBottomRight;
                }
            }

            //Rounded corners
            for (int i = 0; i < (int)indent; i++)
            {
                // Corner slices: 24 steps, each covering one 24th of a quarter turn. The left
                // slices start 24 left of the body with top and bottom drawn in by 24 and curve
                // out to the body's full height. The right slices mirror this, starting at the
                // body edge at full height and closing in by 24 as they move 24 outward.
                float j = i;
                // The first left slice carries border 1 and the last right slice border 2; every
                // other quad, including the body strips, carries 0.
                int leftBorder = i == 0 ? 1 : 0;
                int rightBorder = i == (int)indent - 1 ? 2 : 0;

                float angelOld = MathHelper.PiOver2 / indent * j;
                float angelNew = MathHelper.PiOver2 / indent * (j + 1);

                float sinOld = IceMath.SinFromRadians(angelOld);
                float cosOld = IceMath.CosFromRadians(angelOld);

                float sinNew = IceMath.SinFromRadians(angelNew);
                float cosNew = IceMath.CosFromRadians(angelNew);

                float leftOldX = indent * -cosOld;
                float leftOldY = indent * (1 - sinOld);

                float rightOldX = indent * sinOld;
                float rightOldY = indent * (1 - cosOld);

                float leftNewX = indent * -cosNew;
                float rightNewX = indent * sinNew;

                // The last slice's inner edge is forced to 2 on the left and to the full 24 on the
                // right, so the final slices reach their end positions exactly.
                if (i == indent - 1)
                {
                    leftNewX = 2;
                    rightNewX = indent;
                }

                //Left quad
                var side0 = topLeft + new Vector2(leftOldX, leftOldY);
                var side1 = side0 + new Vector2(leftNewX - leftOldX, 0);
                var side2 = bottomLeft + new Vector2(leftOldX, -leftOldY);
                var side3 = side2 + new Vector2(leftNewX - leftOldX, 0);

                // The 2-pixel shifts on the last two left slices and the first two right slices
                // make those quads overlap their neighbors by 2 pixels at the joins.
                if (i == indent - 1)
                {
                    side0.X -= 2;
                    side2.X -= 2;
                }
                else if (i == indent - 2)
                {
                    side1.X += 2;
                    side3.X += 2;
                }

                AddQuadVertices(side0, side1, side2, side3, color, leftBorder);

                //Right quad
                side0 = topRight + new Vector2(rightOldX, rightOldY);
                side1 = side0 + new Vector2(rightNewX - rightOldX, 0);
                side2 = bottomRight + new Vector2(rightOldX, -rightOldY);
                side3 = side2 + new Vector2(rightNewX - rightOldX, 0);

                if (i == 1)
                {
                    side0.X -= 2;
                    side2.X -= 2;
                }
                else if (i == 0)
                {
                    side1.X += 2;
                    side3.X += 2;
                }

                AddQuadVertices(side0, side1, side2, side3, color, rightBorder);
            }
        }

        /// <summary>
        /// Builds the same rounded shape as AddObstacleVertices, but the body follows the track
        /// surface. Each strip's Y is the track top interpolated at that X, plus the fixed offset
        /// of topLeft from the track top at RenderingStartSampleID. Every Draw*Loudness method
        /// passes true for roundBorders.
        /// </summary>
        void AddTerrainObstacleVertices(Vector2 topLeft, Vector2 topRight,
            Vector2 bottomLeft, Vector2 bottomRight, bool roundBorders, Color color)
        {
            if (!roundBorders)
            {
                AddQuadVertices(topLeft, topRight, bottomLeft, bottomRight, color, 3);
                return;
            }

            float widthPart = 8;

            //Get obstacle dimensions
            float height = bottomLeft.Y - topLeft.Y;

            //Manually indent obstacle to make space for angled corners
            float indent = 24;
            topLeft.X += indent;
            bottomLeft.X += indent;

            topRight.X -= indent;
            bottomRight.X -= indent;

            //Actual with w/o indent
            var actualWidth = topRight.X - topLeft.X;

            //Y diff
            var diffY = topLeft.Y - Track.TrackPieces[this.RenderingStartSampleID].TopLeft.Y;

            //Part 1
            var steps = (int)Math.Ceiling((float)actualWidth / widthPart);

            //Find start point in track
            int pieceID = this.RenderingStartSampleID;
            float xPos = topLeft.X;

            Vector2 p1 = Track.TrackPieces[pieceID].TopLeft;
            Vector2 p2 = Track.TrackPieces[pieceID].TopRight;

            // Walks forward through track pieces until the X lies within one. The walk has no
            // upper bound, so pieces must exist out to the obstacle's right edge.
            while (xPos > p2.X)
            {
                pieceID++;
                p1 = Track.TrackPieces[pieceID].TopLeft;
                p2 = Track.TrackPieces[pieceID].TopRight;
            }

            //Get current y position on track 
            float differencePercent = (xPos - p1.X) / (p2.X - p1.X);
            // Linear interpolation within the piece: a piece from (0, 300) to (64, 332) at X 16
            // gives 25 percent and Y 308. distanceYToTrack, here 300 - 308 = -8, is later used to
            // shift the left corner.
            float posY = IceMath.Lerp(p1.Y, p2.Y, differencePercent);
            float distanceYToTrack = p1.Y - posY;

            var prevTopLeft = new Vector2(topLeft.X, posY + diffY);
            var prevBottomLeft = new Vector2(topLeft.X, posY + diffY + height);

            //Normal
            float closestPieceDistanceY = 0;

            for (int i = 1; i <= steps; i++)
            {
                // Each strip ends 8 pixels further along, and the same forward-only walk finds the
                // piece under it, so pieceID never moves backwards.
                float posX = topLeft.X + i * widthPart;

                p1 = Track.TrackPieces[pieceID].TopLeft;
                p2 = Track.TrackPieces[pieceID].TopRight;

                while (posX > p2.X)
                {
                    pieceID++;

                    p1 = Track.TrackPieces[pieceID].TopLeft;
                    p2 = Track.TrackPieces[pieceID].TopRight;
                }


                differencePercent = (posX - p1.X) / (p2.X - p1.X);
                posY = IceMath.Lerp(p1.Y, p2.Y, differencePercent);

                Vector2 currentTopRight = new Vector2(posX, posY + diffY);
                Vector2 currentBottomRight = new Vector2(posX, posY + diffY + height);

                if (i == steps)
                {
                    // On the last strip, the distance from the piece's right-hand top to the
                    // surface point is kept for shifting the right corner.
                    closestPieceDistanceY = p2.Y - posY;
                }

                AddQuadVertices(prevTopLeft, currentTopRight, prevBottomLeft, currentBottomRight, color, 0);

                prevTopLeft = currentTopRight;
                prevBottomLeft = currentBottomRight;
            }


            //Fix corners
            for (int i = 0; i < (int)indent; i++)
            {
                float j = i;
                int leftBorder = i == 0 ? 1 : 0;
                int rightBorder = i == (int)indent - 1 ? 2 : 0;

                float angelOld = MathHelper.PiOver2 / indent * j;
                float angelNew = MathHelper.PiOver2 / indent * (j + 1);

                float sinOld = IceMath.SinFromRadians(angelOld);
                float cosOld = IceMath.CosFromRadians(angelOld);

                float sinNew = IceMath.SinFromRadians(angelNew);
                float cosNew = IceMath.CosFromRadians(angelNew);

                float leftOldX = indent * -cosOld;
                float leftOldY = indent * (1 - sinOld);

                float rightOldX = indent * sinOld;
                float rightOldY = indent * (1 - cosOld);

                float leftNewX = indent * -cosNew;
                float rightNewX = indent * sinNew;

                if (i == indent - 1)
                {
                    leftNewX = 2;
                    rightNewX = indent;
                }

                //Left quad
                var side0 = topLeft + new Vector2(leftOldX, leftOldY);
                var side1 = side0 + new Vector2(leftNewX - leftOldX, 0);
                var side2 = bottomLeft + new Vector2(leftOldX, -leftOldY);
                var side3 = side2 + new Vector2(leftNewX - leftOldX, 0);

                if (i == indent - 1)
                {
                    side0.X -= 2;
                    side2.X -= 2;
                }
                else if (i == indent - 2)
                {
                    side1.X += 2;
                    side3.X += 2;
                }

                // Both corners are shifted on Y by the surface offsets measured at the start and
                // at the last strip, so they line up with the sloped body rather than with the
                // flat topLeft and topRight Y values.
                if (distanceYToTrack != 0)
                {
                    side0.Y -= distanceYToTrack;
                    side1.Y -= distanceYToTrack;
                    side2.Y -= distanceYToTrack;
                    side3.Y -= distanceYToTrack;
                }

                AddQuadVertices(side0, side1, side2, side3, color, leftBorder);



                //Right quad
                side0 = topRight + new Vector2(rightOldX, rightOldY);
                side1 = side0 + new Vector2(rightNewX - rightOldX, 0);
                side2 = bottomRight + new Vector2(rightOldX, -rightOldY);
                side3 = side2 + new Vector2(rightNewX - rightOldX, 0);

                if (i == 1)
                {
                    side0.X -= 2;
                    side2.X -= 2;
                }
                else if (i == 0)
                {
                    side1.X += 2;
                    side3.X += 2;
                }

                if (closestPieceDistanceY != 0)
                {
                    side0.Y -= closestPieceDistanceY;
                    side1.Y -= closestPieceDistanceY;
                    side2.Y -= closestPieceDistanceY;
                    side3.Y -= closestPieceDistanceY;
                }

                AddQuadVertices(side0, side1, side2, side3, color, rightBorder);
            }
        }

        /// <summary>
        /// Draw obstacle sample in storyboard
        /// </summary>
        void DrawNormalLoudness(TrackPiece trackPieceStart, TrackPiece trackPieceEnd)
        {
            // Shapes start at the start piece's top left. Long obstacles span to the end piece's
            // right edge, never less than 52 wide; Size 1 obstacles are exactly 52 wide. The right
            // end takes the end piece's Y.
            float indent = 0;
            Vector2 start = trackPieceStart.TopLeft;
            Vector2 end = trackPieceEnd.TopRight;

            //Skip first few columns because they never show
            start.X += indent;

            //Fix width (display the top)
            float normalHeight = 52;
            float width = normalHeight;

            if (Size > 1)
            {
                width = end.X - start.X - indent;

                if (width < normalHeight)
                    width = normalHeight;
            }

            var end2 = new Vector2(start.X + width, end.Y);
            var tailHeight = new Vector2(0, 24);

            // Y spans relative to the track top: long FrontDive -24 to 24, short FrontDive -150 to
            // 24, long Jump -158 to -110 (stretch 48 plus 110), short Jump -60 to 24, and
            // Backslide -380 to -240. Walls and light-orb types add nothing here.
            switch (Type)
            {
                case ObstacleType.FrontDive:
                    if (Size > 1)
                    {
                        var tailHeight2 = 24;
                        AddTerrainObstacleVertices(start - new Vector2(0, tailHeight2),
                            end2 - new Vector2(0, tailHeight2), start + new Vector2(0, 24),
                                    end2 + new Vector2(0, 24), true, Color);
                    }
                    else
                    {
                        float colorabe = 150;
                        //Ground before short jump
                        AddTerrainObstacleVertices(start - new Vector2(0, colorabe),
                            end2 - new Vector2(0, colorabe), start + tailHeight, end2 + tailHeight,
                                    true, Color);
                    }
                    break;
                case ObstacleType.Jump:
                    float jumpSize = 60;
                    if (Size > 1)
                    {
                        float stretch = 48;
                        jumpSize = stretch + 110;
                        AddTerrainObstacleVertices(start - new Vector2(0, jumpSize),
                            end2 - new Vector2(0, jumpSize), start - new Vector2(0, jumpSize - stretch),
                                    end2 - new Vector2(0, jumpSize - stretch), true, Color);
                    }
                    else
                    {
                        AddTerrainObstacleVertices(start - new Vector2(0, jumpSize),
                            end2 - new Vector2(0, jumpSize), start + tailHeight, end2 + tailHeight,
                                true, Color);
                    }
                    break;
                case ObstacleType.Backslide:
                    var offset = 140;
                    var height3 = 240;
                    var totalHeight = offset + height3;

                    AddTerrainObstacleVertices(start - new Vector2(0, totalHeight),
                        end2 - new Vector2(0, totalHeight),
                        start - new Vector2(0, height3), end2 - new Vector2(0, height3), true, Color);
                    break;
            }
        }

        /// <summary>
        /// Same layout as the Normal version, but with a minimum width of 64. Only FrontDive and
        /// Backslide produce geometry: short FrontDive spans -140 to 24, and Backslide gets the
        /// same band, -380 to -240, at any size.
        /// </summary>
        void DrawHighLoudness(TrackPiece trackPieceStart, TrackPiece trackPieceEnd)
        {
            float indent = 0;
            float indentBackslide = 0;

            Vector2 start = trackPieceStart.TopLeft;
            Vector2 end = trackPieceEnd.TopRight;

            //Skip first few columns because they never show
            start.X += indentBackslide;

            //Fix width (display the top)
            float size = 64;
            float actualWidth = size;

            if (Size > 1)
            {
                actualWidth = end.X - start.X - indent;
                if (actualWidth < size)
                    actualWidth = size;
            }

            var end2 = new Vector2(start.X + actualWidth, end.Y);
            var tailHeight = new Vector2(0, 24);

            switch (Type)
            {
                case ObstacleType.FrontDive:
                    if (Size > 1)
                    {
                        var tailHeight2 = 24;
                        AddTerrainObstacleVertices(start - new Vector2(0, tailHeight2),
                            end2 - new Vector2(0, tailHeight2), start + new Vector2(0, 24),
                                    end2 + new Vector2(0, 24), true, Color);
                    }
                    else
                    {
                        var height = 140;
                        AddTerrainObstacleVertices(start - new Vector2(0, height),
                            end2 - new Vector2(0, height), start + tailHeight, end2 + tailHeight,
                                    true, Color);
                    }
                    break;
                case ObstacleType.Backslide:
                    //0 height
                    if (Size > 1)
                    {
                        var backslideShade = 140;
                        var backslideBase = 240;
                        var totalHeight = backslideShade + backslideBase;
                        AddTerrainObstacleVertices(start - new Vector2(0, totalHeight),
                            end2 - new Vector2(0, totalHeight),
                            start - new Vector2(0, backslideBase), end2 - new Vector2(0, backslideBase), true, Color);
                    }
                    else
                    {
                        var backslideShade = 140;
                        var backslideBase = 240;
                        var totalHeight = backslideShade + backslideBase;
                        AddTerrainObstacleVertices(start - new Vector2(0, totalHeight),
                            end2 - new Vector2(0, totalHeight),
                            start - new Vector2(0, backslideBase), end2 - new Vector2(0, backslideBase), true, Color);
                    }
                    break;
            }
        }

        /// <summary>
        /// Minimum width 64 and a 36-pixel tail. Size 1 obstacles get a flat right end, but every
        /// case below requires Size &gt; 1, so they add no geometry at Extreme.
        /// </summary>
        void DrawExtremeLoudness(TrackPiece trackPieceStart, TrackPiece trackPieceEnd)
        {
            float indent = 0;
            float indentBackslide = 0;

            Vector2 start = trackPieceStart.TopLeft;
            Vector2 end = trackPieceEnd.TopRight;

            //Skip first few columns because they never show
            start.X += indentBackslide;

            //Fix width (display the top)
            float size = 64;
            float actualWidth = size;

            if (Size > 1)
            {
                actualWidth = end.X - start.X - indent;
                if (actualWidth < size)
                    actualWidth = size;
            }

            var end2 = new Vector2(start.X + actualWidth, end.Y);
            var tailHeight = new Vector2(0, 36);

            if (Size == 1)
                end2.Y = start.Y;

            // Long FrontDive draws two bands, -200 to 36 and -520 to -340 (offset 140 + 200,
            // height 180). Long Jump draws -222 to -138 and -124 to -40 (84 + 84 + 14 + 40 = 222,
            // 84 + 40 = 124). Long Backslide draws -400 to -200.
            switch (Type)
            {
                case ObstacleType.FrontDive:
                    if (Size > 1)
                    {
                        var colorLength = 200;
                        AddTerrainObstacleVertices(start - new Vector2(0, colorLength),
                            end2 - new Vector2(0, colorLength),
                            start + tailHeight, end2 + tailHeight,
                                    true, Color);

                        var height = 180;
                        var offset = 140 + colorLength;
                        var totalHeight = height + offset;
                        AddTerrainObstacleVertices(start - new Vector2(0, totalHeight),
                            end2 - new Vector2(0, totalHeight),
                            start - new Vector2(0, offset), end2 - new Vector2(0, offset), true, Color);
                    }
                    break;
                case ObstacleType.Jump:
                    //0 height
                    if (Size > 1)
                    {
                        var backslideShade = 84;
                        var colorabe = 14;

                        var part1 = 40;

                        var totalHeight = backslideShade * 2 + colorabe + part1;
                        var totalHeight2 = backslideShade + part1;

                        AddTerrainObstacleVertices(start - new Vector2(0, totalHeight),
                            end2 - new Vector2(0, totalHeight),
                            start - new Vector2(0, totalHeight - backslideShade), end2 - new Vector2(0, totalHeight - backslideShade), true, Color);
                        AddTerrainObstacleVertices(start - new Vector2(0, totalHeight2),
                            end2 - new Vector2(0, totalHeight2),
                            start - new Vector2(0, totalHeight2 - backslideShade), end2 - new Vector2(0, totalHeight2 - backslideShade), true, Color);
                    }
                    break;
                case ObstacleType.Backslide:
                    //0 height
                    if (Size > 1)
                    {
                        var backslideShade = 200;
                        var backslideBase = 200;
                        var totalHeight = backslideShade + backslideBase;
                        AddTerrainObstacleVertices(start - new Vector2(0, totalHeight),
                            end2 - new Vector2(0, totalHeight),
                            start - new Vector2(0, backslideBase), end2 - new Vector2(0, backslideBase), true, Color);
                    }
                    break;
            }
        }
        #endregion

        #region IComparable Implementation

        /// <summary>
        /// Orders obstacles by StartSampleID. Comparing an obstacle with itself gives 0, but two
        /// distinct obstacles on the same sample throw, so any sort that compares them throws too.
        /// A non-Obstacle argument throws InvalidCastException, and null fails when its
        /// StartSampleID is read.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            Obstacle o = (Obstacle)obj;

            if (StartSampleID > o.StartSampleID)
                return 1;
            if (StartSampleID < o.StartSampleID)
                return -1;

            if (this == o)
                return 0;

            throw new Exception("Two obstacles on the same sampleID");
        }
        #endregion
    }
}
