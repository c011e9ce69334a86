/*
 * Before the first scene loads, registers an Input System processor that multiplies each Vector2
 * input by a fixed factor.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace InputControl
{
    public class ZoomFactorProcessor : InputProcessor<Vector2>
    {
        public static readonly int Factor = 1;
        
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Initialize() 
        {
            InputSystem.RegisterProcessor<ZoomFactorProcessor>();
        }
     
        public override Vector2 Process(Vector2 value, UnityEngine.InputSystem.InputControl control)
        {
            // With Factor at 1, a value such as (0, 120) passes through unchanged.
            return value * Factor;
        }
    }
}
