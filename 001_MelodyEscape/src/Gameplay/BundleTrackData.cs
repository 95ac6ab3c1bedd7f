/*
 * Holds one track's name, header, intensity and four per-difficulty obstacle strings, and packs
 * them into a four-slot string array on request.
 */
namespace MelodyEscape.Gameplay
{
    public class BundleTrackData
    {
        public string Name = "";
        public string Header = "";
        public string Intensity = "";
        public string[] Obstacles = new string[4];

        public BundleTrackData(string name)
        {
            this.Name = name;
        }

        private string[] tmpCacheData = new string[4];

        /// <summary>
        /// Every call overwrites and returns the same array, so callers wanting to keep a result
        /// must copy it; difficultyID must be 0 to 3.
        /// </summary>
        public string[] GetCacheData(int difficultyID)
        {
            tmpCacheData[0] = "1.02";
            tmpCacheData[1] = this.Header;
            tmpCacheData[2] = this.Intensity;
            tmpCacheData[3] = this.Obstacles[difficultyID];

            return tmpCacheData;
        }
    }
}
