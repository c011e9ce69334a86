using MessagePack;

namespace Game.Level
{
    /// <summary>
    /// What a level script keeps in a save. MessagePack union keys 0 to 3 are stored in saved
    /// games; keep each key's type and give new types a new key.
    /// </summary>
    [Union(0, typeof(EmptyLevelState))]
    [Union(1, typeof(Campaign.SavedCampaign))]
    [Union(2, typeof(Prague.PragueScript.PragueState))]
    [Union(3, typeof(Waves.WavesLevel.WavesLevelScript.SavedWavesLevelState))]
    public abstract class LevelState
    {
    }
}
