namespace MelodyEscape.Gameplay
{
    /// <summary>
    /// One difficulty preset made of six independent rule settings.
    /// </summary>
    public struct DifficultyRules
    {
        public static DifficultyRules[] DefaultDifficulties;
        public static void InitializeDefaultDifficulties()
        {
            // Six slots are allocated but only 0 to 3 and 5 are filled; slot 4 keeps the default
            // value of the struct, with every field set to its zero enum value.
            DefaultDifficulties = new DifficultyRules[6];

            // Presets run from easiest at slot 0 to hardest at slot 3, with each rule tightened
            // step by step.
            DefaultDifficulties[0] = new DifficultyRules(
                InputMethod.OneColor, InputTimingWindow.Forgiving, TempoAdjustments.HalveHighTempo
                , EnergyPeaksAdjustments.LowDensity, MovementSpeed.Slow, RespawnGracePeriod.Long);

            DefaultDifficulties[1] = new DifficultyRules(
                InputMethod.Colors, InputTimingWindow.Wide, TempoAdjustments.RegularTempo
                , EnergyPeaksAdjustments.LowDensity, MovementSpeed.Medium, RespawnGracePeriod.Short);

            DefaultDifficulties[2] = new DifficultyRules(
                InputMethod.DirectionOrColor, InputTimingWindow.Regular, TempoAdjustments.DoubleLowTempo
                , EnergyPeaksAdjustments.RegularDensity, MovementSpeed.Intense, RespawnGracePeriod.None);

            DefaultDifficulties[3] = new DifficultyRules(
                InputMethod.DirectionAndColorTandem, InputTimingWindow.Short, TempoAdjustments.ExtremeDensity
                , EnergyPeaksAdjustments.HighDensity, MovementSpeed.Intense, RespawnGracePeriod.None);

            // Slot 5 repeats the rules of slot 2 except that it uses colors-only input.
            DefaultDifficulties[5] = new DifficultyRules(
                InputMethod.Colors, InputTimingWindow.Regular, TempoAdjustments.DoubleLowTempo
                , EnergyPeaksAdjustments.RegularDensity, MovementSpeed.Intense, RespawnGracePeriod.None);
        }
        
        /// <summary>
        /// Every field is assigned here, as a struct constructor requires.
        /// </summary>
        public DifficultyRules(InputMethod inputMethod, InputTimingWindow timingWindow, TempoAdjustments tempoAdj, EnergyPeaksAdjustments epAdj, MovementSpeed speed, RespawnGracePeriod gracePeriod)
        {
            InputMethod = inputMethod;

            InputTimingWindow = timingWindow;

            TempoAdjustments = tempoAdj;

            EnergyPeaksAdjustments = epAdj;

            MovementSpeed = speed;

            RespawnGracePeriod = gracePeriod;
        }

        public InputMethod InputMethod;

        public InputTimingWindow InputTimingWindow;

        public TempoAdjustments TempoAdjustments;

        public EnergyPeaksAdjustments EnergyPeaksAdjustments;

        public MovementSpeed MovementSpeed;

        public RespawnGracePeriod RespawnGracePeriod;
    }
}
