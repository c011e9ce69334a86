/*
 * Two serializable subclasses that add nothing to MapStartSettings and keep all its defaults.
 */
namespace Game.Level {
    using System;

    [Serializable]
    public class DefaultSettings : MapStartSettings { }

    [Serializable]
    [Obsolete("Just for loading old saves")]
    public class DefaultEndlessSettings : MapStartSettings { }
}
