// Engine stand-in: drawing calls and scene-wide render state (Graphics, GL, RenderSettings) and the
// Light component. Nothing is drawn: blits and clears do nothing, settings are kept.
namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }

        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    public static class RenderSettings
    {
        public static float fogDensity { get; set; } = 0.01f;
    }

    public class Light : Behaviour
    {
        public Light() { }
    }
}
