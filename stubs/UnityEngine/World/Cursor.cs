// Part of the engine stand-in: the mouse cursor's lock state and visibility, kept as state.
namespace UnityEngine
{
    public enum CursorLockMode
    {
        None = 0,
        Locked = 1
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }
}
