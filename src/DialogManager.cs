/*
 * Loads each character's dialog JSON from Resources into a CharacterDialogs and serves dialogs
 * through a static front end: a SetDialog overload picks a dialog and fills its text tags, then
 * lines are handed out one at a time. Init must be called first, since it creates the character
 * dictionary and the string builders that every FormatLine overload uses. The builders and the tag
 * and word fields are shared static state, so formatting calls must not overlap. SetDialog resets
 * the line cursor, and the GetDialogLine overload with ref parameters then walks _curDialog until
 * _isDialogEnded is set.
 */
using System;
using UnityEngine;
using System.Text;
using System.Collections.Generic;

public static class DialogManager
{
    private const string _dialogsURL = "Dialogs/";
    private const string _dialogIdsURL = "Ids/";
    private const int _lineLength = 140;
    private const int _maxTagLength = 10;
    private const int _maxWordLength = 20;
    public static bool IsInitialized;

    public static Dictionary<int, CharacterDialogs> CharacterDialogsData;

    /// <summary>
    /// Character speaking the line most recently returned by GetDialogLine, because
    /// _lastDialogLineId trails the cursor.
    /// </summary>
    public static int CurrentCharId
    {
        get
        {
            return _curDialog.lines[_lastDialogLineId].char_id;
        }
    }

    /// <summary>
    /// Character owning the current dialog, which may differ from the speaker of a given line.
    /// </summary>
    public static int CurrentDialogCharId
    {
        get
        {
            return _curDialog.char_id;
        }
    }
    private static Dialog _curDialog;
    /// <summary>
    /// Index of the line last handed out; _curDialogLineId is the next one to hand out, except
    /// after the final line, where both are equal.
    /// </summary>
    private static int _lastDialogLineId;
    private static int _curDialogLineId;
    private static bool _isDialogEnded;
    public static bool IsGivingPostcard;
    public static int QuestToGiveId = -1;
    public static int PostcardToGiveId = -1;

    private static StringBuilder _tagBuilder;
    private static StringBuilder _wordBuilder;
    private static StringBuilder _builder;
    private static string _tag;
    private static string _word;
    private static bool _isProductPlural;

    private static DialogLine _lineTemp;

    public static void Init()
    {
        CharacterDialogsData = new Dictionary<int, CharacterDialogs>(25);
        _builder = new StringBuilder(_lineLength);
        _tagBuilder = new StringBuilder(_maxTagLength);    
        _wordBuilder = new StringBuilder(_maxWordLength);
        IsInitialized = true;
    }

    public static void FormatLine(ref List<DialogLine> lines, int id)
    {
        DialogLine line = lines[id];
        FormatLine(ref line);
        lines[id] = line;
    }

    public static void FormatLine(ref DialogLine[] lines, int id)
    {
        DialogLine line = lines[id];
        FormatLine(ref line);
        lines[id] = line;
    }

