// Stand-in for the Unity Input System package: the manual update call.
namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        // The stand-in input has no event queue to flush.
        public static void Update()
        {
        }
    }
}
