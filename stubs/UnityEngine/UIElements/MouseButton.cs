// Stand-in for the Unity engine: UnityEngine.UIElements.MouseButton.
namespace UnityEngine.UIElements
{
    public enum MouseButton
    {
        LeftMouse = 0,
        RightMouse = 1,
        MiddleMouse = 2
    }
}
