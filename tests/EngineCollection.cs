using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests that touch the engine's static state (objects, input, localization, player prefs)
    /// run one at a time.
    /// </summary>
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public class EngineCollection
    {
    }
}
