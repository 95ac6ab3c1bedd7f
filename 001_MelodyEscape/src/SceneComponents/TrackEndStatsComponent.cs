/*
 * Shows the results screen at the end of a track and records its outcome. The caller fills the
 * public fields (score, hearts, chain, timing counts, song tags, difficulty) before Activate,
 * which reads them. Activate updates the per-difficulty high score table, fills and colours the
 * text entities, crops the five heart sprites and starts their animations. Keyframe events from
 * the hearts animation play one sound per earned heart and, on a perfect run, a pulse.
 * Achievements are checked on each activation, after which Update waits for the continue text's
 * animation 1 before taking input to restart or continue.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MelodyEngine;
using MelodyEngine.Input;
using MelodyEngine.SceneItems;
using MelodyEscape.Audio;
using MelodyEscape.Drawing;
using MelodyEscape.Drawing.GUI;
using MelodyEscape.Gameplay;

namespace MelodyEscape.SceneComponents
{
    public class TrackEndStatsComponent : MBaseSceneComponent
    {
        public int Score;
        /// <summary>
        /// Hearts earned, where 6 marks a perfect run: it shows the perfect chain badge and drives
        /// the perfect branches below, while lower values set how many heart sprites count as
        /// earned.
        /// </summary>
        public int HeartsScore;

        public int BestChain;
        public int TargetChain;
        public int TotalObstaclesCount;

        public int TimingPerfectCount;
        public int TimingGoodCount;
        public int TimingOKCount;
        public int TimingMissedCount;

        public string TagTitle;
        public string TagArtist;
        public string FileName;
        public Difficulty Difficulty;

        private GUITrackEndStatsItem StatsItem;
        private CompositeText songTitleCompositeText;
        private CompositeText songArtistCompositeText;
        private CompositeText scoreCompositeText;
        private CompositeText maxChainCompositeText;
        private CompositeText perfectChainCompositeText;
        private CompositeText newHighScoreCompositeText;
        private CompositeText timingLabel;
        private CompositeText timingPerfectCompositeText;
        private CompositeText timingGoodCompositeText;
        private CompositeText timingOKCompositeText;
        private CompositeText timingMissedCompositeText;
        private CompositeText continueCompositeText;
        private CompositeText difficultyCompositeText;

        /// <summary>
        /// Names of the five heart sprites inside the HeartsScore entity, in the index order used
        /// by the hearts loop in Activate.
        /// </summary>
        private string[] heartsSpriteStrings = { "Heart1", "Heart2", "Heart3", "Heart4", "Heart5" };
        private CompositeEntity heartsScoreEntity;
        private Sprite[] heartsSprites;

        public override void OnRegister()
        {
            Enabled = true;

            StatsItem = new GUITrackEndStatsItem();
            StatsItem.Name = "StatsItem";
            Owner.RegisterSceneItemNow(StatsItem);

            timingLabel = new CompositeText(Owner, "TimingLabelEntity");
            songTitleCompositeText = new CompositeText(Owner, "TitleTextEntity");
            songArtistCompositeText = new CompositeText(Owner, "ArtistTextEntity");
            scoreCompositeText = new CompositeText(Owner, "ScoreTextEntity");
            maxChainCompositeText = new CompositeText(Owner, "MaxChainTextEntity");
            newHighScoreCompositeText = new CompositeText(Owner, "NewHighScoreTextEntity");
            perfectChainCompositeText = new CompositeText(Owner, "PerfectChainTextEntity");
            difficultyCompositeText = new CompositeText(Owner, "DifficultyTextEntity");
            timingPerfectCompositeText = new CompositeText(Owner, "ScorePerfectTextEntity");
            timingGoodCompositeText = new CompositeText(Owner, "ScoreGoodTextEntity");
            timingOKCompositeText = new CompositeText(Owner, "ScoreOKTextEntity");
            timingMissedCompositeText = new CompositeText(Owner, "ScoreMissedTextEntity");
            continueCompositeText = new CompositeText(Owner, "ContinueTextEntity");
            // HeartsScore is fetched from the owning scene rather than created here, and each
            // heart sprite is taken from its SceneItemBank by name.
            heartsScoreEntity = Owner.GetSceneItem<CompositeEntity>("HeartsScore");

            heartsSprites = new Sprite[heartsSpriteStrings.Length];
            for (int i = 0; i < heartsSpriteStrings.Length; ++i)
            {
                heartsSprites[i] = (Sprite)heartsScoreEntity.SceneItemBank[heartsSpriteStrings[i]];
            }

            // Keyframe events of the hearts animation drive the heart sounds and the perfect pulse
            // in OnHeartAnimKeyFrame.
            heartsScoreEntity.KeyFrameReached += OnHeartAnimKeyFrame;
        }

        public void ActiveCompositeEntity(CompositeEntity entity)
        {
            // Stops whatever animation is running and starts animation 0; Activate calls this for
            // every text and for the hearts entity.
            entity.CurrentAnimation.Stop();
            entity.PlayAnimationID(0);
        }

        public void ActivateTextAnim(CompositeText compositeText)
        {
            ActiveCompositeEntity(compositeText.CompositeEntity);
        }

        public override void Activate()
        {
            // Both badges start hidden and are shown only when this run earns them, so a previous
            // track's state does not carry over.
            newHighScoreCompositeText.CompositeEntity.Visible = false;
            perfectChainCompositeText.CompositeEntity.Visible = false;

            if (Difficulty != Difficulty.Autoplay)
            {
                // High scores are kept per difficulty and indexed by (int)Difficulty; Autoplay
                // runs never touch them.
                HighScoresCollection highScoresCollection = MGame.Instance.HighScores[(int)Difficulty];

                // Add highscores
                bool newHighScore = false;

                // A result of -1 means this file has no entry yet at this difficulty, so any
                // result, even a score of 0, counts as a new high score.
                int highScoreID = highScoresCollection.GetHighScoreID(FileName);
                if (highScoreID == -1)
                {
                    newHighScore = true;
                    highScoresCollection.AddHighScore(FileName, Score, HeartsScore);
                    highScoresCollection.Save();
                }
                else
                {
                    HighScore hs = highScoresCollection.HighScores[highScoreID];
                    // An existing entry is replaced only by a strictly higher score; an equal
                    // score leaves it unchanged and shows no badge.
                    if (Score > hs.Score)
                    {
                        newHighScore = true;
                        hs.Score = Score;

                        // Don't unlock perfect because of fail all heart gap settings.
                        if (hs.Hearts == 6 && HeartsScore < 6)
                        {
                            // Example: stored 6 hearts and a higher score with 4 hearts keep 6;
                            // stored 3 hearts and a higher score with 2 hearts store 2.
                            hs.Hearts = 6;
                        }
                        else
                        {
                            hs.Hearts = HeartsScore;
                        }
                        
                        // hs is assigned back into HighScores before Save, so the changed entry is
                        // what gets stored.
                        highScoresCollection.HighScores[highScoreID] = hs;
                        highScoresCollection.Save();
                    }
                }

                if (newHighScore)
                {
                    newHighScoreCompositeText.CompositeEntity.Visible = true;
                }
            }

            // The perfect chain badge depends only on HeartsScore, so it can also appear on
            // Autoplay.
            if (HeartsScore == 6)
            {
                perfectChainCompositeText.CompositeEntity.Visible = true;
            }

            difficultyCompositeText.TextItem.Text = Difficulty.ToString();
            songTitleCompositeText.TextItem.Text = TagTitle;
            songArtistCompositeText.TextItem.Text = TagArtist;
            scoreCompositeText.TextItem.Text = Score.ToString();
            maxChainCompositeText.TextItem.Text = BestChain.ToString();

            ActivateTextAnim(difficultyCompositeText);
            ActivateTextAnim(songTitleCompositeText);
            ActivateTextAnim(songArtistCompositeText);
            ActivateTextAnim(scoreCompositeText);
            ActivateTextAnim(maxChainCompositeText);

            Color lightGrey = MGame.Instance.InterfaceTextColor;
            Color light = MGame.Instance.InterfaceSpecialTextColor;
            // Every heart keeps the lightGrey tint and only its source cell changes. On a perfect
            // run all five use cell x=0. Otherwise heart i uses x=0 when HeartsScore > i and x=100
            // when not, so HeartsScore 3 gives x=0 for hearts 0–2 and x=100 for hearts 3–4.
            bool isPerfect = (HeartsScore == 6);
            for (int i = 0; i < heartsSprites.Length; ++i)
            {
                Color col = lightGrey;
                int offsetX = 0;
                
                if (!isPerfect)
                {
                    col = lightGrey;
                    if (HeartsScore > i || (i == 5 && HeartsScore == 5))
                    {
                        offsetX = 0;
                    }
                    else
                    {
                        offsetX = 100;
                    }
                }
                
                heartsSprites[i].Tint = col;
                heartsSprites[i].SourceRectangle = new Rectangle(offsetX, 0, 100, 100);
            }

            ActiveCompositeEntity(heartsScoreEntity);

            if (newHighScoreCompositeText.CompositeEntity.Visible)
            {
                // Places the badge at the score text's X plus its bounding width plus 24, so the
                // score text must be filled before this line.
                newHighScoreCompositeText.CompositeEntity.PositionX = scoreCompositeText.TextItem.PositionX + scoreCompositeText.TextItem.BoundingRectSize.X + 24;
                newHighScoreCompositeText.CompositeEntity.PlayAnimationID(0);
                // Animation 0 plays first, and the queued Idle animation follows it.
                newHighScoreCompositeText.CompositeEntity.EnqueueAnimation("Idle");
            }

            if (perfectChainCompositeText.CompositeEntity.Visible)
            {
                // Same placement rule, measured against the max chain text.
                perfectChainCompositeText.CompositeEntity.PositionX = maxChainCompositeText.TextItem.PositionX + maxChainCompositeText.TextItem.BoundingRectSize.X + 24;
                perfectChainCompositeText.CompositeEntity.PlayAnimationID(0);
                perfectChainCompositeText.CompositeEntity.EnqueueAnimation("Idle");
            }

            timingPerfectCompositeText.TextItem.Text = "x" + TimingPerfectCount;
            timingGoodCompositeText.TextItem.Text = "x" + TimingGoodCount;
            timingOKCompositeText.TextItem.Text = "x" + TimingOKCount;
            timingMissedCompositeText.TextItem.Text = "x" + TimingMissedCount;
            ActivateTextAnim(timingPerfectCompositeText);
            ActivateTextAnim(timingGoodCompositeText);
            ActivateTextAnim(timingOKCompositeText);
            ActivateTextAnim(timingMissedCompositeText);
            ActivateTextAnim(timingLabel);
            
            ActivateTextAnim(continueCompositeText);
            // Update takes input only once this entity's CurrentAnimationID is 1.
            continueCompositeText.CompositeEntity.EnqueueAnimation("Idle");

            Utils.SetComposityEntityColor(difficultyCompositeText.CompositeEntity, lightGrey);
            Utils.SetComposityEntityColor(songTitleCompositeText.CompositeEntity, lightGrey);
            Utils.SetComposityEntityColor(songArtistCompositeText.CompositeEntity, lightGrey);
            Utils.SetComposityEntityColor(scoreCompositeText.CompositeEntity, lightGrey);
            Utils.SetComposityEntityColor(maxChainCompositeText.CompositeEntity, lightGrey);
            Utils.SetComposityEntityColor(continueCompositeText.CompositeEntity, lightGrey);
            Utils.SetComposityEntityColor(timingLabel.CompositeEntity, lightGrey);
            Utils.SetComposityEntityColor(timingPerfectCompositeText.CompositeEntity, lightGrey);
            Utils.SetComposityEntityColor(timingGoodCompositeText.CompositeEntity, lightGrey);
            Utils.SetComposityEntityColor(timingOKCompositeText.CompositeEntity, lightGrey);
            Utils.SetComposityEntityColor(timingMissedCompositeText.CompositeEntity, lightGrey);

            // The two badges are not in the lightGrey list above; their text gets the special
            // interface colour instead.
            perfectChainCompositeText.TextItem.Tint = light;
            newHighScoreCompositeText.TextItem.Tint = light;

            // After the achievement check, Autoplay results leave the screen at once through
            // Continue without waiting for input.
            CheckForAchievements();
            if (Difficulty == Difficulty.Autoplay)
            {
                Continue();
            }
            base.Activate();
        }

        private void OnHeartAnimKeyFrame(object sender, System.EventArgs eventArgs)
        {
            var keyFrame = sender as CompositeKeyFrame;
            // Keyframes "1" to "5" each play one heart sound when at least that many hearts were
            // earned, delayed by 0.1 per earlier heart. Example: keyframe "4" with HeartsScore 4
            // or more plays at 0.1 * 3 + 0 = 0.3.
            float startDelay = 0f;
            float intervalDelay = 0.1f;
            if (keyFrame.Name == "1")
            {
                if (HeartsScore >= 1)
                {
                    MGame.Instance.UISFXManager.PlaySound(UISFX.Heart, startDelay);
                }
            }
            else if (keyFrame.Name == "2")
            {
                if (HeartsScore >= 2)
                {
                    MGame.Instance.UISFXManager.PlaySound(UISFX.Heart, intervalDelay * 1 + startDelay);
                }
            }
            else if (keyFrame.Name == "3")
            {
                if (HeartsScore >= 3)
                {
                    MGame.Instance.UISFXManager.PlaySound(UISFX.Heart, intervalDelay * 2 + startDelay);
                }
            }
            else if (keyFrame.Name == "4")
            {
                if (HeartsScore >= 4)
                {
                    MGame.Instance.UISFXManager.PlaySound(UISFX.Heart, intervalDelay * 3 + startDelay);
                }
            }
            else if (keyFrame.Name == "5")
            {
                if (HeartsScore >= 5)
                {
                    MGame.Instance.UISFXManager.PlaySound(UISFX.Heart, intervalDelay * 4 + startDelay);
                }
            }
            else if (keyFrame.Name == "End")
            {
                // On a perfect run the End keyframe starts animation 1 of the hearts entity; the
                // Pulse branch below likewise acts only when HeartsScore is 6.
                if (HeartsScore == 6)
                {
                    heartsScoreEntity.PlayAnimationID(1);
                }
            }
            else if (keyFrame.Name == "Pulse")
            {
                if (HeartsScore == 6)
                {
                    Utils.SetComposityEntityColor(heartsScoreEntity, MGame.Instance.InterfaceSpecialTextColor);
                    MGame.Instance.UISFXManager.PlaySound(UISFX.HeartPerfect);
                }
            }
        }

        private void CheckForAchievements()
        {
            // Tracks with fewer than 100 obstacles never count toward achievements or play
            // statistics.
            if (TotalObstaclesCount < 100)
            {
                return;
            }

            bool hasLock = false;

            // hasLock is false here, so Autoplay runs return without counting.
            if (Difficulty == Difficulty.Autoplay && !hasLock)
            {
                return;
            }

            var currDifficulty = Difficulty;
            bool isChallengeMode = (currDifficulty == Difficulty.Intense || currDifficulty == Difficulty.Autoplay);

            // Heart thresholds add up: a perfect run (6) unlocks the 3-heart, 5-heart and perfect
            // achievements in one pass.
            if (HeartsScore >= 3)
            {
                AchievementsManager.Unlock(AchievementType.ACH_3HEARTS);
            }

            if (HeartsScore >= 5)
            {
                AchievementsManager.Unlock(AchievementType.ACH_5HEARTS);
            }

            if (HeartsScore == 6)
            {
                AchievementsManager.Unlock(AchievementType.ACH_PERFECT);

                // Perfect runs on Intense also unlock the perfect intense achievement and add to
                // the PerfectIntenseTracks count.
                if (isChallengeMode)
                {
                    AchievementsManager.Unlock(AchievementType.ACH_PERFECT_INTENSE);
                    AchievementsManager.AddNewPerfIntenseTrackStat();
                }
            }

            // Every qualifying track counts as played, and changes are stored before the progress
            // checks below read the updated counters.
            AchievementsManager.Unlock(AchievementType.ACH_PLAY_1TRACK);
            AchievementsManager.AddNewPlayedTrackStat();
            AchievementsManager.StoreChanges();

            // Progress is shown only when this track brings the count to exactly 25, 50 or 75, out
            // of 100.
            if (AchievementsManager.TracksPlayed == 25 || AchievementsManager.TracksPlayed == 50 || AchievementsManager.TracksPlayed == 75)
            {
                AchievementsManager.ShowProgress(AchievementType.ACH_PLAY_100TRACKS, (uint)AchievementsManager.TracksPlayed, 100);
            }

            // Likewise, perfect intense progress appears only when the count reaches exactly 5,
            // out of 10.
            if (AchievementsManager.PerfectIntenseTracks == 5)
            {
                AchievementsManager.ShowProgress(AchievementType.ACH_10_PERFECT_INTENSE, (uint)AchievementsManager.PerfectIntenseTracks, 10);
            }
        }

        public override void Update(float elapsedTime)
        {
            // Input is taken only while MGame.Instance.IsActive is true, the continue text's
            // current animation id is 1 and no scene fade is running, so presses during the intro
            // or a transition are ignored.
            if (MGame.Instance.IsActive &&
                continueCompositeText.CompositeEntity.CurrentAnimationID == 1 &&
                MGame.Instance.SceneDirector.SceneFadeStatus == SceneFadeStatus.None)
            {
                // The Back key or gamepad Back is checked first, so it restarts the track rather
                // than also counting as a continue press.
                if (InputCore.IsNewKeyPress(Keys.Back) || InputCore.IsNewButtonPress(Buttons.Back))
                {
                    Restart();
                }
                else
                {
                    // Any of the remaining inputs continues, so the order of these checks does not
                    // change the result.
                    if (MGame.Instance.IsNewInterfaceBackPress())
                    {
                        Continue();
                    }
                    else if (MGame.Instance.IsAnyGameKeyboardKeyPressed())
                    {
                        Continue();
                    }
                    else if (InputCore.AnyButtonPressed())
                    {
                        Continue();
                    }
                    else if (InputCore.IsLeftMouseClicked())
                    {
                        Continue();
                    }
                }
            }

            base.Update(elapsedTime);
        }

        private void Restart()
        {
            // Restart changes no scene itself; it only sets these two MGame flags.
            MGame.Instance.ForceMusicFreeResourcesBeforeAnalysis = false;
            MGame.Instance.FileDragged = true;
        }

        private void Continue()
        {
            // With one song or none in the playlist the player returns to music selection.
            // Otherwise the next song is tried, and music selection is the fallback when
            // PlayNextInPlaylist returns false.
            if (MGame.Instance.PlaylistMusicFilenames.Count <= 1)
            {
                MGame.Instance.SceneDirector.ShowScene(GameScene.MusicSelection, true);
            }
            else
            {
                bool playNext = MGame.Instance.PlayNextInPlaylist();
                if (!playNext)
                {
                    MGame.Instance.SceneDirector.ShowScene(GameScene.MusicSelection, true);
                }
            }
        }
    }
}
