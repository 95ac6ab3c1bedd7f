// Stand-in for the Steam client API (Steamworks.NET shape): the user's stats and achievements, kept by the
// stand-in client in its folder (stats.txt: "name=value" lines, achievements.txt: one unlocked name a line).
// Set* change the client's copy; StoreStats writes it.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Steamworks
{
	public static class SteamUserStats
	{
		private static Dictionary<string, int> stats;
		private static HashSet<string> achieved;
		private static List<string> unlockedSinceStore = new List<string>();
		private static string loadedFrom;

		private static string StatsFile { get { return StandIn.PathOf("stats.txt"); } }
		private static string AchievementsFile { get { return StandIn.PathOf("achievements.txt"); } }

		/// <summary>Reads the stored copy when nothing is loaded yet or the stand-in folder changed.</summary>
		private static void Load()
		{
			if (loadedFrom == StatsFile)
				return;
			loadedFrom = StatsFile;
			stats = new Dictionary<string, int>();
			if (File.Exists(StatsFile))
			{
				foreach (string[] pair in File.ReadAllLines(StatsFile).Select(l => l.Split('=')).Where(p => p.Length == 2))
					stats[pair[0]] = int.Parse(pair[1]);
			}
			achieved = new HashSet<string>(File.Exists(AchievementsFile) ? File.ReadAllLines(AchievementsFile) : new string[0]);
			achieved.Remove("");
			unlockedSinceStore.Clear();
		}

		private static ulong GameID
		{
			get { return SteamUtils.GetAppID().m_AppId; }
		}

		public static bool RequestCurrentStats()
		{
			lock (StandIn.Sync)
				Load();
			StandIn.Post(new UserStatsReceived_t { m_nGameID = GameID, m_eResult = EResult.k_EResultOK });
			return true;
		}

		public static bool GetStat(string pchName, out int pData)
		{
			lock (StandIn.Sync)
			{
				Load();
				stats.TryGetValue(pchName, out pData);
				return true;
			}
		}

		public static bool SetStat(string pchName, int nData)
		{
			lock (StandIn.Sync)
			{
				Load();
				stats[pchName] = nData;
				return true;
			}
		}

		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			lock (StandIn.Sync)
			{
				Load();
				pbAchieved = achieved.Contains(pchName);
				return true;
			}
		}

		public static bool SetAchievement(string pchName)
		{
			lock (StandIn.Sync)
			{
				Load();
				if (achieved.Add(pchName))
					unlockedSinceStore.Add(pchName);
				return true;
			}
		}

		/// <summary>Shows progress toward an achievement; an unlocked one shows none.</summary>
		public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress)
		{
			lock (StandIn.Sync)
			{
				Load();
				if (achieved.Contains(pchName))
					return false;
			}
			StandIn.Post(new UserAchievementStored_t { m_nGameID = GameID });
			return true;
		}

		public static bool StoreStats()
		{
			lock (StandIn.Sync)
			{
				Load();
				File.WriteAllLines(StatsFile, stats.Select(s => s.Key + "=" + s.Value));
				File.WriteAllLines(AchievementsFile, achieved);
				StandIn.Post(new UserStatsStored_t { m_nGameID = GameID, m_eResult = EResult.k_EResultOK });
				foreach (string name in unlockedSinceStore)
					StandIn.Post(new UserAchievementStored_t { m_nGameID = GameID });
				unlockedSinceStore.Clear();
			}
			return true;
		}
	}
}