    /// <summary>
    /// Fills tags like [name], [n_name], [p]
    /// </summary>
    public static void FormatLine(ref DialogLine line)
    {
        if (line == null)
        {
            return;
        }

        string text;

        // Regenerative lines restart from their raw text and drop old pause positions, so
        // reformatting re-rolls random products and does not double the pauses.
        if(line.IsRegenerative)
        {
            text = line.Text_Old;
            line.PauseIds.Clear();
        }
        else
        {
            text = line.text;
        }

        // Scans the text, copying plain characters and replacing each bracketed tag with whatever
        // _wordBuilder holds for it.
        _builder.Remove(0, _builder.Length);
        for (int i = 0, j; i < text.Length;)
        {
            if (text[i] == '[')
            {
                _tagBuilder.Remove(0, _tagBuilder.Length);
                _wordBuilder.Remove(0, _wordBuilder.Length);
                // The tag body is everything between '[' and the next ']'.
                for (j = i + 1; text[j] != ']'; j++)
                {
                    _tagBuilder.Append(text[j]);
                }
                _tag = _tagBuilder.ToString();
                bool isSFX = false;
                bool isCustomName = false;
                bool isCustomPronouns = false;
                // SFX, custom name and custom pronoun tags only set line fields and add no text.
                // Example: a tag "ch_name=X" sets CustomName to "X", the text after the first '='.
                if(TalkGenerator.SFXTags.ContainsKey(_tag))
                {
                    line.SFX = TalkGenerator.SFXTags[_tag];
                    isSFX = true;
                }
                else if (_tag.Contains("ch_name="))
                {
                    line.CustomName = _tag.Remove(0, _tag.IndexOf('=') + 1);
                    isCustomName = true;
                }
                else if (_tag.Contains("ch_prn="))
                {
                    line.CustomPronouns = _tag.Remove(0, _tag.IndexOf('=') + 1);
                    isCustomPronouns = true;
                }
                
                if (!isSFX && !isCustomName && !isCustomPronouns)
                {
                    switch (_tag)
                    {
                        case "name":
                            _wordBuilder.Append(DataManager.Progress.PlayerName);
                            break;
                        case "n_name":
                            _wordBuilder.Append(DataManager.Progress.FirstLetterPlayerName);
                            break;
                        case "p":
                            // Pause positions are measured in the formatted output, so earlier
                            // replacements shift them. Example: "Hi [name][p]" with a four-letter
                            // name records 7.
                            line.PauseIds.Add(_builder.Length);
                            break;
                        case "wsp":
                            line.IsWhisper = true;
                            break;
                        case "rnd_pr":
                            _wordBuilder.Append(ProductsManager.GetRandomProductName()); 
                            // Keeps the raw text and marks the line regenerative, so a later
                            // FormatLine draws a new random product.
                            line.Text_Old = text;
                            line.IsRegenerative = true;
                            break;
                        case "pr_price":
                            _wordBuilder.Append(ProductsManager.GetPurchasedProductsPrice().ToString());
                            break;
                        case "pr_addprice":
                            _wordBuilder.Append(ProductsManager.GetCatEatenProductsPrice().ToString());
                            break;
                        case "pr_cat_rnd":
                            _wordBuilder.Append(ProductsManager.GetRandomCatEatenProductName());
                            break;
                        default:
                            // Unknown tags are kept with their brackets, where the tag-and-word
                            // overload can fill them later.
                            _wordBuilder.Append('[');
                            _wordBuilder.Append(_tag);
                            _wordBuilder.Append(']');
                            break;
                    }
                }

                for(int k = 0; k < _wordBuilder.Length; k++)
                {
                    _builder.Append(_wordBuilder[k]);
                }
                // Skips the tag and both brackets. Example: "[name]" starting at i = 3 moves i to
                // 9.
                i += _tag.Length + 2;
            }
            else
            {
                _builder.Append(text[i]);
                i++;
            }
        }
        line.text = _builder.ToString();
    }

    /// <summary>
    /// Replaces only tags equal to the given tag with word, keeping every other tag bracketed.
    /// </summary>
    public static void FormatLine(ref string line, string tag, string word)
    {
        char temp;
        bool changedPlurality = false;
        _builder.Remove(0, _builder.Length);
        for (int i = 0, j; i < line.Length;)
        {
            if (line[i] == '[')
            {
                _tagBuilder.Remove(0, _tagBuilder.Length);
                _wordBuilder.Remove(0, _wordBuilder.Length);
                for (j = i + 1; line[j] != ']'; j++)
                {
                    _tagBuilder.Append(line[j]);
                }
                _tag = _tagBuilder.ToString();
                if(_tag.Equals(tag))
                {
                    _wordBuilder.Append(word);

                    if(changedPlurality)
                    {
                        changedPlurality = false;
                        temp = _wordBuilder[0];
                        _wordBuilder.Remove(0, 1);
                        _wordBuilder.Insert(0, TalkGenerator.LettersUpper[TalkGenerator.Letters.FindIndex(x => x == temp)]);
                    }
                }
                else
                {
                    _wordBuilder.Append('[');
                    _wordBuilder.Append(_tag);
                    _wordBuilder.Append(']');
                }

                for (int k = 0; k < _wordBuilder.Length; k++)
                {
                    _builder.Append(_wordBuilder[k]);
                }
                i += _tag.Length + 2;
            }
            else
            {
                _builder.Append(line[i]);
                i++;
            }
        }
        line = _builder.ToString();
    }

    public static void LoadDialogs(int charId, string filename)
    {
        string url = _dialogsURL + filename;
        // Loads the TextAsset at "Dialogs/" plus filename and parses it as DialogData.
        string dataAsJson = Resources.Load<TextAsset>(url).text;
        CharacterDialogs newDialog = new CharacterDialogs(charId, JsonUtility.FromJson<DialogData>(dataAsJson).dialogs);

        // Dictionary.Add throws if charId is already loaded; InitIds runs after registration and
        // reads this character's entry in DataManager.PlaySession.
        CharacterDialogsData.Add(charId, newDialog);
        CharacterDialogsData[charId].InitIds();
    }

    public static int SetDialog(int charId, bool isPreQuest, int dialogTypeId = -1, bool isOverriden = false)
    {
        _isDialogEnded = false;
        _curDialogLineId = 0;
        _lastDialogLineId = 0;

        // Overridden requests go to GetDialog_Random, which leaves dialogTypeId untouched;
        // otherwise GetDialog may rewrite it to the type actually served, and that type is
        // returned.
        if (!isOverriden)
        {
            _curDialog = CharacterDialogsData[charId].GetDialog(isPreQuest, ref dialogTypeId);
        }
        else
        {
            _curDialog = CharacterDialogsData[charId].GetDialog_Random(dialogTypeId);
        }

        // GetDialog may return null when nothing is left; -1 is returned then, as in the
        // consecutive overload.
        if (_curDialog == null)
        {
            return -1;
        }

        // Every line is formatted before the first GetDialogLine call.
        for (int i = 0; i < _curDialog.lines.Count; i++)
        {
            FormatLine(ref _curDialog.lines, i);
        }

        return dialogTypeId;
    }

