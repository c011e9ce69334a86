/*
 * Declares editing of an ordered list of wave onset phases: phases are added, moved by a
 * direction, changed in duration and intensity by int amounts, removed, reset to default, and
 * applied to trains. Two events report a phase selected by data index and a configuration change,
 * and each has a matching Trigger method.
 */
using static Game.LevelStorage.LevelContent;

namespace Game.LevelEditor.RushHour
{
    public interface IWaveOnsetConfigController
    {
        public void AddPhase();
        public void ChangePhaseOrder(WaveOnsetPhase phaseToMove, int direction);
        public void ChangePhaseDuration(WaveOnsetPhase phaseToChange, int durationChange);
        public void ChangePhaseIntensity(WaveOnsetPhase phaseToChange, int intensityChange);
        public void RemovePhase(WaveOnsetPhase phase);
        public void ResetToDefault();
        public void ApplyWaveOnsetPhasesToTrains();
        public event WaveOnsetPhaseSelectedHandler WaveOnsetPhaseSelected;
        public void TriggerWaveOnsetPhaseSelected(int dataIndexClicked);
        public event WaveOnsetPhaseConfigurationChangedHandler WaveOnsetPhaseConfigurationChanged;
        public void TriggerWaveOnsetPhaseConfigurationChanged();
        /// <summary>
        /// The handler delegates are nested inside the interface, which C# 8 allows, so outside
        /// code names them through IWaveOnsetConfigController.
        /// </summary>
        public delegate void WaveOnsetPhaseSelectedHandler(int dataIndexClicked);
        public delegate void WaveOnsetPhaseConfigurationChangedHandler();
    }
}
