using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class CreditsTests : GameTest
{
    const int GrandmaId = 4;

    /// <summary>The end of a game as the store's outro leaves it: the GameScene running with the grandma
    /// met (her character loaded in the store area), screenshots taken along the way, the bagged products
    /// scanned, then GameHandler.LoadCredits and the switch to the Credits scene, which destroys every
    /// object but those kept by DontDestroyOnLoad. Returns the Credits scene's manager.</summary>
    static CreditsManager LeaveStore(params int[] productIds)
    {
        GameHandler h = Game();
        // The grandma's Character.Init, when the store area loads, records her and loads her lines.
        DataManager.SetCharacterData(GrandmaId, "Grandma", "she/her");
        DialogManager.LoadDialogs(GrandmaId, "grandma");
        ScreenshotManager.instance.Activate();
        EngineLoop.Run(14f, 0.1f);

        InventoryItem[] bag = new InventoryItem[7];
        for (int i = 0; i < productIds.Length; i++)
        {
            GameObject product = new GameObject("Product");
            product.SetActive(false);
            bag[i] = product.AddComponent<ProductItem>();
            bag[i].Id = productIds[i];
            ProductsManager.AddPurchasedProduct(productIds[i]);
        }
        h.LoadCredits(bag);
        return Object.FindObjectsOfType<CreditsManager>()[0];
    }

    /// <summary>Lets the scene run, pressing ACTION now and then as a player reading the lines would;
    /// returns every line the grandma said, in order.</summary>
    static List<string> PlayThrough(CreditsManager m, System.Func<bool> done = null, float maxSeconds = 200f)
    {
        done = done ?? (() => SceneManager.requestedScenes.Contains("MainMenu"));
        List<string> lines = new List<string>();
        for (float t = 0; t < maxSeconds && !done(); t += 0.5f)
        {
            Input.TapKey(KeyCode.E);
            for (int i = 0; i < 30; i++)
            {
                EngineLoop.Step(Frame);
                string text = Get<string>(m.GUIHandler.CreditsDialogPanel, "_text");
                if (text != null && (lines.Count == 0 || lines[lines.Count - 1] != text)) lines.Add(text);
            }
        }
        return lines;
    }

    /// <summary>Plays the final cutscene up to the credits; returns the grandma's lines.</summary>
    static List<string> FinalCutscene(params int[] productIds) { return FinalCutscene(null, productIds); }

    static List<string> FinalCutscene(System.Action session, params int[] productIds)
    {
        CreditsManager m = LeaveStore(productIds);
        session?.Invoke();
        Run(Frame);
        return PlayThrough(m, () => m.GUIHandler.CreditsPanel.IsActive);
    }

    [Fact]
    public void FoodFromTheStoreGetsTheGoodOutroThenTheCreditsReturnToTheMainMenu()
    {
        CreditsManager m = LeaveStore(2, 101, 3);

        List<string> lines = PlayThrough(m);

        Assert.Equal("We are home.", lines[0]);
        Assert.Contains("Thank you.", lines);
        Assert.DoesNotContain("Goodbye.", lines);
        Assert.DoesNotContain("Thank you so much.", lines);
        Assert.Equal("MainMenu", SceneManager.requestedScenes.Last());
    }

    [Fact]
    public void TheWholeVinegretSetGivesTheSuperEndingAndItsRecipePostcardAndNoOtherRecipe()
    {
        CreditsManager m = LeaveStore(2, 3, 21, 305, 311, 312, 705);

        List<string> lines = PlayThrough(m);

        Assert.Equal(new[] { "Recipe one.", "Thank you so much." }, lines.Skip(lines.IndexOf("All food.") + 1));
        Assert.True(DataManager.CheckIfPostcardReceived(CreditsScene.RecipePostcardId));
        Assert.Equal("MainMenu", SceneManager.requestedScenes.Last());
    }

    [Fact]
    public void NoFoodGetsTheBadOutro()
    {
        List<string> lines = FinalCutscene(900, 1000);

        Assert.Equal(new[] { "A few products.", "No food.", "Goodbye." }, lines.Skip(lines.IndexOf("Let me see the bag.") + 1));
    }

    [Fact]
    public void TheFirstRecipeIsSaidStraightAwayAndEachLaterOneAfterALeadIn()
    {
        List<string> lines = FinalCutscene(0, 101, 105);

        List<string> receipts = lines.Skip(lines.IndexOf("All food.") + 1).ToList();
        Assert.Equal("Recipe two.", receipts[0]);
        Assert.Contains(receipts[1], new[] { "And also...", "What else..." });
        Assert.Equal(new[] { "Recipe three.", "bananas, cheeses and soft cheeses.", "Thank you." }, receipts.Skip(2));
    }

    [Fact]
    public void FourOfOneProductAreNamedByTheManyOfOneAndTheManyRecipeLines()
    {
        List<string> lines = FinalCutscene(900, 2, 2, 2, 2);

        Assert.Equal(new[] { "Many products.", "Some food.", "So many beets.", "One beet, many beets.", "Thank you." },
            lines.Skip(lines.IndexOf("Let me see the bag.") + 1));
    }

    [Fact]
    public void TwoPostcardsFromTheStoreAloneStillLeadOnToTheProducts()
    {
        List<string> lines = FinalCutscene(() =>
        {
            DataManager.AddVisitedArea(2);
            DataManager.AddReceivedPostcard(GrandmaId);
            DataManager.AddReceivedPostcard(5);
        }, 2, 101, 3);

        Assert.Equal("Thank you.", lines.Last());
    }
}
