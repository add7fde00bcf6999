// The engine's part for the Credits scene: the objects it holds for CreditsManager (the manager with its
// GUI, the audio manager, the child and the grandma walking home), built with SceneBuilder, with blank
// placeholders for art.
using UnityEngine;

public static class CreditsScene
{
    /// <summary>The id of the recipe postcard the super ending gives.</summary>
    public const int RecipePostcardId = 50;

    /// <summary>Builds the scene and activates it; its first frames then run Start.</summary>
    public static CreditsManager Build()
    {
        SceneBuilder b = new SceneBuilder("Credits");
        b.Siblings[typeof(AudioManager)] = new[] { typeof(RhythmHandler), typeof(AudioListener) };
        b.Prefabs["AudioManager._sfx3D_Prefab"] = new[] { typeof(AudioSource) };
        b.Prefabs["KeyMappingPanel._kmKeyBindingField_Prefab"] = new[] { typeof(KeyBindingField) };
        b.Prefabs["KeyMappingPanel._gpKeyBindingField_Prefab"] = new[] { typeof(KeyBindingField) };
        b.Prefabs["PhonebookPanel._phonebookField_Prefab"] = new[] { typeof(PhonebookField) };
        b.Prefabs["CreditsSettingsPanel._creditsField_Prefab"] = new[] { typeof(CreditsField) };
        b.ArrayLengths["KeyBindingField._keyBindingOptions"] = 2;
        SceneBuilder.AudioTracks(b.Add<AudioManager>("AudioManager"));
        // The two figures start before the manager sets them moving.
        CreditsCharacter child = b.Add<CreditsCharacter>("Child"), grandma = b.Add<CreditsCharacter>("Grandma");
        CreditsManager m = b.Add<CreditsManager>("CreditsManager");
        Object.DestroyImmediate(SceneBuilder.Get<CreditsCharacter>(m, "_child").gameObject);
        Object.DestroyImmediate(SceneBuilder.Get<CreditsCharacter>(m, "_grandma").gameObject);
        SceneBuilder.Set(m, "_child", child);
        SceneBuilder.Set(m, "_grandma", grandma);
        foreach (string f in new[] { "_charsSuperEndPath", "_charsOrdinaryPath" })
        {
            NavPath path = SceneBuilder.Get<NavPath>(m, f);
            SceneBuilder.Set(path, "_points", new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 0, 0), new Vector3(3, 0, 0) });
            SceneBuilder.Set(path, "_modes", new BezierControlPointMode[2]);
        }
        Postcard recipe = SceneBuilder.Get<Postcard>(m, "_recipePostcard");
        recipe.Id = RecipePostcardId;
        recipe.Name = "Recipe";
        b.Activate();
        return m;
    }
}
