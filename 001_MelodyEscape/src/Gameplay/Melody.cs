/*
 * Drives the player character on a music track: it picks its animations, colors, trails, hair
 * motion and respawn fade from the track's per-frame state. The track calls TrackUpdate once per
 * frame with the current sample position, intensity, obstacle or transition, and input result.
 * That method compares the sample position against each obstacle's action zone to activate, fail
 * or end it, and routes the outcome through SetState to the handlers that choose and play
 * animations. The owning composite entity raises key-frame and loop-end events; OnKeyFrame and
 * OnAnimEnd use them to update the ground offset and hair impulse and to chain start, loop and end
 * animations through the animDatas table built at registration. Colors blend over several
 * UpdateColors calls after SetCharacterColor, and the trail and hair are advanced by
 * TrackUpdatePostGameEngine and UpdateHairStyle.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MelodyEscape.Drawing;
using MelodyEngine;
using MelodyEngine.SceneItems;
using MelodyEscape.Gameplay;
using System;
using System.Collections.Generic;
using System.Linq;

using MelodyEngine.Attributes;
using MelodyReactor;
using MelodyEscape;
using MelodyEngine.Components;


namespace MelodyEscape.Gameplay
{
    /// <summary>
    /// Component attached to the player's CompositeEntity. Gameplay enters through TrackUpdate,
    /// which calls SetState, which calls the On* handlers, which call PlayAnim. Engine animation
    /// events come back in through OnKeyFrame and OnAnimEnd.
    /// </summary>
    [IceComponent("MelodyComponent")]
    public class Melody : IceComponent
    {
        // --- PUBLIC MEMBERS ---
        
        // raw pixel correction for character stability
        public Vector2 PositionOffset = Vector2.Zero;

        public Vector2 TargetPosition;
        
        // Instance related
        public Track Track { get; private set; }
        /// <summary>
        /// Owning entity cast from base.Owner in OnRegister (and again in LoadDynamicHairTexture);
        /// every bone, sprite and animation lookup in this class goes through it.
        /// </summary>
        public CompositeEntity OwnerEntity { get; private set; }
        /// <summary>
        /// Zeroed by Reset; any other writes to it come from outside this class.
        /// </summary>
        public Vector2 TruePosition { get; set; }
        
        // status related
        public Anim CurrentAnim { get; private set; }
        /// <summary>
        /// Last state applied by SetState; SetState compares against it to skip re-applying the
        /// same state, and TrackUpdate checks it for Transition and ObstacleFailedGrace.
        /// </summary>
        public AnimState CurrentAnimState { get; private set; }
        public Obstacle CurrentObstacle { get; private set; }
        /// <summary>
        /// Written only at the very end of TrackUpdate, so during that call it still holds the
        /// previous frame's transition; SetState and the transition-start test compare its Start to
        /// tell whether a transition is new.
        /// </summary>
        public Transition? CurrentTransition { get; private set; }
        
        // appearance
        public Sprite HairFrontSprite { get; private set; } // currently used sprite
        public Sprite HairBackSprite { get; private set; } // currently used sprite
        public Sprite HeadPhonesGlow { get; private set; }
        public CompositeEntity HeadPhonesBeat { get; private set; }

        /// <summary>
        /// Changed only through SetMovementMode, which reports the previous value to
        /// OnNewMovementMode.
        /// </summary>
        public MovementMode MovementMode { get; private set; }
        public float Speed { get; set; }

        public bool ContinueActionNextFrame { get; set; }

        /// <summary>
        /// Polar form of PositionOffset, recomputed only in SetPositionOffset, so GetPosition can
        /// rotate the offset without recomputing its length and angle each call.
        /// </summary>
        public float PositionOffsetLength { get; private set; }
        public float PositionOffsetAngle { get; private set; }

        /// <summary>
        /// Written on each key frame from the hair impulse bone's position; UpdateHairStyle
        /// consumes it once and sets it back to zero.
        /// </summary>
        public Vector2 HairsImpulse { get; set; }

        /// <summary>
        /// True while the sample position lies inside a multi-sample obstacle's rendering range.
        /// The false-to-true edge resets trail slices, and the true-to-false edge cancels pad
        /// vibration.
        /// </summary>
        public bool IsOnLongObstacle { get; private set; }
        /// <summary>
        /// Fraction from 0 to 1 of the long obstacle's horizontal span already covered by the
        /// character; set back to 0 each frame an enabled obstacle is processed before being
        /// recomputed.
        /// </summary>
        public float LongObstacleProgress { get; private set; }

        public Vector2 PfxSlidePosition { get; set; }
        /// <summary>
        /// Latch so the sliding particle effect is started only once per slide; it is cleared when
        /// the slide sprite's opacity reaches 0 and a still-running effect is stopped.
        /// </summary>
        public bool IsPfxSlidePlaying { get; set; }

        /// <summary>
        /// FailedAnim and RespawnWait make TrackUpdate return early. SetSpawnStatus runs the entry
        /// side effects for each status, while assigning this property directly skips them.
        /// </summary>
        public MelodyEscape.SpawnStatus SpawnStatus { get; set; }

        /// <summary>
        /// Index into SkinsManager.Skins; Reset re-applies it together with CurrentHairStyleID.
        /// </summary>
        public int CurrentSkinID { get; set; }
        public int CurrentHairStyleID { get; set; }

        // constant keys
        const string boneGroundAnchorRef = "GroundAnchor";
        /// <summary>
        /// Name of the bone whose key-frame position becomes HairsImpulse; OnRegister hides the
        /// bone so only its transform is used.
        /// </summary>
        const string boneHairImpulseRef = "HairsImpulse";
        const string bonePfxSlideRef = "PfxSlide";
        const string spriteRootRef = "root";
        /// <summary>
        /// The pfx_slide sprite is made transparent, but its animated position and opacity are
        /// still read to place the sliding particle effect and to detect the end of a slide.
        /// </summary>
        const string spritePfxSlideRef = "pfx_slide";

        /// <summary>
        /// Scene bank keys that receive the skin material in ApplySkin; each key must resolve to a
        /// Sprite in the owner's bank.
        /// </summary>
        public static string[] SKIN_SPRITES_KEYS = new string[]
        {
            "pelvis_A",
            "thigh_left",
            "thigh_right",
            "leg_left",
            "leg_right",
            "hp_front_A",
            "hp_back_A",
            "torso_A",
            "torso_B",
            "torso_C",
            "torso_D",
            "torso_E",
            "shoulder_left",
            "shoulder_right",
            "arm_left",
            "arm_right",
            "hand_right",
            "foot_right",
            "head",
            "foot_left",
            "hand_left",
            "belt",
        };

        // Dynamic hair style bones
        private CompositeBone[] HPBones = new CompositeBone[2];
        /// <summary>
        /// Index 0 is the front bone and 1 the back bone, filled in OnRegister; SelectHairSprites
        /// repoints their SceneItem keys.
        /// </summary>
        private CompositeBone[] HairBones = new CompositeBone[2];
        /// <summary>
        /// Front/back pairs: entries 0 and 1 are the sprites already in the bank, and entries 2 and
        /// 3 are the keys LoadDynamicHairTexture adds for the render-target sprites.
        /// SelectHairSprites picks the pair with offset 0 or 2.
        /// </summary>
        private static string[] hairTexturesRef = new string[] { "hairs_front_A", "hairs_back_A", "hairs_front_B", "hairs_back_B" };

        // --- PRIVATE MEMBERS ---

        // debug
        bool showDebug = false;

        // settings
        AnimData[] animDatas;

        // counters
        IceCounter respawnCounter = new IceCounter(8f);

        // sprites
        Sprite rootSprite;
        /// <summary>
        /// Animated sprite whose position is the anchor for the sliding particle effect when not
        /// walking.
        /// </summary>
        Sprite pfxSlideSprite;
        /// <summary>
        /// Together with trailBotSprite, gives the top and bottom edge points of each trail slice
        /// added in TrackUpdatePostGameEngine.
        /// </summary>
        Sprite trailTopSprite;
        Sprite trailBotSprite;
        Sprite footRight;

        /// <summary>
        /// Wall obstacle stored by Kick and exploded once kickDelayCounter runs out in TrackUpdate,
        /// then cleared.
        /// </summary>
        Obstacle lastWallObstacle;

        CompositeAnimation[] compositeAnims;

        // key frames
        Dictionary<string, int> synchKeyFrames = new Dictionary<string, int>();

        // colors
        Color characterColor = Obstacle.FAIL_COLOR;
        /// <summary>
        /// characterColor blends from oldTargetCharacterColor toward targetCharacterColor as
        /// colorSwitchProgress grows by colorSwitchRate per UpdateColors call, clamped to 1. For
        /// example, a rate of 0.1 takes 10 calls, 0.8 takes 2 calls (0.8, then 1.6 clamped to 1),
        /// and 1 or 10.1 takes a single call.
        /// </summary>
        Color targetCharacterColor = Obstacle.FAIL_COLOR;
        Color oldTargetCharacterColor = Obstacle.FAIL_COLOR;
        float colorSwitchProgress;
        float colorSwitchRate;
        bool isColorSwitching;
        
        // temp
        int lastObstacleVibrationID = -1;

        // kick delay
        IceCounter kickDelayCounter = new IceCounter(5f);

        /// <summary>
        /// ShowTrail refills it on every sliding frame. Once refills stop,
        /// TrackUpdatePostGameEngine counts it down, fading the trail out; at 0 no segments are
        /// drawn.
        /// </summary>
        public IceCounter TrailFadeOffCounter = new IceCounter(8f);
        /// <summary>
        /// Decides whether each trail frame appends a new slice or stretches the last one, so
        /// slices are added at a fixed frame rate.
        /// </summary>
        public IceCounter TrailRateCounter = new IceCounter(1f);

        #region Init
        /// <summary>
        /// Starts with a fallback ground offset until the first key frame supplies the GroundAnchor
        /// bone position, and fills the sync table used when a looping movement animation ends.
        /// </summary>
        public Melody()
        {
            // PositionOffset is zero before this call, so the new value differs and the cached
            // length and angle are filled in.
            SetPositionOffset(new Vector2(-7, 201));

            compositeAnims = new CompositeAnimation[IceMath.GetEnumValuesCount(typeof(Anim))];

            // Maps the name of the last key frame of a looping walk, jog or run animation to the
            // key frame index at which OnAnimEnd starts the next movement animation. Names not
            // listed here give index 0.
            synchKeyFrames["SynchWalkingUpRight"] = 4;
            synchKeyFrames["SynchWalkingContactLeft"] = 5;

            synchKeyFrames["SynchJoggingUpLeft"] = 0;
            synchKeyFrames["SynchJoggingAirRight"] = 1;
            synchKeyFrames["SynchJoggingContactRight"] = 2;
            synchKeyFrames["SynchJoggingPassingRight"] = 4;
            synchKeyFrames["SynchJoggingUpRight"] = 5;
            synchKeyFrames["SynchJoggingAirLeft"] = 6;
            synchKeyFrames["SynchJoggingContactLeft"] = 7;
            synchKeyFrames["SynchJoggingDownLeft"] = 8;

            synchKeyFrames["SynchRunningUpLeft"] = 0;
            synchKeyFrames["SynchRunningAirRight"] = 1;
            synchKeyFrames["SynchRunningContactRight"] = 2;
            synchKeyFrames["SynchRunningPassingRight"] = 4;
            synchKeyFrames["SynchRunningUpRight"] = 5;
            synchKeyFrames["SynchRunningAirLeft"] = 6;
            synchKeyFrames["SynchRunningContactLeft"] = 7;
            synchKeyFrames["SynchRunningDownLeft"] = 8;

            // reset and apply appearance settings
            CurrentSkinID = 0;
            CurrentHairStyleID = 0;
        }

        /// <summary>
        /// Builds animDatas indexed by Anim value. For each enum value i, it finds the entity
        /// animation with the same name, writes i into that animation's Tag, and keeps its list
        /// position as OrderID for PlayAnimationID. It then adds the chaining, end-animation and
        /// fail flags used by OnAnimEnd and SetState. The loop assumes the Anim values run
        /// contiguously from 0, because it casts the loop index back to Anim.
        /// </summary>
        void BuildAnimList()
        {
            int enumValuesCOunt = IceMath.GetEnumValuesCount(typeof(Anim));
            animDatas = new AnimData[enumValuesCOunt];

            // Prepare anim bank, it's easier to use once all anims loaded and optimize memory layout
            for (int i = 0; i < enumValuesCOunt; i++)
            {
                // The enum member's name is the lookup key, so for example Anim.Jogging matches an
                // entity animation named "Jogging".
                var name = ((Anim)i).ToString();

                // Stays -1 when no entity animation carries this name, and that -1 is what
                // PlayAnim later passes to PlayAnimationID.
                int orderID = -1;
                for (int j = 0; j < OwnerEntity.Animations.Count; j++)
                {
                    if (name == OwnerEntity.Animations[j].Name)
                    {
                        // The Tag is how OnAnimEnd and the ObstacleEnd branch of SetState map a
                        // playing CompositeAnimation back to its animDatas entry.
                        OwnerEntity.Animations[j].Tag = i;
                        orderID = j;
                        break;
                    }
                }

                animDatas[i] = new AnimData(name, orderID);
            }

            // Prepare remaining stuff
            animDatas[(int)Anim.JoggingKneeSlideStart].SetNextAnim(Anim.JoggingKneeSliding, 0, Anim.JoggingKneeSlideEnd);
            // Like the line above, each Start animation chains into its looping middle animation
            // from frame 0, and the third argument names the End animation. OnAnimEnd chooses
            // between the loop and the end depending on whether the player is still on the long
            // obstacle the start animation was played for.
            animDatas[(int)Anim.RunningKneeSlideStart].SetNextAnim(Anim.RunningKneeSliding, 0, Anim.RunningKneeSlideEnd);
            animDatas[(int)Anim.LongJumpStart].SetNextAnim(Anim.LongJumping, 0, Anim.LongJumpEnd);
            animDatas[(int)Anim.JumpSlideStart].SetNextAnim(Anim.JumpSliding, 0, Anim.JumpSlideEnd);
            animDatas[(int)Anim.JoggingSlidingStart].SetNextAnim(Anim.JoggingSliding, 0, Anim.JoggingSlidingEnd);
            animDatas[(int)Anim.RunningSlidingStart].SetNextAnim(Anim.RunningSliding, 0, Anim.RunningSlidingEnd);
            animDatas[(int)Anim.RunningBoostStart].SetNextAnim(Anim.RunningBoosting, 0, Anim.RunningBoostEnd);
            animDatas[(int)Anim.DashingBackSlideStart].SetNextAnim(Anim.DashingBackSliding, 0, Anim.DashingBackSlideEnd);
            animDatas[(int)Anim.DashingFrontSlideStart].SetNextAnim(Anim.DashingFrontSliding, 0, Anim.DashingFrontSlideEnd);
            animDatas[(int)Anim.DashingJumpSlideStart].SetNextAnim(Anim.DashingJumpSliding, 0, Anim.DashingJumpSlideEnd);

            // The looping middle animations record only their End animation; SetState's
            // ObstacleEnd branch plays it when a hold finishes while the loop is current.
            animDatas[(int)Anim.JoggingKneeSliding].SetEndAnim(Anim.JoggingKneeSlideEnd);
            animDatas[(int)Anim.RunningKneeSliding].SetEndAnim(Anim.RunningKneeSlideEnd);
            animDatas[(int)Anim.LongJumping].SetEndAnim(Anim.LongJumpEnd);
            animDatas[(int)Anim.JumpSliding].SetEndAnim(Anim.JumpSlideEnd);
            animDatas[(int)Anim.JoggingSliding].SetEndAnim(Anim.JoggingSlidingEnd);
            animDatas[(int)Anim.RunningSliding].SetEndAnim(Anim.RunningSlidingEnd);
            animDatas[(int)Anim.RunningBoosting].SetEndAnim(Anim.RunningBoostEnd);
            animDatas[(int)Anim.DashingBackSliding].SetEndAnim(Anim.DashingBackSlideEnd);
            animDatas[(int)Anim.DashingFrontSliding].SetEndAnim(Anim.DashingFrontSlideEnd);
            animDatas[(int)Anim.DashingJumpSliding].SetEndAnim(Anim.DashingJumpSlideEnd);


            // Two-argument chains have no end animation, so OnAnimEnd plays the next animation
            // straight away from the given frame. For example, WalkingJump resumes Walking at key
            // frame 4.
            animDatas[(int)Anim.JoggingStart].SetNextAnim(Anim.Jogging, 0);
            animDatas[(int)Anim.JoggingXAWalk].SetNextAnim(Anim.Running, 0);
            animDatas[(int)Anim.JoggingXStart].SetNextAnim(Anim.Jogging, 0);
            animDatas[(int)Anim.RunningStart].SetNextAnim(Anim.Running, 0);
            animDatas[(int)Anim.WalkingJump].SetNextAnim(Anim.Walking, 4);
            animDatas[(int)Anim.WalkingStart].SetNextAnim(Anim.Walking, 0);
            animDatas[(int)Anim.RunningJump].SetNextAnim(Anim.Dashing, 0);
            animDatas[(int)Anim.RunningXLand].SetNextAnim(Anim.Dashing, 0);

            // "no hit" fail anims
            animDatas[(int)Anim.JoggingFailA].IsFailAnim = true;
            // Fail animations are flagged so that when one of them ends, OnAnimEnd does not switch
            // to the Movement state; the playMovAnim check in TrackUpdate restores movement
            // instead, once nothing else is playing.
            animDatas[(int)Anim.JoggingFailB].IsFailAnim = true;
            animDatas[(int)Anim.JoggingFailX].IsFailAnim = true;
            animDatas[(int)Anim.JoggingFailY].IsFailAnim = true;
            animDatas[(int)Anim.JoggingFailLongA].IsFailAnim = true;
            animDatas[(int)Anim.JoggingFailLongB].IsFailAnim = true;
            animDatas[(int)Anim.JoggingFailLongX].IsFailAnim = true;
            animDatas[(int)Anim.JoggingFailLongY].IsFailAnim = true;
            animDatas[(int)Anim.RunningFailA].IsFailAnim = true;
            animDatas[(int)Anim.RunningFailB].IsFailAnim = true;
            animDatas[(int)Anim.RunningFailX].IsFailAnim = true;
            animDatas[(int)Anim.RunningFailY].IsFailAnim = true;
            animDatas[(int)Anim.DashingFailY].IsFailAnim = true;
            animDatas[(int)Anim.DashingFailA].IsFailAnim = true;
        }

        // enabled by parent when registered as a sprites component (therefore gets initialized)
        public override void OnRegister()
        {
            // Runs when the component is registered on its entity. It needs Track to be set
            // already, because it reads Track.FootTrailParticleEffects, and the Reset at the end
            // calls into Track.HairRenderer.
            Enabled = true;

            // sprites bank is reserved for player instead of singletons
            OwnerEntity = base.Owner as CompositeEntity;
            // From here on, every key frame and every end of an animation loop on the entity calls
            // back into this class. The table built on the next line must exist before the first
            // entity update raises these events.
            OwnerEntity.KeyFrameReached += OnKeyFrame;
            OwnerEntity.EndOfAnimLoopReached += OnAnimEnd;

            // Needs OwnerEntity to be assigned, because it searches OwnerEntity.Animations.
            BuildAnimList();

            // hide dynamic hair position anchor
            var hairPositionAnchor = OwnerEntity.FindBone(boneHairImpulseRef);
            // Hiding the bone keeps it from drawing, while OnKeyFrame can still read its transform
            // each key frame.
            hairPositionAnchor.MasterVisibility = false;

            // Looked up by key; the `as` cast yields null if that bank entry is not a Sprite.
            footRight = OwnerEntity.SceneItemBank["foot_right"] as Sprite;

            // The headphone bones are toggled together by ApplyHeadphonesVisibility, and the hair
            // bones are retargeted by SelectHairSprites.
            HPBones[0] = OwnerEntity.FindBone("HP_Front");
            HPBones[1] = OwnerEntity.FindBone("HP_Back");
            HairBones[0] = OwnerEntity.FindBone("Hairs_Front");
            HairBones[1] = OwnerEntity.FindBone("Hairs_Back");

            // hide PfxSlide, its just a timer now
            var transparentMaterial = SceneManager.GlobalDataHolder.GetMaterial("PixelTransparent");
            // The sprite is given a transparent material instead of being removed, because its
            // animated position and opacity still drive the sliding particle effect.
            SetSpriteMaterial(spritePfxSlideRef, transparentMaterial);

            // hide trail top/bot
            SetSpriteMaterial("trail_top", transparentMaterial);
            SetSpriteMaterial("trail_bot", transparentMaterial);

            // hide ground anchor
            SetSpriteMaterial("ground_anchor", transparentMaterial);

            SetSpriteMaterial("trail_top", transparentMaterial);
            SetSpriteMaterial("trail_top", transparentMaterial);

            // Set track required emitters
            OwnerEntity.SceneItemBank["foot_trail_left"] = Track.FootTrailParticleEffects[0];
            // Replaces the entity's foot trail items with the track's emitters, so
            // ApplyCharacterColor can tint the same effects the entity moves.
            OwnerEntity.SceneItemBank["foot_trail_right"] = Track.FootTrailParticleEffects[1];

            // grab sprites
            rootSprite = OwnerEntity.SceneItemBank[spriteRootRef] as Sprite;
            // These references are cached once; later frames read their animated positions without
            // going through the bank again.
            pfxSlideSprite = OwnerEntity.SceneItemBank[spritePfxSlideRef] as Sprite;
            trailTopSprite = OwnerEntity.SceneItemBank["trail_top"] as Sprite;
            trailBotSprite = OwnerEntity.SceneItemBank["trail_bot"] as Sprite;

            // We need to update the composite at least once in order to load anim data properly
            OwnerEntity.Update(0.016666668f);

            // Reset re-applies skin and hair, clears all per-run state and starts the Walking
            // animation; it runs after the single 1/60 s entity update above, so animation data is
            // already loaded.
            Reset();
        }
        #endregion
        #region Appearance

        /// <summary>
        /// Turns the settings' skin and hair style names into ids through the mods managers. A
        /// negative id means the name was not found and falls back to entry 0, and the chosen ids
        /// are kept so Reset can re-apply them.
        /// </summary>
        public void ApplyAppearanceSettings(MelodySettings settings)
        {
            // validate ids and default if needed
            CurrentSkinID = MGame.Instance.ModsManager.SkinsManager.GetSkinID(settings.Skin);
            CurrentHairStyleID = MGame.Instance.ModsManager.HairStylesManager.GetHairStyleID(settings.HairStyle);

            if (CurrentSkinID < 0) { CurrentSkinID = 0; }
            if (CurrentHairStyleID < 0) { CurrentHairStyleID = 0; }

            ApplySkin(CurrentSkinID);
            ApplyHairStyle(CurrentHairStyleID);
        }

        /// <summary>
        /// An out-of-range id falls back to skin 0, so a stale id stored in CurrentSkinID cannot
        /// index past the list.
        /// </summary>
        public void ApplySkin(int skinID)
        {
            if (skinID < 0 || skinID >= MGame.Instance.ModsManager.SkinsManager.Skins.Count)
            {
                skinID = 0;
            }

            var material = MGame.Instance.ModsManager.SkinsManager.Skins[skinID].Material;

            // The loop walks the keys in order and stops at the first sprite that already uses
            // this material; until then, each sprite gets the material and its area is re-applied.
            foreach (var reference in SKIN_SPRITES_KEYS)
            {
                var spt = OwnerEntity.SceneItemBank[reference] as Sprite;

                if (spt.Material == material)
                {
                    break;
                }

                spt.Material = material;
                // Re-applies the sprite's existing MaterialArea so its source region is set up
                // against the newly assigned material.
                spt.ApplyMaterialArea(spt.MaterialArea);
            }
        }

        /// <summary>
        /// Indexes outside the list fall back to style 0. The style is loaded into the track's hair
        /// renderer, and the style's HideHeadphones flag decides whether the headphone bones are
        /// shown.
        /// </summary>
        public void ApplyHairStyle(int styleID)
        {
            if (styleID < 0 || styleID >= MGame.Instance.ModsManager.HairStylesManager.HairStyles.Count)
            {
                styleID = 0;
            }

            var hairStyle = MGame.Instance.ModsManager.HairStylesManager.HairStyles[styleID];

            Track.HairRenderer.LoadHairStyle(hairStyle);

            ApplyHeadphonesVisibility(hairStyle.HideHeadphones);
        }

        /// <summary>
        /// MasterVisibility on the bone controls both headphone parts at once, front and back.
        /// </summary>
        public void ApplyHeadphonesVisibility(bool hideHeadphones)
        {
            HPBones[0].MasterVisibility = !hideHeadphones;
            HPBones[1].MasterVisibility = !hideHeadphones;
        }

        /// <summary>
        /// Assumes the key exists and holds a Sprite; otherwise the cast yields null and the
        /// assignment that follows fails.
        /// </summary>
        void SetSpriteMaterial(string spriteRef, Material material)
        {
            var sprite = OwnerEntity.SceneItemBank[spriteRef] as Sprite;
            sprite.Material = material;
        }
        #endregion
        #region Dynamic hair style
        /// <summary>
        /// Restores a start-of-run state: appearance, transform, animation state, color, trail,
        /// spawn status, counters and the Walking animation. OnRegister calls it, and it can be
        /// called again to restart.
        /// </summary>
        public void Reset()
        {
            // The mod studio runs the character without the game and applies skin and hair itself.
            if (MGame.Instance != null)
            {
                ApplySkin(CurrentSkinID);
                ApplyHairStyle(CurrentHairStyleID);
            }

            // Restores the transform that Update's respawn scale and opacity ramp may have left
            // part-way.
            base.Owner.Rotation = 0;
            base.Owner.Scale = Vector2.One;
            base.Owner.Opacity = 255;
            base.Owner.Position = Vector2.Zero;
            TruePosition = Vector2.Zero;

            CurrentAnimState = AnimState.Idle;
            CurrentObstacle = null;
            CurrentTransition = null;

            // A rate of 1 completes the blend to FAIL_COLOR on the next UpdateColors call.
            SetCharacterColor(Obstacle.FAIL_COLOR, 1);

            OwnerEntity.AnimationSpeed = 1;
            IsPfxSlidePlaying = false;
            IsOnLongObstacle = false;

            // Set directly rather than through SetSpawnStatus, so the respawn grow-in is not
            // triggered here.
            SpawnStatus = MelodyEscape.SpawnStatus.Playing;

            // Emptying the counter stops TrackUpdatePostGameEngine from adding trail slices until
            // ShowTrail is called again.
            TrailFadeOffCounter.Empty();

            // Plays Walking from key frame 0. This goes through animDatas, so BuildAnimList must
            // have run first.
            PlayAnim(Anim.Walking, 0);
            respawnCounter.Empty();

            // -1 lets the next obstacle vibrate in autoplay, because no obstacle has that
            // StartSampleID.
            lastObstacleVibrationID = -1;

            kickDelayCounter.Empty();
        }

        /// <summary>
        /// Creates two sprites that sample the shared hair render target. The front sprite reads
        /// the 512x440 region at x 0 and the back sprite the region at x 512, both pivoted at (256,
        /// 180). They are added to the bank under the dynamic keys at hairTexturesRef[2] and [3].
        /// It resolves OwnerEntity itself, so it does not depend on OnRegister having run.
        /// </summary>
        public void LoadDynamicHairTexture()
        {
            OwnerEntity = base.Owner as CompositeEntity;

            HairFrontSprite = new Sprite()
            {
                Layer = 6,
                Name = "HairFrontSprite",
                IsPivotRelative = false,
                Pivot = new Vector2(256, 180),
                Position = new Vector2(0, 0),
                SourceRectangle = new Rectangle(0, 0, 512, 440),
                Material = new Material("HairFront", MRenderTargetsManager.HairRendererRenderTarget, AssetScope.Singleton),
                Opacity = 55,
                BlendingType = MelodyEngine.Drawing.DrawingBlendingType.AlphaBlend,
                Tint = Obstacle.FAIL_COLOR,
            };

            // Registered under "hairs_front_B", which SelectHairSprites(true) later assigns to the
            // front hair bone.
            OwnerEntity.SceneItemBank.Add(hairTexturesRef[2], HairFrontSprite);

            // BACK

            HairBackSprite = new Sprite()
            {
                Layer = 6,
                Name = "HairBackSprite",
                IsPivotRelative = false,
                Pivot = new Vector2(256, 180),
                Position = new Vector2(0, 0),
                SourceRectangle = new Rectangle(512, 0, 512, 440),
                Material = new Material("HairBack", MRenderTargetsManager.HairRendererRenderTarget, AssetScope.Singleton),
                Opacity = 255,
                BlendingType = MelodyEngine.Drawing.DrawingBlendingType.AlphaBlend,
                Tint = Obstacle.FAIL_COLOR,
            };

            // The back sprite reads the right half of the render target, x from 512 to 1023, and
            // uses full opacity, where the front sprite uses 55.
            OwnerEntity.SceneItemBank.Add(hairTexturesRef[3], HairBackSprite);
        }

        /// <summary>
        /// Example: true gives offset 2, so the "hairs_front_B" and "hairs_back_B" sprites are
        /// used; false gives offset 0 and the "_A" pair. Both the bones and the tinted properties
        /// are repointed, so drawing and ApplyCharacterColor stay in step. This needs HairBones
        /// from OnRegister, and for true it also needs LoadDynamicHairTexture.
        /// </summary>
        public void SelectHairSprites(bool dynamicEnabled)
        {
            int offset = dynamicEnabled ? 2 : 0;
            HairFrontSprite = OwnerEntity.SceneItemBank[hairTexturesRef[offset]] as Sprite;
            HairBackSprite = OwnerEntity.SceneItemBank[hairTexturesRef[offset + 1]] as Sprite;

            HairBones[0].SceneItem = hairTexturesRef[offset];
            HairBones[1].SceneItem = hairTexturesRef[offset + 1];
        }
        #endregion

        #region Animation
        /// <summary>
        /// Linear search over the entity's animations by name; returns the first match, or null if
        /// none matches.
        /// </summary>
        CompositeAnimation GetCompositeAnimationFromName(string name)
        {
            foreach (var anim in OwnerEntity.Animations)
            {
                if (anim.Name == name)
                {
                    return anim;
                }
            }

            return null;
        }
        #endregion

        #region Update
        /// <summary>
        /// Runs the respawn grow-in. While respawnCounter is non-zero, each call decrements it and
        /// sets scale (0 to 1) and opacity (0 to 255) from its lerp progress.
        /// SetSpawnStatus(Playing) refills the counter; Reset empties it.
        /// </summary>
        public override void Update(float elapsedTime)
        {
            // Do we have a repawn thing
            if (respawnCounter.CurrentValue > 0)
            {
                respawnCounter.Decrement();

                float progress = respawnCounter.GetLerpProgress();

                Owner.Scale = new Vector2(IceMath.Lerp(0, 1, progress));
                Owner.Opacity = IceMath.LerpByte(0, 255, progress);
            }

            // Once the counter is empty, the transform is snapped to full size and opacity, so a
            // last fractional step cannot leave the character slightly shrunk.
            if (respawnCounter.CurrentValue == 0 && Owner.Scale.X != 1)
            {
                Owner.Scale = Vector2.One;
                Owner.Opacity = 255;
            }
        }
        #endregion

        #region Movement
        /// <summary>
        /// Recomputes the cached length and angle only when the offset actually changes. For
        /// example, (-7, 201) gives a length of sqrt(49 + 40401), about 201.12.
        /// </summary>
        void SetPositionOffset(Vector2 newOffset)
        {
            if (newOffset != PositionOffset)
            {
                PositionOffset = newOffset;
                PositionOffsetLength = PositionOffset.Length();
                PositionOffsetAngle = PositionOffset.Angle();
            }
        }

        /// <summary>
        /// Any IntensityLevel value not listed falls to the default label and maps to Walking.
        /// </summary>
        public MovementMode GetMovementMode(IntensityLevel loudness)
        {
            switch (loudness)
            {
                default:
                case IntensityLevel.Walking:
                    return MovementMode.Walking;

                case IntensityLevel.Jogging:
                    return MovementMode.Jogging;

                case IntensityLevel.Running:
                    return MovementMode.Running;

                case IntensityLevel.Dashing:
                    return MovementMode.Dashing;
            }
        }
        #endregion

        #region Track Update
        /// <summary>
        /// Per-frame game logic, in order: store the track, skip obstacles and transitions during
        /// the startup walk, stop early while a failed or respawn-waiting character is hidden, set
        /// the movement mode, restart movement if nothing is playing, settle the previous obstacle,
        /// process the current obstacle or transition, end grace time, drive sliding particles,
        /// blend colors, run the kick delay, and finally remember the transition.
        /// </summary>
        public void TrackUpdate(Track track, MusicData musicData, IntensityLevel currentIntensity, Obstacle obstacle, Transition? transition, InputResult inputResult)
        {
            Track = track;

            // The music's current sample index; every obstacle window and transition progress
            // below is measured in these sample units.
            int sampleID = musicData.MusicInfo.CurrentSampleID;

            // startup
            if (track.State == TrackState.StartupWalk)
            {
                // During the startup walk, obstacles and transitions are discarded, so only
                // movement mode and the failsafe animation apply.
                transition = null;
                obstacle = null;
            }

            // respawn thing
            if (SpawnStatus == MelodyEscape.SpawnStatus.FailedAnim || SpawnStatus == MelodyEscape.SpawnStatus.RespawnWait)
                return;

            // correct for failed obstacle multiple inputs
            if (inputResult == InputResult.Error)
            {
                // A wrong input flashes the fail color unless respawn grace time is running; see
                // OnInputError.
                OnInputError();
            }
            
            // Control the melody characters's intensity
            if (transition == null)
            {
                // During a transition, the mode already follows the transition's end intensity, so
                // the mode changes as soon as the transition begins.
                SetMovementMode(GetMovementMode(currentIntensity));
            }
            else
            {
                SetMovementMode(GetMovementMode(transition.Value.EndIntensityLevel));
            }

            // check for anim failsafe
            bool playMovAnim = obstacle == null &&
                                    transition == null &&
                                    (OwnerEntity.CurrentAnimation.LoopMax == 0 ||
                                    OwnerEntity.CurrentAnimation.IsStopped);

            // Failsafe: with no obstacle and no transition, a current animation that has a LoopMax
            // of 0 or has stopped is replaced by the movement animation for the current mode,
            // unless it already is that animation.
            if (playMovAnim)
            {
                if (CurrentAnim != GetMovementAnim(MovementMode))
                {
                    PlayMovementAnim(0);
                }
            }

            // Handles leaving the previous obstacle. If it was hit or in grace, a long one stops
            // filling and is filled to the right edge of its last track piece; if it was never hit
            // (Inactive), it counts as failed.
            if (CurrentObstacle != null && CurrentObstacle != obstacle)
            {
                if (CurrentObstacle.State == ObstacleState.Activated ||
                        CurrentObstacle.State == ObstacleState.FailedGrace ||
                        CurrentObstacle.State == ObstacleState.ActivatedFillInterrupted)
                {
                    if (CurrentObstacle.Size > 1 && CurrentObstacle.State != ObstacleState.ActivatedFillInterrupted)
                    {
                        CurrentObstacle.SetState(ObstacleState.ActivatedFillStop);
                        CurrentObstacle.Fill(Track.TrackPieces[CurrentObstacle.RenderingEndSampleID].TopRight.X);
                    }

                    // any obstacle over any obstacle: ignore any other key for now
                    if (obstacle != null && CurrentObstacle != null)
                    {
                        // Ends the previous obstacle's action before the new obstacle is processed
                        // below, so its end animation and color restore happen first.
                        SetState(AnimState.ObstacleEnd, CurrentObstacle, null);
                    }
                }
                else if (CurrentObstacle.State == ObstacleState.Inactive)
                {
                    // The fail animation is chosen before obstacle.Fail changes the obstacle's
                    // state.
                    SetState(AnimState.ObstacleFailed, CurrentObstacle, null);
                    CurrentObstacle.Fail();
                }
            }

            // From here on, CurrentObstacle is this frame's obstacle; Kick and OnAnimEnd read it.
            CurrentObstacle = obstacle;

            // Control stuff related to the player updating under a given obstacle
            bool playSlideAnim = false;

            // Obstacle logic runs only while the track is Playing, and only for an enabled
            // obstacle.
            if (obstacle != null && obstacle.Enabled && track.State == TrackState.Playing)
            {
                // In autoplay, the pad vibrates once per obstacle starting one sample before its
                // start. lastObstacleVibrationID holds the StartSampleID already vibrated for, so
                // later frames of the same obstacle are skipped.
                if (track.IsAutoplay && sampleID >= obstacle.StartSampleID - 1 && obstacle.StartSampleID != lastObstacleVibrationID)
                {
                    var vt = VibrationType.All;

                    if (obstacle.IntensityLevel != IntensityLevel.Dashing)
                    {
                        // Dashing obstacles vibrate everything; other obstacles vibrate the Melody
                        // channel for light orbs and the Track channel otherwise.
                        vt = obstacle.IsLightOrb ? VibrationType.Melody : VibrationType.Track;
                    }

                    track.VirtualPad.Vibrate(vt);
                    lastObstacleVibrationID = obstacle.StartSampleID;
                }
                
                // First tests for input
                if (obstacle.State == ObstacleState.Inactive &&
                        sampleID >= obstacle.StartSampleID - obstacle.ActionZoneSampleSize && // From action zone start
                        sampleID <= obstacle.StartSampleID + obstacle.ActionZoneSampleOverFlow) // Till end of action zone
                {
                    // Input counts only inside the action zone. Example: StartSampleID 100,
                    // ActionZoneSampleSize 3 and ActionZoneSampleOverFlow 2 accept a successful
                    // input from sample 97 to 102, while autoplay activates at sample 100.
                    if (inputResult == InputResult.Success ||
                            (track.IsAutoplay && sampleID >= obstacle.StartSampleID))
                    {
                        SetState(AnimState.ObstacleActivated, obstacle);
                        // SetState has just asked for a near-instant blend to the obstacle color;
                        // this call starts a 10-step blend (rate 0.1) from the unchanged current
                        // color instead. During respawn grace, the grace color is left as it is.
                        if (Track.RespawnGraceTimeSampleID == -1)
                        {
                            SetCharacterColor(obstacle.Color, 0.1f);
                        }
                        obstacle.Activate(); // activate obstacle
                    }
                }

                // Failed: the sample indicator has EXCEEDED it's weakening time
                int inputUperWindow = obstacle.StartSampleID + obstacle.ActionZoneSampleOverFlow;
                // The short timing window moves the failure threshold one sample later. With the
                // example above, the upper window becomes 103, so an unhit obstacle fails from
                // sample 104.
                if (Track.DifficultyRules.InputTimingWindow == InputTimingWindow.Short) inputUperWindow += 1;

                if (obstacle.State == ObstacleState.Inactive && sampleID > inputUperWindow)
                {
                    // A missed non-orb obstacle becomes a grace fail when the respawn grace time
                    // reaches at least the end of its action zone; otherwise it is a normal fail.
                    if (!obstacle.IsLightOrb && track.RespawnGraceTimeSampleID != -1 && track.RespawnGraceTimeSampleID >= obstacle.StartSampleID + obstacle.ActionZoneSampleOverFlow)
                    {
                        SetState(AnimState.ObstacleFailedGrace, obstacle);
                        obstacle.FailGrace();
                    }
                    else
                    {
                        SetState(AnimState.ObstacleFailed, obstacle);
                        obstacle.Fail();
                    }
                }

                // end
                if (obstacle.State == ObstacleState.Activated ||
                        obstacle.State == ObstacleState.FailedGrace ||
                        obstacle.State == ObstacleState.ActivatedFillInterrupted)
                {
                    // The hold ends once the sample position reaches the obstacle's rendered end,
                    // for activated, grace-failed and interrupted obstacles alike.
                    if (sampleID >= obstacle.RenderingEndSampleID) // when hold ends
                    {
                        SetState(AnimState.ObstacleEnd, obstacle);
                    }
                }

                // Long obstacle handling
                LongObstacleProgress = 0;

                // Long obstacles (Size above 1) are tracked only while the sample position lies
                // within their rendered start and end samples, inclusive.
                if (obstacle.Size > 1 &&
                        sampleID >= obstacle.RenderingStartSampleID && sampleID <= obstacle.RenderingEndSampleID)
                {
                    // The left edge of the first piece and the right edge of the last piece bound
                    // the obstacle horizontally.
                    float startNode = Track.TrackPieces[obstacle.RenderingStartSampleID].TopLeft.X;
                    float endNode = Track.TrackPieces[obstacle.RenderingEndSampleID].TopRight.X;

                    // Example: start 1000, end 1400 and owner X 1100 give 100 / 400 = 0.25;
                    // positions outside the span are clamped to 0 or 1.
                    float progress = MathHelper.Clamp((float)(Owner.PositionX - startNode) / (float)(endNode - startNode), 0f, 1f);

                    // On the first frame on a long obstacle, old trail slices are cleared unless
                    // walking, so the new trail starts fresh.
                    if (!IsOnLongObstacle)
                    {
                        if (currentIntensity != IntensityLevel.Walking)
                        {
                            Track.ObstaclesRenderer.ResetTrailSlices();
                        }
                    }

                    IsOnLongObstacle = true;
                    LongObstacleProgress = progress;

                    // Only an activated obstacle is filled up to the character's X position;
                    // grace-failed or interrupted obstacles keep their fill.
                    if (obstacle.State == ObstacleState.Activated)
                    {
                        obstacle.Fill(Owner.PositionX);
                    }

                    // Trail: Sliding or State is Active with any obstacle over. This implementation may break for Altered ObstacleTypes (when introduced)
                    if (obstacle.State == ObstacleState.Activated)
                    {
                        // The slide particles are driven only while the obstacle is actually held
                        // (Activated).
                        playSlideAnim = true;

                        if (currentIntensity != IntensityLevel.Walking)
                        {
                            // Refreshes the trail fade counter every frame of the hold; walking
                            // draws no trail.
                            ShowTrail();
                        }
                    }

                    // vibrate
                    if (obstacle.State == ObstacleState.Activated || track.IsAutoplay)
                    {
                        // The pad vibrates on every frame of the hold. Dashing obstacles use all
                        // channels; others use Melody for light orbs or angel jumps and All
                        // otherwise.
                        var vt = VibrationType.All;

                        if (obstacle.IntensityLevel != IntensityLevel.Dashing)
                        {
                            vt = (obstacle.IsLightOrb || obstacle.IsAngelJump) ? VibrationType.Melody : VibrationType.All;
                        }

                        track.VirtualPad.Vibrate(vt);
                    }
                }
                else
                {
                    // On leaving a long obstacle's range, the continuous vibration started above
                    // is cancelled once.
                    if (IsOnLongObstacle)
                    {
                        track.VirtualPad.CancelVibrations();
                    }

                    IsOnLongObstacle = false;
                }
            }
            else if (transition != null)
            {
                // The transition is split into thresholds on its progress: below 0.25 is the start
                // phase, above 0.65 the end phase, and in between the middle phase.
                float transitionProgress = transition.Value.GetProgress(sampleID);

                if (transitionProgress < 0.25f)
                {
                    // The start animation is requested only when this transition, identified by
                    // its Start, has not already reached the middle phase; this keeps a later
                    // return below 0.25 from replaying it.
                    if (CurrentAnimState != AnimState.Transition ||
                            CurrentTransition == null || CurrentTransition.Value.Start != transition.Value.Start)
                    {
                        SetState(AnimState.TransitionStart, null, transition);
                    }
                }
                else if (transitionProgress > 0.65f)
                {
                    // Requested on every frame past 0.65, but SetState skips the repeat once
                    // CurrentTransition holds the same Start.
                    SetState(AnimState.TransitionEnd, null, transition);
                }
                else
                {
                    SetState(AnimState.Transition, null, transition);
                }
            }

            // respawning
            if (track.RespawnGraceTimeSampleID != -1 && sampleID >= track.RespawnGraceTimeSampleID && CurrentAnimState != AnimState.ObstacleFailedGrace)
            {
                // Once the sample position passes the grace end and no grace fail is in progress,
                // grace time is cleared and the color fades back to FAIL_COLOR over two updates
                // (rate 0.5).
                track.RespawnGraceTimeSampleID = -1;
                SetCharacterColor(Obstacle.FAIL_COLOR, 0.5f);
            }
            
            // Particles
            int currentIntValue = (int)currentIntensity;

            // position pfx_slide between particle effects
            if (playSlideAnim)
            {
                // check if particle effect not null
                if (Track.SlidingParticleEffects[currentIntValue] != null)
                {
                    // Walking places the particles by hand: 11 units below the owner's position,
                    // and clamped at the left edge of the obstacle's end piece.
                    if (currentIntensity == IntensityLevel.Walking)
                    {
                        // walking cannot use pfxslide sprite, its applied on entity model wrong offset
                        // we do some sort of hardcoded work around on this one
                        float posX = Owner.Position.X;
                        float posY = Owner.Position.Y + 11f;

                        // Past that edge the particles stay at the edge and playSlideAnim is
                        // cleared, but the start block below still runs for this frame.
                        float rightBorder = Track.TrackPieces[obstacle.EndSampleID].TopLeft.X;
                        if (posX > rightBorder)
                        {
                            posX = rightBorder;
                            playSlideAnim = false;
                        }

                        Track.SlidingParticleEffects[currentIntValue].Position = new Vector2(posX, posY);
                    }
                    else
                    {
                        // if it should switch order, lock position
                        Track.SlidingParticleEffects[currentIntValue].Position = pfxSlideSprite.Position;
                    }

                    // once 
                    if (!IsPfxSlidePlaying)
                    {
                        // The latch is set before the IsStopped check, so an effect that is still
                        // running is not restarted or recolored.
                        IsPfxSlidePlaying = true;

                        // A stopped effect is recolored to the obstacle's color before it is
                        // played.
                        if (Track.SlidingParticleEffects[currentIntValue].IsStopped)
                        {
                            Utils.SetParticleEffectColor(Track.SlidingParticleEffects[currentIntValue], obstacle.Color);

                            // dashing uses a predefined angle on the config file
                            // running independ of the slide type
                            if (currentIntensity == IntensityLevel.Running)
                            {
                                // Running slides default to emission angles (360, 16) and quantity
                                // 400; jump and wall slides switch to (250, 360) and 1000. Dashing
                                // keeps its configured angle.
                                Vector2 slidingParticleAngle = new Vector2(360, 16);
                                float slideQuantity = 400f;

                                switch (obstacle.Type)
                                {
                                    // higher jumps, more obvious effect
                                    case ObstacleType.Jump:
                                    case ObstacleType.Wall:
                                        slidingParticleAngle.X = 250;
                                        slidingParticleAngle.Y = 360;
                                        slideQuantity = 1000f;
                                        break;
                                }

                                // Overwrites the first particle type's quantity range with (0,
                                // slideQuantity).
                                Track.SlidingParticleEffects[currentIntValue].Emitter.ParticleTypes[0].Quantity.Values[0] = new Vector2(0, slideQuantity);
                                Utils.SetParticleEffectEmissionAngle(Track.SlidingParticleEffects[currentIntValue], slidingParticleAngle);
                            }

                            // The effect is made visible before Play so its first frame is shown.
                            Track.SlidingParticleEffects[currentIntValue].Visible = true;
                            Track.SlidingParticleEffects[currentIntValue].Play();
                        }
                    }
                }
            }
            else
            {
                // once the slide sprite is hidden, stop every sliding particle effect still playing
                if (IsPfxSlidePlaying && pfxSlideSprite.Opacity == 0)
                {
                    // Every sliding effect that is still running is stopped, whatever its
                    // intensity index, because the intensity may have changed during the slide.
                    for (int i = 0; i < Track.SlidingParticleEffects.Length; i++)
                    {
                        if (Track.SlidingParticleEffects[i] != null && !Track.SlidingParticleEffects[i].IsStopped)
                        {
                            IsPfxSlidePlaying = false;
                            Track.SlidingParticleEffects[i].Stop();
                        }
                    }
                }
            }

            // Called once per TrackUpdate, so colorSwitchRate is a fraction of the blend per track
            // update.
            UpdateColors();

            // Explode solid wall obstacle after hit anim.
            if (kickDelayCounter.CurrentValue > 0)
            {
                // Kick loads 5 or 6 here, so the wall explodes that many track updates after the
                // kick animation starts.
                if (kickDelayCounter.Decrement())
                {
                    if (lastWallObstacle != null)
                    {
                        lastWallObstacle.ExplodeWall();
                        lastWallObstacle = null;
                    }
                }
            }

            // Stored last, so the comparisons made earlier in this call saw the previous frame's
            // transition.
            CurrentTransition = transition;
        }

        /// <summary>
        /// Advances an active color blend by one step, and applies it to the hair sprites and foot
        /// trail effects. Once progress reaches 1 the blend stops, and later calls do nothing until
        /// SetCharacterColor starts a new one.
        /// </summary>
        public void UpdateColors()
        {
            // Handle color switching
            if (isColorSwitching)
            {
                colorSwitchProgress = MathHelper.Clamp(colorSwitchProgress + colorSwitchRate, 0, 1);
                characterColor = IceMath.Lerp(oldTargetCharacterColor, targetCharacterColor, colorSwitchProgress);
                ApplyCharacterColor(characterColor);

                if (colorSwitchProgress >= 1)
                {
                    isColorSwitching = false;
                }
            }
        }

        /// <summary>
        /// Draws the trail after the engine update, using the trail sprites' positions for this
        /// frame. Nothing is drawn before a track has been assigned or while the fade counter is
        /// empty.
        /// </summary>
        public void TrackUpdatePostGameEngine()
        {
            if(Track == null)
            {
                return;
            }

            var drawingColor = characterColor;
            bool createNewSegment = false;
            // Alpha stays 0 unless the fade counter is running.
            drawingColor.A = 0;
            float progress = 0;

            if (TrailFadeOffCounter.CurrentValue > 0)
            {
                createNewSegment = true;

                float opacity = 176f;
                // Alpha is 176 times (1 minus the counter's lerp progress); for example, a lerp
                // progress of 0.25 gives 0.75 × 176 = 132.
                progress = 1 - TrailFadeOffCounter.GetLerpProgress();
                drawingColor.A = (byte)(progress * opacity);

                TrailFadeOffCounter.Decrement();
            }

            if (createNewSegment)
            {
                // When the rate counter completes, a new slice is appended and the counter
                // restarts; on other frames the newest slice is moved to the current positions.
                if (TrailRateCounter.Decrement())
                {
                    Track.ObstaclesRenderer.AddNewTrailSlice(trailTopSprite.Position, trailBotSprite.Position, drawingColor, progress);
                    TrailRateCounter.Reset();
                }
                else
                {
                    Track.ObstaclesRenderer.UpdateLastTrailSlice(trailTopSprite.Position, trailBotSprite.Position, drawingColor, progress);
                }
            }
        }

        /// <summary>
        /// Steps the hair simulation only on fixed-timestep frames, and only while the current
        /// animation is playing. A non-zero key-frame impulse is used once and then cleared; its X
        /// gets a random change of up to ±25%, so X = 8 becomes a value from 6 to 10.
        /// </summary>
        public void UpdateHairStyle(float elapsed)
        {
            if (!IceCore.IsUsingFixedTimeStep && !MGame.Instance.IsSimulatedFixedTimeStepFrame)
                return;

            if (!OwnerEntity.CurrentAnimation.IsPaused && !OwnerEntity.CurrentAnimation.IsStopped)
            {
                Vector2 hairImpulse = HairsImpulse;

                if (hairImpulse.X != 0 || hairImpulse.Y != 0)
                {
                    if (hairImpulse.X != 0)
                    {
                        float variation = hairImpulse.X * 0.25f;
                        hairImpulse.X += Randomizer.Float(-variation, variation);
                    }

                    HairsImpulse = Vector2.Zero;
                }

                // Needs Track and its HairRenderer; on frames with no new impulse, the renderer
                // gets a zero impulse.
                Track.HairRenderer.UpdateHairs(elapsed, hairImpulse);
            }
        }
		
        #endregion
        #region Life & Death

        /// <summary>
        /// Runs the entry side effects only when the status actually changes, then stores the new
        /// status.
        /// </summary>
        public void SetSpawnStatus(SpawnStatus newStatus)
        {
            if (newStatus != SpawnStatus)
            {
                switch (newStatus)
                {
                    case MelodyEscape.SpawnStatus.RespawnWait:
                        // Hides the whole entity while waiting; Update's grow-in brings opacity
                        // back after the switch to Playing.
                        OwnerEntity.Opacity = 0;
                        PlayMovementAnim(0);

                        // During respawn grace, the color starts blending to the grace color over
                        // two updates.
                        if (Track.RespawnGraceTimeSampleID != -1)
                        {
                            SetCharacterColor(Obstacle.FAIL_GRACE_COLOR, 0.8f);
                        }
                        break;

                    case MelodyEscape.SpawnStatus.Playing:
                        // A full respawn counter makes Update scale and fade the character back in
                        // from zero.
                        respawnCounter.Reset();
                        PlayMovementAnim(0);
                        break;
                }

                SpawnStatus = newStatus;
            }
        }
        #endregion

        #region Trails & Colors
        /// <summary>
        /// Clears the old slices only when the trail had fully faded, so a continuing slide extends
        /// the existing trail; then refills the fade counter.
        /// </summary>
        public void ShowTrail()
        {
            if (TrailFadeOffCounter.CurrentValue <= 0)
            {
                Track.ObstaclesRenderer.ResetTrailSlices();
            }

            TrailFadeOffCounter.Reset();
        }

        /// <summary>
        /// Returns the position minus the ground-anchor offset rotated by angle, using the cached
        /// polar form. Example: an angle of 0 with offset (-7, 201) returns position + (7, -201).
        /// </summary>
        public Vector2 GetPosition(Vector2 position, float angle)
        {
            Vector2 offset = PositionOffset;

            if (angle != 0)
            {
                offset.X = PositionOffsetLength * IceMath.CosFromRadians(PositionOffsetAngle + angle);
                offset.Y = PositionOffsetLength * IceMath.SinFromRadians(PositionOffsetAngle + angle);
            }

            return position - offset;
        }
        #endregion

        #region State
        /// <summary>
        /// No-op when the mode is unchanged, so OnNewMovementMode sees only real changes.
        /// </summary>
        public void SetMovementMode(MovementMode newMode)
        {
            if (newMode != MovementMode)
            {
                MovementMode lastMode = MovementMode;
                MovementMode = newMode;
                OnNewMovementMode(lastMode);
            }
        }

        /// <summary>
        /// The new blend starts from the current blended color rather than from the old target, so
        /// an interrupted fade continues without a jump. Progress restarts at 0.
        /// </summary>
        public void SetCharacterColor(Color color, float switchRate = 1)
        {
            colorSwitchRate = switchRate;
            oldTargetCharacterColor = characterColor;
            targetCharacterColor = color;
            isColorSwitching = true;
            colorSwitchProgress = 0f;
        }

        /// <summary>
        /// Needs the hair sprites set by SelectHairSprites or LoadDynamicHairTexture and both foot
        /// trail effects on Track; any of them being null stops the call.
        /// </summary>
        public void ApplyCharacterColor(Color color)
        {
            HairFrontSprite.Tint = color;
            HairBackSprite.Tint = color;

            Utils.SetParticleEffectColor(Track.FootTrailParticleEffects[0], color);
            Utils.SetParticleEffectColor(Track.FootTrailParticleEffects[1], color);
        }
        #endregion

        #region Anims
        /// <summary>
        /// Plays the entity animation whose list position BuildAnimList stored for this Anim; an
        /// animation not found there keeps OrderID -1. CurrentAnim is updated even so.
        /// </summary>
        public void PlayAnim(Anim anim, int startingKeyFrameIndex=0)
        {
            if (showDebug)
            {
                Console.WriteLine("Playing Anim: " + anim + " [start_keyframe: " + startingKeyFrameIndex + "]");
            }

            OwnerEntity.PlayAnimationID(animDatas[(int)anim].OrderID, startingKeyFrameIndex);
            CurrentAnim = anim;
        }
        #endregion

        #region Elements
        /// <summary>
        /// Raised with the reached CompositeKeyFrame as sender: the key frame's hair bone position
        /// becomes the next hair impulse, and its ground anchor bone position becomes the new
        /// PositionOffset.
        /// </summary>
        public void OnKeyFrame(object sender, EventArgs eventArgs)
        {
            var keyframe = sender as CompositeKeyFrame;

            // hair impulse
            var hairImpulse = keyframe.GetBoneTransform(boneHairImpulseRef);
            HairsImpulse = hairImpulse.Position;

            // ground anchor
            var anchorTransform = keyframe.GetBoneTransform(boneGroundAnchorRef);
            SetPositionOffset(anchorTransform.Position);
        }

        /// <summary>
        /// Raised when an entity animation's loop ends. Its Tag selects the animDatas entry. A
        /// chained animation moves to its end or next animation; a looping non-fail movement
        /// animation returns to the Movement state at a synced key frame.
        /// </summary>
        public void OnAnimEnd(object sender, EventArgs eventArgs)
        {
            var svgAnim = sender as CompositeAnimation;

            // Animations that BuildAnimList did not tag are ignored.
            if (svgAnim.Tag != -1)
            {
                // Handle transitions when end target starts
                var cha = animDatas[(int)svgAnim.Tag];

                // A start animation plays its End animation unless the player is still on the same
                // long obstacle it was started for (Owner.Tag equals that obstacle's StartSampleID
                // and Size is above 1); in that case the loop plays instead.
                if (cha.NextAnim != null)
                {
                    // only handle end anim if: player hasn't missed the current obstacle
                    if (cha.EndAnim != null &&
                            (CurrentObstacle == null || CurrentObstacle.StartSampleID != (int)Owner.Tag || CurrentObstacle.Size == 1))
                    {
                        PlayAnim((Anim)cha.EndAnim, 0);
                    }
                    else
                    {
                        // when the next anim starts immediatly, otherwise
                        // there is a frame where the last end_* anim plays.
                        PlayAnim((Anim)cha.NextAnim, cha.NextAnimStartFrame);
                    }
                }
                else
                {
                    if (svgAnim.LoopMax != 0 && !cha.IsFailAnim)
                    {
                        int keyFrameSyncIndex = 0;
                        // Example: a jog ending on key frame "SynchJoggingContactLeft" starts the
                        // next movement animation at key frame 7.
                        var lastKeyFrameName = svgAnim.KeyFrames[svgAnim.KeyFrames.Count - 1].Name;

                        if (synchKeyFrames.ContainsKey(lastKeyFrameName))
                        {
                            keyFrameSyncIndex = synchKeyFrames[lastKeyFrameName];
                        }

                        SetState(AnimState.Movement, null, null, keyFrameSyncIndex);
                    }
                }
            }
        }
        #endregion

        #region Movement
        /// <summary>
        /// Gets the default anim when no anims are running
        /// </summary>
        Anim GetMovementAnim(MovementMode mode)
        {
            // Maps the current mode to its looping animation; Walking and any unlisted mode give
            // Walking.
            switch (MovementMode)
            {
                case MovementMode.Jogging:
                    return Anim.Jogging;

                case MovementMode.Running:
                    return Anim.Running;

                case MovementMode.Dashing:
                    return Anim.Dashing;
            }

            return Anim.Walking;
        }

        /// <summary>
        /// The index lets a change of movement animation start at the pose matching the previous
        /// loop's last key frame.
        /// </summary>
        public void PlayMovementAnim(int synchKeyFrameIndex=0)
        {
            PlayAnim(GetMovementAnim(MovementMode), synchKeyFrameIndex);
        }
        #endregion

        #region Anim Callbacks
        /// <summary>
        /// Dispatches a state to its handler and records it. A request is skipped when it repeats
        /// the current state with no obstacle and with either no transition or one whose Start
        /// equals CurrentTransition's. Obstacle states always pass because they carry an obstacle.
        /// </summary>
        public void SetState(AnimState state, Obstacle obstacle, Transition? transition = null, int synchKeyFrameIndex=0)
        {
            // Don't apply same state
            if (state == CurrentAnimState && obstacle == null && (transition == null || (CurrentTransition != null && CurrentTransition.Value.Start == transition.Value.Start)))
            {
                // ObstacleActivated always arrives with an obstacle, so this log runs only when it
                // is requested with a null obstacle.
                if (state == AnimState.ObstacleActivated)
                {
                    Console.WriteLine("ObstacleActivated state not accepted. Current: " + CurrentObstacle + " New: " + obstacle);
                }

                return;
            }

            switch (state)
            {
                case AnimState.Movement:
                    PlayMovementAnim(synchKeyFrameIndex);
                    break;

                case AnimState.ObstacleActivated:
                    OnObstacleActivated(obstacle);
                    break;

                case AnimState.ObstacleEnd:
                    // handle the end of an obstacle action before the next action event

                    // Play end anim
                    var cAnim = OwnerEntity.CurrentAnimation as CompositeAnimation;
                    // The tag of the animation playing right now decides which End animation, if
                    // any, closes the action.
                    int animTagID = cAnim.Tag;

                    if (animTagID != -1)
                    {
                        var anim = animDatas[animTagID];

                        if (anim.EndAnim != null)
                        {
                            PlayAnim((Anim)anim.EndAnim);
                            // make it play end anim
                        }
                    }

                    // Restore color
                    if (!obstacle.IsLightOrb)
                    {
                        // Clearing grace here means a held non-orb obstacle ends grace early and
                        // fades to its own color over ten updates. The obstacle must be non-null
                        // in this branch.
                        if (Track.RespawnGraceTimeSampleID != -1)
                        {
                            Track.RespawnGraceTimeSampleID = -1;
                            SetCharacterColor(obstacle.Color, 0.1f);
                        }
                    }
                    break;

                case AnimState.ObstacleFailed:
                    OnObstacleFail(obstacle);
                    break;

                case AnimState.ObstacleFailedGrace:
                    OnObstacleFailGrace(obstacle);
                    break;

                case AnimState.ObstacleFillFailed:
                    OnObstacleFillFail(obstacle);
                    break;

                case AnimState.Transition:
                    if (transition != null)
                    {
                        OnTransition(transition.Value);
                    }
                    break;

                case AnimState.TransitionStart:
                    if (transition != null)
                    {
                        OnTransitionStart(transition.Value);
                    }
                    break;

                case AnimState.TransitionEnd:
                    if (transition != null)
                    {
                        OnTransitionEnd(transition.Value);
                    }
                    break;
            }

            if (showDebug)
            {
                string dbg = MGame.Instance.MelodyReactor.AudioEngine.MusicData.MusicInfo.CurrentSampleID + "] New Melody [" + MovementMode + "] State: " + state + " Old: " + CurrentAnimState;

                if (obstacle != null)
                {
                    dbg += " (obstacle " + obstacle + ")";
                }

                if (transition != null)
                {
                    dbg += " (transition " + transition + ")";
                }

                Console.WriteLine(dbg);
            }

            // Recorded after the handler runs, so handlers and the debug line still see the
            // previous state.
            CurrentAnimState = state;
        }

        /// <summary>
        /// Sets the mode for the end intensity, then picks the transition animation for the start
        /// and end levels. Levels with no listed pair, including same-level transitions, play the
        /// movement animation for the new mode.
        /// </summary>
        public void OnTransitionStart(Transition transition)
        {
            var newMovMod = GetMovementMode(transition.EndIntensityLevel);

            if (newMovMod != MovementMode)
            {
                SetMovementMode(newMovMod);
            }

            switch (transition.EndIntensityLevel)
            {
                case IntensityLevel.Walking:
                    switch (transition.StartIntensityLevel)
                    {
                        case IntensityLevel.Jogging:
                            PlayAnim(Anim.TransJoggingWalking);
                            break;

                        case IntensityLevel.Running:
                            PlayAnim(Anim.TransRunningWalking);
                            break;

                        case IntensityLevel.Dashing:
                            PlayAnim(Anim.TransDashingWalking);
                            break;

                        default:
                            PlayMovementAnim();
                            break;
                    }
                    break;

                case IntensityLevel.Jogging:
                    switch (transition.StartIntensityLevel)
                    {
                        case IntensityLevel.Walking:
                            PlayAnim(Anim.TransWalkingJogging);
                            break;

                        case IntensityLevel.Running:
                            PlayAnim(Anim.TransRunningJogging);
                            break;

                        case IntensityLevel.Dashing:
                            PlayAnim(Anim.TransDashingJogging);
                            break;

                        default:
                            PlayMovementAnim();
                            break;
                    }
                    break;

                case IntensityLevel.Running:
                    switch (transition.StartIntensityLevel)
                    {
                        case IntensityLevel.Walking:
                            PlayAnim(Anim.TransWalkingRunning);
                            break;

                        case IntensityLevel.Jogging:
                            PlayAnim(Anim.TransJoggingRunning);
                            break;

                        case IntensityLevel.Dashing:
                            PlayAnim(Anim.TransDashingRunning);
                            break;

                        default:
                            PlayMovementAnim();
                            break;
                    }
                    break;

                case IntensityLevel.Dashing:
                    switch (transition.StartIntensityLevel)
                    {
                        case IntensityLevel.Walking:
                            PlayAnim(Anim.TransWalkingDashing);
                            break;

                        case IntensityLevel.Jogging:
                            PlayAnim(Anim.TransRunningDashing);
                            break;

                        case IntensityLevel.Running:
                            PlayAnim(Anim.TransRunningDashing);
                            break;

                        default:
                            PlayMovementAnim();
                            break;
                    }
                    break;

                default:
                    PlayMovementAnim();
                    break;
            }
        }

        public void OnTransition(Transition transition)
        {
        }

        /// <summary>
        /// Only makes sure the movement mode matches the transition's end level; no animation is
        /// started here.
        /// </summary>
        public void OnTransitionEnd(Transition transition)
        {
            var newMovMod = GetMovementMode(transition.EndIntensityLevel);

            if (newMovMod != MovementMode)
            {
                SetMovementMode(newMovMod);
            }
        }
        #endregion

        #region Obstacle Callbacks
        /// <summary>
        /// Remembers the obstacle being kicked so TrackUpdate can explode it after the delay.
        /// Running kicks wait 5 updates, while any other mode uses the jogging kick and waits 6.
        /// </summary>
        public void Kick()
        {
            lastWallObstacle = CurrentObstacle;

            if (MovementMode == MovementMode.Running)
            {
                PlayAnim(Anim.RunningKick);
                kickDelayCounter.ResetTo(5);
            }
            else
            {
                PlayAnim(Anim.JoggingKick);
                kickDelayCounter.ResetTo(6);
            }
        }

        /// <summary>
        /// Produces output only when showDebug is set.
        /// </summary>
        public void OnNewMovementMode(MovementMode oldMovementMode)
        {
            if (showDebug)
            {
                Console.WriteLine(MGame.Instance.MelodyReactor.AudioEngine.MusicData.MusicInfo.CurrentSampleID + "] New MovMode: " + MovementMode + "(Old: " + oldMovementMode + ")");
            }
        }

        /// <summary>
        /// Chooses the action animation from the obstacle's intensity, type and size. Walking
        /// obstacles and single-sample dashing obstacles change no animation. Rate 10.1 finishes
        /// the color blend in one update. Owner.Tag records the StartSampleID, so OnAnimEnd can
        /// tell whether a loop still belongs to this obstacle.
        /// </summary>
        public void OnObstacleActivated(Obstacle obstacle, bool ignoreColor=false)
        {
            if (!ignoreColor)
            {
                SetCharacterColor(obstacle.Color, 10.1f);
            }

            if (obstacle.IntensityLevel == IntensityLevel.Walking)
            {
                // do nothing
            }
            else if (obstacle.IntensityLevel == IntensityLevel.Jogging)
            {
                switch (obstacle.Type)
                {
                    // A long jogging wall uses the running boost sequence, while a single-sample
                    // wall is kicked.
                    case ObstacleType.Wall:
                        if (obstacle.Size > 1)
                        {
                            PlayAnim(Anim.RunningBoostStart);
                        }
                        else
                        {
                            Kick();
                        }
                        break;

                    case ObstacleType.FrontDive:
                        if (obstacle.Size > 1)
                        {
                            PlayAnim(Anim.JoggingSlidingStart);
                        }
                        else
                        {
                            PlayAnim(Anim.JoggingDive);
                        }
                        break;

                    case ObstacleType.Backslide:
                        if (obstacle.Size > 1)
                        {
                            PlayAnim(Anim.JoggingKneeSlideStart);
                        }
                        else
                        {
                            PlayAnim(Anim.JoggingKneeSlide);
                        }
                        break;

                    case ObstacleType.Jump:
                        if (obstacle.Size > 1)
                        {
                            PlayAnim(Anim.JumpSlideStart);
                        }
                        else
                        {
                            PlayAnim(Anim.SmallJump);
                        }
                        break;
                }
            }
            else if (obstacle.IntensityLevel == IntensityLevel.Running)
            {
                // Single-sample running obstacles play one-shot actions; longer ones play Start
                // animations, which chain into loops through animDatas.
                if (obstacle.Size == 1)
                {
                    switch (obstacle.Type)
                    {
                        case ObstacleType.Wall:
                            Kick();
                            break;

                        case ObstacleType.FrontDive:
                            PlayAnim(Anim.RunningDive);
                            break;

                        case ObstacleType.Backslide:
                            PlayAnim(Anim.RunningKneeSlide);
                            break;

                        case ObstacleType.Jump:
                            PlayAnim(Anim.Jump);
                            break;
                    }
                }
                else
                {
                    switch (obstacle.Type)
                    {
                        case ObstacleType.Wall:
                            PlayAnim(Anim.RunningBoostStart);
                            break;

                        case ObstacleType.FrontDive:
                            PlayAnim(Anim.RunningSlidingStart);
                            break;

                        case ObstacleType.Backslide:
                            PlayAnim(Anim.RunningKneeSlideStart);
                            break;

                        case ObstacleType.Jump:
                            if (obstacle.IsAngelJump)
                            {
                                PlayAnim(Anim.LongJumpStart);
                            }
                            else
                            {
                                PlayAnim(Anim.LongJumpStart);
                            }
                            break;
                    }
                }
            }
            else if (obstacle.IntensityLevel == IntensityLevel.Dashing)
            {
                // Dashing has only long variants here; a Size of 1 leaves the current animation
                // playing.
                if (obstacle.Size != 1)
                {
                    switch (obstacle.Type)
                    {
                        case ObstacleType.FrontDive:
                            PlayAnim(Anim.DashingFrontSlideStart);
                            break;

                        case ObstacleType.Backslide:
                            PlayAnim(Anim.DashingBackSlideStart);
                            break;

                        case ObstacleType.Jump:
                            PlayAnim(Anim.DashingJumpSlideStart);
                            break;
                    }
                }
            }

            // Written for every obstacle, including walking ones that start no animation.
            Owner.Tag = obstacle.StartSampleID;
        }

        /// <summary>
        /// Fades to the fail color over two updates.
        /// </summary>
        public void OnObstacleFillFail(Obstacle obstacle)
        {
            SetCharacterColor(Obstacle.FAIL_COLOR, 0.8f);
        }

        /// <summary>
        /// During respawn grace the grace color is kept, so errors do not flash.
        /// </summary>
        public void OnInputError()
        {
            if (Track.RespawnGraceTimeSampleID == -1)
            {
                SetCharacterColor(Obstacle.FAIL_COLOR, 0.8f);
            }
        }

        /// <summary>
        /// Shows the fail color unless grace time is running, then plays a fail animation by
        /// intensity, type and size. Light orbs and walking obstacles get no fail animation.
        /// </summary>
        public void OnObstacleFail(Obstacle obstacle)
        {
            if (Track.RespawnGraceTimeSampleID == -1)
            {
                SetCharacterColor(Obstacle.FAIL_COLOR, 0.8f);
            }

            if (!obstacle.IsLightOrb)
            {
                if (obstacle.IntensityLevel == IntensityLevel.Walking)
                {
                    // do nothing
                }
                else if (obstacle.IntensityLevel == IntensityLevel.Jogging)
                {
                    switch (obstacle.Type)
                    {
                        case ObstacleType.Backslide:
                            PlayAnim(Anim.JoggingFailA);
                            break;

                        case ObstacleType.FrontDive:
                            if (obstacle.Size > 1)
                            {
                                PlayAnim(Anim.JoggingFailLongB);
                            }
                            else
                            {
                                PlayAnim(Anim.JoggingFailB);
                            }
                            break;

                        case ObstacleType.Wall:
                            if (obstacle.Size > 1)
                            {
                                // do nothing, so boost continues
                            }
                            else
                            {
                                PlayAnim(Anim.JoggingFailX);
                            }
                            break;

                        case ObstacleType.Jump:
                            if (obstacle.Size > 1)
                            {
                                PlayAnim(Anim.JoggingFailLongY);
                            }
                            else
                            {
                                PlayAnim(Anim.JoggingFailY);
                            }
                            break;
                    }
                }
                else if (obstacle.IntensityLevel == IntensityLevel.Running)
                {
                    switch (obstacle.Type)
                    {
                        case ObstacleType.Backslide:
                            PlayAnim(Anim.RunningFailA);
                            break;

                        case ObstacleType.FrontDive:
                            if (obstacle.Size > 1)
                            {
                                PlayAnim(Anim.RunningFailLongB);
                            }
                            else
                            {
                                PlayAnim(Anim.RunningFailB);
                            }
                            break;

                        // A long running wall plays the same long fail animation as a long running
                        // jump.
                        case ObstacleType.Wall:
                            if (obstacle.Size > 1)
                            {
                                PlayAnim(Anim.RunningFailLongY);
                            }
                            else
                            {
                                PlayAnim(Anim.RunningFailX);
                            }
                            break;

                        case ObstacleType.Jump:
                            if (obstacle.Size > 1)
                            {
                                PlayAnim(Anim.RunningFailLongY);
                            }
                            else
                            {
                                 PlayAnim(Anim.RunningFailY);
                            }

                            break;
                    }
                }
                else if (obstacle.IntensityLevel == IntensityLevel.Dashing)
                {
                    // Every dashing type except Backslide plays DashingFailY.
                    switch (obstacle.Type)
                    {
                        case ObstacleType.Backslide:
                            PlayAnim(Anim.DashingFailA);
                            break;

                        case ObstacleType.FrontDive:
                            PlayAnim(Anim.DashingFailY);
                            break;

                        case ObstacleType.Wall:
                            PlayAnim(Anim.DashingFailY);
                            break;

                        case ObstacleType.Jump:
                            PlayAnim(Anim.DashingFailY);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// A grace fail plays the normal success animation, without the obstacle color
        /// (ignoreColor), while the color fades to the grace color over two updates.
        /// </summary>
        public void OnObstacleFailGrace(Obstacle obstacle)
        {
            // restore color
            SetCharacterColor(Obstacle.FAIL_GRACE_COLOR, 0.8f);

            // PLAY SAME ANIM AS BEFORE
            OnObstacleActivated(obstacle, true);
        }
        #endregion
    }
}