    public static int SetDialog(int charId, int dialogTypeId = -1)
    {
        _isDialogEnded = false;
        _curDialogLineId = 0;
        _lastDialogLineId = 0;

        // Consecutive pick; on success the requested type is returned unchanged.
        _curDialog = CharacterDialogsData[charId].GetDialog_Consecutive(dialogTypeId);
        if (_curDialog == null)
        {
            return -1;
        }

        for (int i = 0; i < _curDialog.lines.Count; i++)
        {
            FormatLine(ref _curDialog.lines, i);
        }

        return dialogTypeId;
    }

    public static void SetDialog(int charId, Dialog dialog)
    {
        _isDialogEnded = false;
        _curDialogLineId = 0;
        _lastDialogLineId = 0;

        // Only regenerative lines are reformatted here, so the other lines are used as they
        // already stand.
        for(int i = 0; i < dialog.lines.Count; i++)
        {
            if (dialog.lines[i].IsRegenerative)
            {
                FormatLine(ref dialog.lines, i);
            }
        }

        _curDialog = dialog;
    }

    public static void UpdatePlaysessionDialogs(int charId)
    {
        CharacterDialogsData[charId].UpdatePlaysessionDialogs();
    }

    public static bool CheckDialogEnd()
    {
        return _isDialogEnded;
    }

    public static bool GetDialogLine(ref int charId, ref int lookAtId, ref int poseId, ref int emoId, 
                                    ref string text, ref List<int> pauseIds, ref bool isWhisper, ref SFX sfx, ref string customName, ref string customPronouns)
    {
        if (!_isDialogEnded)
        {
            // Copies the current line's fields into the caller's references.
            charId = _curDialog.lines[_curDialogLineId].char_id;
            lookAtId = _curDialog.lines[_curDialogLineId].look_at_id;
            poseId = _curDialog.lines[_curDialogLineId].pose_id;
            emoId = _curDialog.lines[_curDialogLineId].emo_id;
            text = _curDialog.lines[_curDialogLineId].text;
            // Pause ids are appended, not replaced, so the caller should pass an empty list for
            // each line.
            for (int i = 0; i < _curDialog.lines[_curDialogLineId].PauseIds.Count; i++)
            {
                pauseIds.Add(_curDialog.lines[_curDialogLineId].PauseIds[i]);
            }
            isWhisper = _curDialog.lines[_curDialogLineId].IsWhisper;
            sfx = _curDialog.lines[_curDialogLineId].SFX;
            customName = _curDialog.lines[_curDialogLineId].CustomName;
            customPronouns = _curDialog.lines[_curDialogLineId].CustomPronouns;

            _lastDialogLineId = _curDialogLineId;

            if (_curDialogLineId + 1 == _curDialog.lines.Count)
            {
                _isDialogEnded = true;
            }
            else
            {
                _curDialogLineId++;
            }

            return true;
        }

        return false;
    }

    public static void RandomizeDialog(int charId, int dialogTypeId)
    {
        CharacterDialogsData[charId].RandomizeDialog(dialogTypeId);
    }

    public static Dialog GetDialog_Random(int charId, int dialogTypeId)
    {
        // Builds a new Dialog from the picked one and formats that object's lines before returning
        // it.
        Dialog dialog = new Dialog(CharacterDialogsData[charId].GetDialog_Random(dialogTypeId));

        for (int i = 0; i < dialog.lines.Count; i++)
        {
            FormatLine(ref dialog.lines, i);
        }
        return dialog;
    }

    public static DialogLine GetDialogLine(int charId, int dialogType)
    {
        _lineTemp = CharacterDialogsData[charId].GetDialogLine(dialogType);
        // A null line from an empty or unknown type passes through, since FormatLine returns early
        // on null.
        FormatLine(ref _lineTemp);
        return _lineTemp;
    }

    public static int GetEventDialogCount(int charId, int dialogTypeId)
    {
        return CharacterDialogsData[charId].GetEventDialogCount(dialogTypeId);
    }

    public static bool CheckCharacterLoaded(int charId)
    {
        // The other per-character methods index CharacterDialogsData directly and throw
        // KeyNotFoundException for a character not yet loaded, so this can be checked first.
        return CharacterDialogsData.ContainsKey(charId);
    }
}
