using System;
using System.Collections.Generic;
using System.IO;

namespace MelodyEscape.Gameplay
{
	/// <summary>
	/// The music shipped in the BundledMusic folder, and the pre-generated track data for it keyed
	/// by file name. No track data ships, so every bundled file is analysed like any other file.
	/// </summary>
	public static class BundledTracks
	{
		/// <summary>
		/// Full paths, sorted by name. The second file is the main menu music.
		/// </summary>
		public static string[] MusicFiles = new string[0];

		public static Dictionary<string, BundleTrackData> TracksData = new Dictionary<string, BundleTrackData>();

		public static void Initialize(string path)
		{
			if (Directory.Exists(path))
			{
				MusicFiles = Directory.GetFiles(path);
				Array.Sort(MusicFiles, StringComparer.OrdinalIgnoreCase);
			}
			else
			{
				Console.WriteLine("Bundled music folder \"{0}\" not found", path);
				MusicFiles = new string[0];
			}
		}

		public static bool IsTrackBundled(string fileName)
		{
			return TracksData.ContainsKey(fileName);
		}
	}
}
