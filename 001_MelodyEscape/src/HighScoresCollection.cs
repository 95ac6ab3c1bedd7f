using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace MelodyEscape
{
	/// <summary>
	/// The high scores of one difficulty, kept in a file of the local files directory. Each line
	/// holds "score;hearts;name", the name being the music file name without its extension.
	/// </summary>
	public class HighScoresCollection
	{
		public List<HighScore> HighScores = new List<HighScore>();

		public string FileName;

		public HighScoresCollection(string fileName)
		{
			FileName = fileName;

			Load();
		}

		/// <summary>
		/// Returns -1 when the name has no high score.
		/// </summary>
		public int GetHighScoreID(string name)
		{
			for (int i = 0; i < HighScores.Count; i++)
			{
				if (HighScores[i].Name == name)
				{
					return i;
				}
			}

			return -1;
		}

		public void AddHighScore(string name, int score, int hearts)
		{
			HighScores.Add(new HighScore(name, score, hearts));
		}

		private string GetFilePath()
		{
			return Path.Combine(MGame.Instance.LocalFilesDirectory, FileName);
		}

		private void Load()
		{
			HighScores.Clear();

			try
			{
				string filePath = GetFilePath();

				if (File.Exists(filePath))
				{
					foreach (string line in File.ReadAllLines(filePath, Encoding.UTF8))
					{
						// The name comes last, so it may hold any character but a line break.
						string[] parts = line.Split(new char[] { ';' }, 3);

						if (parts.Length == 3)
						{
							int score = int.Parse(parts[0], CultureInfo.InvariantCulture);
							int hearts = int.Parse(parts[1], CultureInfo.InvariantCulture);

							HighScores.Add(new HighScore(parts[2], score, hearts));
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error while trying to load HIGH SCORES file \"{0}\": {1}", FileName, ex.Message);
			}
		}

		public void Save()
		{
			try
			{
				string[] lines = new string[HighScores.Count];

				for (int i = 0; i < HighScores.Count; i++)
				{
					lines[i] = string.Format(CultureInfo.InvariantCulture, "{0};{1};{2}", HighScores[i].Score, HighScores[i].Hearts, HighScores[i].Name);
				}

				File.WriteAllLines(GetFilePath(), lines, Encoding.UTF8);
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error while trying to save HIGH SCORES file \"{0}\": {1}", FileName, ex.Message);
			}
		}
	}
}
