/*
 * Starts, restarts, edits and clears levels. The start, restart and load methods return
 * IEnumerator, so callers run them as coroutines instead of getting a finished result when the
 * call returns.
 */
using System.Collections;
using Game.Level;
using Game.Score;

namespace Game
{
    public interface ILevelController
    {
        Level.Level CurrentLevel { get; }
        CryptoCurrencyWallet Wallet { get; }

        IEnumerator StartLevelFromBeginning(Level.Level level, IMapSettings settings);
        IEnumerator StartLevelFromLoadedData(string levelData, IMapSettings startSettings);

        IEnumerator StartEmptyLevel(int rows, int columns);
        IEnumerator RestartLevel();

        IEnumerator LoadLevelToEdit(Level.Level level, IMapSettings startSettings);
        void ClearCurrentLevel();
        IMapSettings StartSettings { get; set; }
        bool LoadedFromSave { get; }
    }
}
