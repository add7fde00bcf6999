/*
 * Tests two parts of the lighting code. The first is VoidBackground's noise textures, built on a
 * bare SceneBuilder scene. The second is LightingManager.GetLight, which picks a light for a
 * position from the AreaLighting box that contains it. Lighting registers one area with a single
 * bounding box and its lights, and Light builds the point lights the areas hold.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LightingTests : GameTest
{
    static float[] Alphas(Material voidMat, string texture)
    {
        // The texture's alpha channel is read for every texel, in GetPixels order.
        return ((Texture2D)voidMat.GetTexture(texture)).GetPixels().Select(c => c.a).ToArray();
    }

    [Fact]
    public void VoidBackgroundNoiseTexturesVaryAcrossTexelsLayersAndTime()
    {
        SceneBuilder b = new SceneBuilder("GameScene");
        // The bird sky prefab is built with only an Animator.
        b.Prefabs["VoidBackground._birdSkyPrefab"] = new[] { typeof(Animator) };
        VoidBackground background = b.Add<VoidBackground>("VoidBackground");
        SceneBuilder.Set(background, "_planeWidth", 20f);
        SceneBuilder.Set(background, "_perlinCellSize", 3f);
        SceneBuilder.Set(background, "_perlinScrollSpeed", 0.5f);
        SceneBuilder.Set(background, "_perlinOffset", 7f);
        b.Activate();
        background.Init();
        background.ShowVoid(true);
        Material voidMat = Get<Material>(background, "_voidMat");

        Run(0.1f);
        float[] first = Alphas(voidMat, "_PerlinTex1");
        Run(0.5f);
        float[] later = Alphas(voidMat, "_PerlinTex1");

        // 64 values, one per texel. More than half must differ, and all must lie within -1 to 1.
        Assert.Equal(64, first.Length);
        Assert.True(first.Distinct().Count() > 32);
        Assert.All(first, a => Assert.InRange(a, -1f, 1f));
        // The texture changes over 0.5 s, and the three layers differ from each other.
        Assert.NotEqual(first, later);
        Assert.NotEqual(later, Alphas(voidMat, "_PerlinTex2"));
        Assert.NotEqual(Alphas(voidMat, "_PerlinTex2"), Alphas(voidMat, "_PerlinTex3"));
    }

    static AreaLighting Lighting(SceneBuilder b, string name, Vector3 min, Vector3 max, params PseudoLight[] lights)
    {
        AreaLighting lighting = b.Add<AreaLighting>(name);
        SceneBuilder.Set(lighting, "_lights", lights);
        // Each area gets one bounding box, which decides which positions its lights cover.
        lighting.Init(new[] { new AABB_Box { MinPoint = min, MaxPoint = max } });
        LightingManager.AddAreaLighting(lighting);
        return lighting;
    }

    static PseudoLight Light(Vector3 pos, float radius, Color color)
    {
        return new PseudoLight { Position = pos, Radius = radius, Color = color };
    }

    [Fact]
    public void GetLightGivesTheStrongestLightOfTheAreaHoldingThePosition()
    {
        LightingManager.Init();
        SceneBuilder b = new SceneBuilder("GameScene");
        Lighting(b, "Store", Vector3.zero, new Vector3(10, 10, 10),
            Light(new Vector3(2, 5, 5), 4, Color.red), Light(new Vector3(8, 5, 5), 4, new Color(0.2f, 2f, 0.4f, 1f)));
        Lighting(b, "Cave", new Vector3(10, 0, 0), new Vector3(20, 10, 10), Light(new Vector3(15, 5, 5), 10, Color.blue));
        b.Activate();

        // At x 3 only the red light reaches: it is 1 m away within its 4 m radius, while the green
        // light is 5 m away.
        Assert.Equal(new Color(1, 0, 0, 1), LightingManager.GetLight(new Vector3(3, 5, 5)));
        // Brighter than white is capped at 1 per channel.
        Assert.Equal(new Color(0.2f, 1f, 0.4f, 1), LightingManager.GetLight(new Vector3(7, 5, 5)));
        // At x 12 the position lies only in the cave box, 3 m from the blue light and within its
        // 10 m radius. At x 30 it is outside both boxes, so GetLight returns black.
        Assert.Equal(new Color(0, 0, 1, 1), LightingManager.GetLight(new Vector3(12, 5, 5)));
        Assert.Equal(Color.black, LightingManager.GetLight(new Vector3(30, 5, 5)));
    }
}
