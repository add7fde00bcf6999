// Engine stand-in: the screen, its resolutions and the device's capabilities. SetResolution records
// the size and full-screen flag, which width, height and fullScreen then give back; resolutions is a
// fixed list of common sizes, largest (the native one) last.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        static readonly int[,] _sizes = { { 1280, 720 }, { 1366, 768 }, { 1600, 900 }, { 1920, 1080 } };

        static int _width = 1920;
        static int _height = 1080;
        static bool _fullScreen = true;

        public static int width { get { return _width; } }
        public static int height { get { return _height; } }
        public static bool fullScreen { get { return _fullScreen; } set { _fullScreen = value; } }

        public static Resolution[] resolutions
        {
            get
            {
                Resolution[] list = new Resolution[_sizes.GetLength(0)];
                for (int i = 0; i < list.Length; i++)
                    list[i] = new Resolution { width = _sizes[i, 0], height = _sizes[i, 1] };
                return list;
            }
        }

        internal static void Reset()
        {
            SetResolution(1920, 1080, true);
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            _width = width;
            _height = height;
            _fullScreen = fullscreen;
        }
    }

    public static class SystemInfo
    {
        public static bool supportsImageEffects { get { return true; } }
    }
}
