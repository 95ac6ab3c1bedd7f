/*
 * Keeps achievement flags and two play counters in step with Steam user stats, and also defines a
 * vertex type carrying position, texture coordinate, color and a border value. Initialize builds
 * one Achievement per AchievementType value, zeroes the counters, registers Steam callbacks and
 * requests the current stats. When the stats for this app arrive, each achievement's earned flag
 * and both counters are reloaded from Steam. Increments and unlocks only set values through
 * SteamUserStats, and StoreChanges commits them.
 */
using System;
using Microsoft.Xna.Framework;
using MelodyEngine;
using MelodyReactor;
using Steamworks;

namespace MelodyEscape.Gameplay
{
	public struct ObstactleVertexPositionTexturColor
	{
		public Vector2 Position;
		public Vector2 TextureCoordinate;
		public Color Color;
		public int Border;

		/// <summary>
		/// The border parameter is optional and defaults to 0.
		/// </summary>
		public ObstactleVertexPositionTexturColor(Vector2 position, Color color, Vector2 textureCoordinate, int border = 0)
		{
			Position = position;
			TextureCoordinate = textureCoordinate;
			Color = color;
			Border = border;
		}
	}

	public static class AchievementsManager
	{
		public const int MIN_OBSTACLES_REQUIRED = 100;

		public const string STAT_TRACK_PLAYED = "TracksPlayed";
		public const string STAT_PERF_INTENSE_TRACKS = "PerfectIntenseTracks";
		public static int TracksPlayed;
		public static int PerfectIntenseTracks;

		private static Achievement[] Achievements;

		public static bool StatsRequested = false;
		public static bool StatsValid = false;

		/// <summary>
		/// Held in static fields so the callback registrations stay referenced after
		/// SteamInitialize returns.
		/// </summary>
		private static Callback<UserStatsReceived_t> SteamCallbackUserStatsReceived;
		private static Callback<UserStatsStored_t> SteamCallbackUserStatsStored;
		private static Callback<UserAchievementStored_t> SteamCallbackAchievementStored;

		public static void Initialize()
		{
			// The array length is the number of enum values, and slot i holds the achievement for
			// (AchievementType)i, so lookups index by the enum's integer value.
			Achievements = new Achievement[IceMath.GetEnumValuesCount(typeof(AchievementType))];

			for (int i = 0; i < Achievements.Length; i++)
			{
				Achievements[i] = new Achievement((AchievementType)i);
			}

			TracksPlayed = 0;
			PerfectIntenseTracks = 0;

			SteamInitialize();
		}

		public static void Unlock(AchievementType achievement)
		{
			// Until Initialize has run, Achievements is null and this throws.
			Achievements[(int)achievement].Unlock();
		}

		public static void ShowProgress(AchievementType achievement, uint currentProgress, uint goal)
		{
			Achievements[(int)achievement].ShowProgress(currentProgress, goal);
		}

		public static void AddNewPlayedTrackStat()
		{
			TracksPlayed++;
			// SetStat changes the stat only until StoreChanges sends it.
			SteamUserStats.SetStat(STAT_TRACK_PLAYED, TracksPlayed);
		}

		public static void AddNewPerfIntenseTrackStat()
		{
			PerfectIntenseTracks++;
			SteamUserStats.SetStat(STAT_PERF_INTENSE_TRACKS, PerfectIntenseTracks);
		}

		public static void StoreChanges()
		{
			SteamUserStats.StoreStats();
		}

		#region Steam Interaction
		private static void SteamInitialize()
		{
			//this initializes the stats for our game
			SteamCallbackUserStatsReceived = Callback<UserStatsReceived_t>.Create(OnSteamUserStatsReceived);
			SteamCallbackUserStatsStored = Callback<UserStatsStored_t>.Create(OnSteamUserStatsStored);
			SteamCallbackAchievementStored = Callback<UserAchievementStored_t>.Create(OnSteamAchievementStored);
			// This only reports whether the request was sent; the values arrive later in
			// OnSteamUserStatsReceived.
			AchievementsManager.StatsRequested = SteamUserStats.RequestCurrentStats();
		}

		//called when the stats have been received
		private static void OnSteamUserStatsReceived(UserStatsReceived_t pCallback)
		{
			//make sure it is for us
			if (pCallback.m_nGameID == MGame.Instance.SteamAppID)
			{
				AchievementsManager.StatsValid = true;

				//load each achievement locally
				for (int j = 0; j < Achievements.Length; j++)
				{
					Achievements[j].CheckEarnedStatus();
				}

				//load stats
				SteamUserStats.GetStat(STAT_TRACK_PLAYED, out TracksPlayed);
				SteamUserStats.GetStat(STAT_PERF_INTENSE_TRACKS, out PerfectIntenseTracks);
			}
		}

		//reply of the server on the stats
		private static void OnSteamUserStatsStored(UserStatsStored_t pCallback)
		{
			if (pCallback.m_nGameID == (ulong)MGame.Instance.SteamAppID)
			{
			}
		}

		//reply of the server on specific achievements
		private static void OnSteamAchievementStored(UserAchievementStored_t pCallback)
		{
			if (pCallback.m_nGameID == (ulong)MGame.Instance.SteamAppID)
			{
			}
		}
		#endregion
	}

	public class Achievement
	{
		public string ID;

		public AchievementType Type;
		public bool Earned;
		public bool Checked;

		public string Name;
		public string Description;

		public Achievement(AchievementType type)
		{
			Type = type;
			ID = type.ToString();
			Earned = false;
			Checked = false;
		}

		public void CheckEarnedStatus()
		{
			// Checked records whether the query succeeded, while Earned receives the flag itself.
			Checked = SteamUserStats.GetAchievement(ID, out Earned);
		}

		public void Unlock()
		{
			// Earned takes the call's return value, which reports whether SetAchievement
			// succeeded, not whether it was stored.
			Earned = SteamUserStats.SetAchievement(ID);
		}

		public void ShowProgress(uint currentProgress, uint goal)
		{
			SteamUserStats.IndicateAchievementProgress(ID, currentProgress, goal);
		}
	}
}
