/*
 * Holds the tag names and word tables used to build dialogue text, with no logic of its own.
 */
using System.Collections.Generic;

public static class TalkGenerator
{
    public const string ITag = "i";
    public const string MeTag = "me";
    public const string MyTag = "my";
    public const string BeTag = "be";
    public const string WasTag = "was";
    public const string PrepositionsTag = "pre";
    public const string ThisTag = "this";
    public const string PluralTag = "pl";

    public const string PlayerNameTag = "name";
    public const string PlayerFirstLetterTag = "n_name";
    public const string PauseTag = "p";
    public const string WhisperTag = "wsp";
    public const string RandomProductTag = "rnd_pr";
    public const string ProductsPriceTag = "pr_price";
    public const string ProductsAddPriceTag = "pr_addprice";
    public const string ProductCatRandomTag = "pr_cat_rnd";
    public const string ProductDefinedTag = "product";
    public const string Product2DefinedTag = "product_2";
    public const string Product3DefinedTag = "product_3";
    public const string ProductDefinedSingleTag = "product_sgl";

    public const string CharacterNameTag = "ch_name=";
    public const string CharacterPronounsTag = "ch_prn=";


    /// <summary>
    /// Character code 32, the ASCII space.
    /// </summary>
    public const char Space = (char)32;



    /// <summary>
    /// Keys are the full tag text, including the sfx= prefix.
    /// </summary>
    public static Dictionary<string, SFX> SFXTags = new Dictionary<string, SFX>()
    {
        { "sfx=phonecall", SFX.PHONE_CALL },
        { "sfx=phonebusy", SFX.PHONE_BUSY }
    };

    /// <summary>
    /// The six letters a, e, i, o, u and y come first. LettersUpper lists the same letters in the
    /// same order, so one index maps between the two cases.
    /// </summary>
    public static List<char> Letters = new List<char>()
    {
        'a', 'e', 'i', 'o', 'u', 'y', 'b', 'c', 'd', 'f', 'g', 'h', 'j', 'k', 'l', 'm', 'n', 'p', 'q', 'r', 's', 't', 'v', 'w', 'x', 'z'
    };

    public static List<char> LettersUpper = new List<char>()
    {
        'A', 'E', 'I', 'O', 'U', 'Y', 'B', 'C', 'D', 'F', 'G', 'H', 'J', 'K', 'L', 'M', 'N', 'P', 'Q', 'R', 'S', 'T', 'V', 'W', 'X', 'Z'
    };

    public static string[] Articles =
    {
        "a", "an"
    };
    /// <summary>
    /// I, Me, My, Be and Was each have seven entries in the same person order, so one index picks
    /// matching forms; for example, index 3 gives he, him, his, is and was.
    /// </summary>
    public static string[] I =
    {
        "i", "we", "you", "he", "she", "it", "they"
    };
    /// <summary>
    /// Where an entry is a tag constant, its text is also the word itself; for example, MeTag is
    /// "me".
    /// </summary>
    public static string[] Me =
    {
        MeTag, "us", "you", "him", "her", "it", "them"
    };
    public static string[] My =
    {
        MyTag, "our", "your", "his", "her", "its", "their"
    };
    public static string[] Be =
    {
        "am", "are", "are", "is", "is", "is", "are"
    };
    public static string[] Was =
    {
        WasTag, "were", "were", WasTag, WasTag, WasTag, "were"
    };
    public static string[] Prepositions =
    {
        "now", "and", "but", "though"
    };
    /// <summary>
    /// Index 0 is the singular form and index 1 the plural.
    /// </summary>
    public static string[] This =
    {
        ThisTag, "these"
    };
}
