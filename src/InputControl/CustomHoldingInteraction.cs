using UnityEngine.InputSystem;

namespace InputControl
{
    /// <summary>
    /// Starts on press and stays started while the button is held, so a drag can pan the camera.
    /// On release it performs and then cancels: the click lands after the pan, where
    /// CameraPannedThisFrame can discard it, and the cancel ends the pan.
    /// </summary>
    public class CustomHoldingInteraction : IInputInteraction
    {
        public void Process(ref InputInteractionContext context)
        {
            float pressPoint = InputSystem.settings.defaultButtonPressPoint;
            switch (context.phase)
            {
                case InputActionPhase.Waiting:
                    if (context.ControlIsActuated(pressPoint))
                    {
                        context.Started();
                    }
                    break;
                case InputActionPhase.Started:
                    if (!context.ControlIsActuated(pressPoint * InputSystem.settings.buttonReleaseThreshold))
                    {
                        context.PerformedAndStayPerformed();
                        context.Canceled();
                    }
                    break;
            }
        }

        public void Reset()
        {
        }
    }
}
