/*
 * Holds the settings read at launch; resolution and window mode start at -1 and every flag starts
 * false until set.
 */
using System;

namespace MelodyEscape
{
    public class CLIOptions
    {
        public String AutoPlayFileName;
        public int ResolutionWidth = -1;
        public int ResolutionHeight = -1;
        public int WindowMode = -1;
        public bool UseFixedTimeStep = false;
        public bool UseSoftwareAudioSampling = false;

        public bool UseAudioMultiThreadUpdate = false;
        public bool UseAudioUpdateAfterGame = false;

        public bool EnableDebugFunctionKeys = false;
    }
}
