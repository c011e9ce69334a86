using UnityEngine;
using static Host.SceneKit;

namespace Host
{
    public static partial class GameScenes
    {
        private static void BuildLoader()
        {
        }
    }
}
