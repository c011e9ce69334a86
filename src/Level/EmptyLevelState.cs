/*
 * A serializable LevelState with no data, which LevelScript.Save returns by default.
 */
namespace Game.Level {
    using System;

    [Serializable]
    public class EmptyLevelState : LevelState { }
}
