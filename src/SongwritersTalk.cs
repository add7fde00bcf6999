/*
 * Runs a repeating ambient scene in which a group of characters perform short generated songs.
 * Init loads six dialog-line sets from Resources JSON. Each Update then advances a timer state
 * machine: after a random idle wait, SetState_Talking builds an intro line, two or three song
 * lines and a positive or negative two-line outro. FormatLine fills the bracketed tags in those
 * lines with words, including nouns from one of eight rhyme sets. The lines are spoken one at a
 * time through the base class's start and end callbacks, and each set's index pool is drawn
 * without replacement and refilled by the Shuffle methods once spent.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Created as an asset from the editor's create menu; _charIds is set on that asset.
/// </summary>
[CreateAssetMenu(fileName = "SongwritersTalk", menuName = "AmbientTalks/Songwriters Talk", order = 51)]
public class SongwritersTalk : AmbientTalk
{
    /// <summary>
    /// PAUSED is a state CheckState does nothing in, so both timers stay frozen until UnpauseTalk.
    /// </summary>
    private enum State { IDLE, TALKING, PAUSED };

    /// <summary>
    /// Resources paths of the rhyme sets; an index into this array is what ShuffleRhymeArrays pools
    /// and LoadRhymes loads, one set per song.
    /// </summary>
    private static string[] _rhymesURLs = new string[] {
        "Ambient/Songwriters/rhymes_1",
        "Ambient/Songwriters/rhymes_2",
        "Ambient/Songwriters/rhymes_3",
        "Ambient/Songwriters/rhymes_4",
        "Ambient/Songwriters/rhymes_5",
        "Ambient/Songwriters/rhymes_6",
        "Ambient/Songwriters/rhymes_7",
        "Ambient/Songwriters/rhymes_8"
    };

    /// <summary>
    /// One rhyme word as read by JsonUtility; article_id indexes TalkGenerator.Articles, with a
    /// negative value meaning no article, and pronoun_id picks the Be or Was form that a following
    /// [be] tag uses.
    /// </summary>
    [Serializable]
    public class Rhyme
    {
        public int id;
        public string word;
        public int article_id;
        public int pronoun_id;
    }

    /// <summary>
    /// Root object for a rhyme JSON file, since JsonUtility cannot parse a bare top-level array.
    /// </summary>
    [Serializable]
    public class RhymesArray
    {
        public List<Rhyme> rhymes;
    }

    /// <summary>
    /// Tag name that FormatLine replaces with a noun from the current rhyme set.
    /// </summary>
    private const string _nounTag = "n";
    private const float _minIdleTime = 5f;
    private const float _maxIdleTime = 20f;
    /// <summary>
    /// Seconds each formed line stays up before OnTalking moves to the next one.
    /// </summary>
    private const float _talkingTime = 7f;
    /// <summary>
    /// Passed to the int overload of Random.Range, whose upper bound is exclusive, so a song has 2
    /// or 3 lines.
    /// </summary>
    private const int _minSongLinesCount = 2;
    private const int _maxSongLinesCount = 4;
    private const string _introLinesURL = "Ambient/Songwriters/intro_line";
    private const string _songLinesURL = "Ambient/Songwriters/song_line";
    private const string _firstOutroNegativeLinesURL = "Ambient/Songwriters/outro_negative_line_1";
    private const string _secondOutroNegativeLinesURL = "Ambient/Songwriters/outro_negative_line_2";
    private const string _firstOutroPositiveLinesURL = "Ambient/Songwriters/outro_positive_line_1";
    private const string _secondOutroPositiveLinesURL = "Ambient/Songwriters/outro_positive_line_2";

    /// <summary>
    /// Participants; their order decides who sings and who answers, and OnDestroy ends the talk of
    /// each.
    /// </summary>
    [SerializeField]
    private int[] _charIds;

    /// <summary>
    /// Templates for the intro, song and the two positive and two negative outro lines; FormatLine
    /// fills their bracket tags.
    /// </summary>
    private DialogLineArray _introLines;
    private DialogLineArray _songLines;
    private DialogLineArray _firstOutroNegativeLines;
    private DialogLineArray _secondOutroNegativeLines;
    private DialogLineArray _firstOutroPositiveLines;
    private DialogLineArray _secondOutroPositiveLines;

    /// <summary>
    /// Rhyme set loaded for the song being built.
    /// </summary>
    private RhymesArray _curRhymes;

    /// <summary>
    /// Scratch list that ShuffleRhymeArrays fills with every set index and then empties into
    /// _curRhymeArraysIds in random order.
    /// </summary>
    private List<int> _rhymeArraysIds;
    /// <summary>
    /// Rhyme set indices not yet used in this round; one is drawn and removed per song, so all
    /// eight sets are used before any repeats.
    /// </summary>
    private List<int> _curRhymeArraysIds;
    /// <summary>
    /// Shuffled indices into _curRhymes.rhymes; each [n] tag takes and removes one, so no noun
    /// repeats within a song.
    /// </summary>
    private List<int> _curRhymeIds;

    /// <summary>
    /// Scratch lists used only inside the Shuffle methods; they are empty between calls.
    /// </summary>
    private List<int> _introLinesIds;
    private List<int> _songLinesIds;
    private List<int> _firstOutroNegativeLinesIds;
    private List<int> _secondOutroNegativeLinesIds;
    private List<int> _firstOutroPositiveLinesIds;
    private List<int> _secondOutroPositiveLinesIds;

    /// <summary>
    /// Pools of unused line indices per set, consumed one index per line drawn and refilled by
    /// ShuffleLines or ShuffleSongLines.
    /// </summary>
    private List<int> _curIntroLinesIds;
    private List<int> _curSongLinesIds;
    private List<int> _curFirstOutroNegativeLinesIds;
    private List<int> _curSecondOutroNegativeLinesIds;
    private List<int> _curFirstOutroPositiveLinesIds;
    private List<int> _curSecondOutroPositiveLinesIds;

    /// <summary>
    /// _stateT is normalized progress through the current state from 0 to 1, and _curStateTime is
    /// that state's length in seconds.
    /// </summary>
    private State _curState;
    private float _stateT;
    private float _curStateTime;

    /// <summary>
    /// Index into _curLines of the line being spoken.
    /// </summary>
    private int _curLineId;
    private List<DialogLine> _curLines;

    /// <summary>
    /// _curCharId is the character speaking now; _curLocalCharId indexes _charIds for the singer
    /// and advances by one each talk.
    /// </summary>
    private int _curCharId;
    private int _curLocalCharId;

    /// <summary>
    /// Reused by every FormatLine call; the numbers are initial capacities only.
    /// </summary>
    private StringBuilder _tagBuilder;
    private StringBuilder _wordBuilder;
    private StringBuilder _builder;

    private string _tag;
    private string _word;

    /// <summary>
    /// Loading must come first, because the list capacities below come from the loaded line counts.
    /// The pools start empty, so the first SetState_Talking fills them through ShuffleLines.
    /// </summary>
    public override void Init(int talkId)
    {
        base.Init(talkId);
        LoadDialogLines();
        _builder = new StringBuilder(140);
        _tagBuilder = new StringBuilder(5);
        _wordBuilder = new StringBuilder(20);
        _introLinesIds = new List<int>(_introLines.lines.Length);
        _songLinesIds = new List<int>(_songLines.lines.Length);
        _firstOutroNegativeLinesIds = new List<int>(_firstOutroNegativeLines.lines.Length);
        _secondOutroNegativeLinesIds = new List<int>(_secondOutroNegativeLines.lines.Length);
        _firstOutroPositiveLinesIds = new List<int>(_firstOutroPositiveLines.lines.Length);
        _secondOutroPositiveLinesIds = new List<int>(_secondOutroPositiveLines.lines.Length);
        _curIntroLinesIds = new List<int>(_introLines.lines.Length);
        _curSongLinesIds = new List<int>(_songLines.lines.Length);
        _curFirstOutroNegativeLinesIds = new List<int>(_firstOutroNegativeLines.lines.Length);
        _curSecondOutroNegativeLinesIds = new List<int>(_secondOutroNegativeLines.lines.Length);
        _curFirstOutroPositiveLinesIds = new List<int>(_firstOutroPositiveLines.lines.Length);
        _curSecondOutroPositiveLinesIds = new List<int>(_secondOutroPositiveLines.lines.Length);
        _rhymeArraysIds = new List<int>(_rhymesURLs.Length);
        _curRhymeArraysIds = new List<int>(_rhymesURLs.Length);
        _curRhymeIds = new List<int>(50);
        _curLines = new List<DialogLine>(5);
        // Starts with a random idle wait rather than talking at once.
        SetState_Idle();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        // Ends the talk of every participant with the second argument true, whatever the current
        // state is.
        for(int i=0;i<_charIds.Length;i++)
        {
            _endTalkCallback(_charIds[i], true);
        }
    }

    public override void Update()
    {
        base.Update();
        CheckState();
    }


    private void CheckState()
    {
        switch (_curState)
        {
            case State.IDLE:
                OnIdle();
                break;

            case State.TALKING:
                OnTalking();
                break;

            case State.PAUSED:
                break;
        }
    }

    private void OnIdle()
    {
        // Adds this frame's share of the idle length; for example, with an 8 s wait at 0.02 s per
        // frame, _stateT grows by 0.0025 and reaches 1 after 400 frames.
        _stateT += Time.deltaTime / _curStateTime;
        if (_stateT >= 1f)
        {
            SetState_Talking();
        }
    }

    private void OnTalking()
    {
        _stateT += Time.deltaTime / _curStateTime;

        // Each line lasts _talkingTime, 7 s, before the next one starts.
        if (_stateT >= 1f)
        {
            _curLineId++;
            if (_curLineId < _curLines.Count)
            {
                _stateT = 0f;
                // The previous character's talk is ended only when the speaker changes, so the
                // singer's consecutive song lines run without a stop between them.
                if (_curLines[_curLineId].char_id != _curLines[_curLineId - 1].char_id)
                {
                    _endTalkCallback(_curLines[_curLineId - 1].char_id, false);
                }
                _startTalkCallback(_curLines[_curLineId], MinDistance, MaxDistance, true);
                _curCharId = _curLines[_curLineId].char_id;
            }
            else
            {
                // After the last line, the final speaker is stopped and a new random idle wait
                // begins.
                _endTalkCallback(_curCharId, false);
                SetState_Idle();
                return;
            }
        }
    }

    private void SetState_Idle()
    {
        _stateT = 0f;
        // Float overload of Random.Range, so the wait can be any value from 5 to 20 seconds.
        _curStateTime = UnityEngine.Random.Range(_minIdleTime, _maxIdleTime);
        _curState = State.IDLE;
    }

    private void SetState_Talking()
    {
        _curLineId = 0;
        _curLines.Clear();
        // Rotates the singer; with three characters and _curLocalCharId starting at 0, the first
        // song goes to index 1, the next to 2, then to 0. The first outro line goes to the
        // following character and the second returns to the singer; with one character, that
        // character speaks every line.
        _curLocalCharId = (_curLocalCharId + 1) % _charIds.Length;

        // Equal chance of a positive or negative outro, since the int range excludes 2.
        bool isPositiveOutro = UnityEngine.Random.Range(0, 2) == 1;

        // All five non-song pools are refilled together as soon as any one is spent, so an outro
        // of either kind always has an index to draw.
        if (_curIntroLinesIds.Count == 0 || _curFirstOutroNegativeLinesIds.Count == 0 || _curSecondOutroNegativeLinesIds.Count == 0 || _curFirstOutroPositiveLinesIds.Count == 0 || _curSecondOutroPositiveLinesIds.Count == 0)
        {
            ShuffleLines();
        }
        // Song lines are reshuffled for every talk, so no line repeats inside one song, but a line
        // may come back in the next song.
        ShuffleSongLines();
        if (_curRhymeArraysIds.Count == 0)
        {
            ShuffleRhymeArrays();
        }

        // Drawn at random from the remaining sets and removed, so it is not used again until
        // ShuffleRhymeArrays runs.
        int rhymesId = _curRhymeArraysIds[UnityEngine.Random.Range(0, _curRhymeArraysIds.Count)];
        _curRhymeArraysIds.Remove(rhymesId);
        LoadRhymes(rhymesId);
        // The noun pool is rebuilt after each load, so every [n] tag draws from the newly loaded
        // set.
        ShuffleRhymes();

        // intro
        int lineId = _curIntroLinesIds[UnityEngine.Random.Range(0, _curIntroLinesIds.Count)];
        // The intro fills index 0 of _curLines and is spoken by the singer.
        _curLines.Add(_introLines.lines[lineId]);
        _curIntroLinesIds.Remove(lineId);
        FormatLine(ref _curLines, 0, _charIds[_curLocalCharId]);

        // song
        int songLinesCount = UnityEngine.Random.Range(_minSongLinesCount, _maxSongLinesCount);
        for (int i=0;i< songLinesCount; i++)
        {
            lineId = _curSongLinesIds[UnityEngine.Random.Range(0, _curSongLinesIds.Count)];
            _curSongLinesIds.Remove(lineId);
            // A new DialogLine is built from the template instead of adding the template itself;
            // these lines take indices 1 to songLinesCount, and isSong wraps each one in quotation
            // marks.
            _curLines.Add(new DialogLine(_songLines.lines[lineId]));
            FormatLine(ref _curLines, 1 + i, _charIds[_curLocalCharId], true);
        }

        // The outro takes the two slots after the song; with 3 song lines, for example, those are
        // indices 4 and 5.
        if (isPositiveOutro)
        {
            lineId = _curFirstOutroPositiveLinesIds[UnityEngine.Random.Range(0, _curFirstOutroPositiveLinesIds.Count)];
            _curLines.Add(_firstOutroPositiveLines.lines[lineId]);
            _curFirstOutroPositiveLinesIds.Remove(lineId);
            FormatLine(ref _curLines, 1 + songLinesCount, _charIds[(_curLocalCharId + 1) % _charIds.Length]);

            lineId = _curSecondOutroPositiveLinesIds[UnityEngine.Random.Range(0, _curSecondOutroPositiveLinesIds.Count)];
            _curLines.Add(_secondOutroPositiveLines.lines[lineId]);
            _curSecondOutroPositiveLinesIds.Remove(lineId);
            FormatLine(ref _curLines, 2 + songLinesCount, _charIds[_curLocalCharId]);
        }
        else
        {
            lineId = _curFirstOutroNegativeLinesIds[UnityEngine.Random.Range(0, _curFirstOutroNegativeLinesIds.Count)];
            _curLines.Add(_firstOutroNegativeLines.lines[lineId]);
            _curFirstOutroNegativeLinesIds.Remove(lineId);
            FormatLine(ref _curLines, 1 + songLinesCount, _charIds[(_curLocalCharId + 1) % _charIds.Length]);

            lineId = _curSecondOutroNegativeLinesIds[UnityEngine.Random.Range(0, _curSecondOutroNegativeLinesIds.Count)];
            _curLines.Add(_secondOutroNegativeLines.lines[lineId]);
            _curSecondOutroNegativeLinesIds.Remove(lineId);
            FormatLine(ref _curLines, 2 + songLinesCount, _charIds[_curLocalCharId]);
        }

        // The timer is reset for the first line, which starts at once; OnTalking advances the
        // later lines.
        _stateT = 0f;
        _curStateTime = _talkingTime;
        _curState = State.TALKING;
        _curCharId = _curLines[_curLineId].char_id;
        _startTalkCallback(_curLines[_curLineId], MinDistance, MaxDistance, true);
    }

    /// <summary>
    /// Reads each JSON text asset from Resources and parses it into a DialogLineArray.
    /// </summary>
    private void LoadDialogLines()
    {
        TextAsset textAsset = Resources.Load<TextAsset>(_introLinesURL);
        _introLines = JsonUtility.FromJson<DialogLineArray>(textAsset.text);

        textAsset = Resources.Load<TextAsset>(_songLinesURL);
        _songLines = JsonUtility.FromJson<DialogLineArray>(textAsset.text);

        textAsset = Resources.Load<TextAsset>(_firstOutroNegativeLinesURL);
        _firstOutroNegativeLines = JsonUtility.FromJson<DialogLineArray>(textAsset.text);

        textAsset = Resources.Load<TextAsset>(_secondOutroNegativeLinesURL);
        _secondOutroNegativeLines = JsonUtility.FromJson<DialogLineArray>(textAsset.text);

        textAsset = Resources.Load<TextAsset>(_firstOutroPositiveLinesURL);
        _firstOutroPositiveLines = JsonUtility.FromJson<DialogLineArray>(textAsset.text);

        textAsset = Resources.Load<TextAsset>(_secondOutroPositiveLinesURL);
        _secondOutroPositiveLines = JsonUtility.FromJson<DialogLineArray>(textAsset.text);

        textAsset = null;
    }

    /// <summary>
    /// Replaces _curRhymes with the set at _rhymesURLs[id].
    /// </summary>
    private void LoadRhymes(int id)
    {
        TextAsset textAsset = Resources.Load<TextAsset>(_rhymesURLs[id]);
        _curRhymes = JsonUtility.FromJson<RhymesArray>(textAsset.text);

        textAsset = null;
    }

    /// <summary>
    /// Rewrites lines[id]. The text is copied into _builder while each [tag] is replaced by a
    /// generated word or by nothing. The first visible character of the result is capitalized
    /// through the TalkGenerator letter tables, and leading spaces are dropped until that
    /// character. The line's char_id is then set to charId. In "[i] [be]", for example, [i] picks
    /// pronoun k and [be] writes Be[k] or Was[k].
    /// </summary>
    private void FormatLine(ref List<DialogLine> lines, int id, int charId, bool isSong = false)
    {
        char letter;
        // Stays true until the first word or non-space character has been written.
        bool needsCapital = true;
        // Set by a written [my] so the next noun is written without its article, then cleared by
        // that noun.
        bool modifiedByPosessive = false;
        // Set when [my] or [pre] writes nothing; the tag skip then also passes the one character
        // after the closing bracket.
        bool skippedPosessive = false;
        // -1 means no pronoun has been chosen yet; [n] and [i] set it, and [be] uses it and then
        // resets it.
        int pronounId = -1;

        // Clears the text left in the shared builder from the previous call.
        _builder.Remove(0, _builder.Length);
        int i = 0;
        int tagIndex = 0;

        if(isSong)
        {
            _builder.Append('"');
        }

        // go through line
        while (i < lines[id].text.Length)
        {
            // if tag brackets
            if (lines[id].text[i] == '[')
            {
                // clear tag and word builder
                _tagBuilder.Remove(0, _tagBuilder.Length);
                _wordBuilder.Remove(0, _wordBuilder.Length);
                // write tag string
                tagIndex = i + 1;
                // Reads characters up to ']', so every tag must be closed within the text.
                while (lines[id].text[tagIndex] != ']')
                {
                    _tagBuilder.Append(lines[id].text[tagIndex]);
                    tagIndex++;
                }

                _tag = _tagBuilder.ToString();

                // select word (or not if i[my en miss pre])
                switch(_tag)
                {
                    case _nounTag:
                        // Draws a random remaining rhyme and removes it from the pool.
                        int rhymeId = _curRhymeIds[UnityEngine.Random.Range(0, _curRhymeIds.Count)];
                        _curRhymeIds.Remove(rhymeId);
                        pronounId = _curRhymes.rhymes[rhymeId].pronoun_id;
                        // The article is written only when the noun does not follow a possessive
                        // and the rhyme has an article.
                        if (!modifiedByPosessive && _curRhymes.rhymes[rhymeId].article_id >= 0)
                        {
                            _wordBuilder.Append(TalkGenerator.Articles[_curRhymes.rhymes[rhymeId].article_id]);
                            _wordBuilder.Append(' ');
                        }
                        _wordBuilder.Append(_curRhymes.rhymes[rhymeId].word);
                        if (modifiedByPosessive)
                        {
                            modifiedByPosessive = false;
                        }
                        if (needsCapital)
                        {
                            needsCapital = false;
                            // Uppercases the word's first letter by finding it in Letters and
                            // taking the same index from LettersUpper.
                            letter = _wordBuilder[0];
                            _wordBuilder.Remove(0, 1);
                            _wordBuilder.Insert(0, TalkGenerator.LettersUpper[TalkGenerator.Letters.FindIndex(x => x == letter)]);
                        }
                        break;
                    case "i":
                        // The pronoun is chosen at random and kept so that a later [be] agrees
                        // with it.
                        pronounId = UnityEngine.Random.Range(0, TalkGenerator.I.Length);
                        _wordBuilder.Append(TalkGenerator.I[pronounId]);
                        if (needsCapital)
                        {
                            needsCapital = false;
                            letter = _wordBuilder[0];
                            _wordBuilder.Remove(0, 1);
                            _wordBuilder.Insert(0, TalkGenerator.LettersUpper[TalkGenerator.Letters.FindIndex(x => x == letter)]);
                        }
                        break;
                    case "be":
                        if (UnityEngine.Random.Range(0, 2) == 1)
                        {
                            // Uses the pronoun from the last [n] or [i] and, without one, picks a
                            // form at random; the coin flip chooses between the Be and Was tables.
                            _wordBuilder.Append(TalkGenerator.Be[pronounId < 0 ? UnityEngine.Random.Range(0, TalkGenerator.Be.Length) : pronounId]);
                        }
                        else
                        {
                            _wordBuilder.Append(TalkGenerator.Was[pronounId < 0 ? UnityEngine.Random.Range(0, TalkGenerator.Was.Length) : pronounId]);
                        }
                        // Reset so that a later [be] does not reuse this pronoun.
                        pronounId = -1;
                        if (needsCapital)
                        {
                            needsCapital = false;
                            letter = _wordBuilder[0];
                            _wordBuilder.Remove(0, 1);
                            _wordBuilder.Insert(0, TalkGenerator.LettersUpper[TalkGenerator.Letters.FindIndex(x => x == letter)]);
                        }
                        break;
                    case "me":
                        _wordBuilder.Append(TalkGenerator.Me[UnityEngine.Random.Range(0, TalkGenerator.Me.Length)]);
                        if (needsCapital)
                        {
                            needsCapital = false;
                            letter = _wordBuilder[0];
                            _wordBuilder.Remove(0, 1);
                            _wordBuilder.Insert(0, TalkGenerator.LettersUpper[TalkGenerator.Letters.FindIndex(x => x == letter)]);
                        }
                        break;
                    case "my":
                        // Half the time a possessive is written and the next noun loses its
                        // article; otherwise nothing is written.
                        if (UnityEngine.Random.Range(0, 2) == 1)
                        {
                            modifiedByPosessive = true;
                            _wordBuilder.Append(TalkGenerator.My[UnityEngine.Random.Range(0, TalkGenerator.My.Length)]);
                            if (needsCapital)
                            {
                                needsCapital = false;
                                letter = _wordBuilder[0];
                                _wordBuilder.Remove(0, 1);
                                _wordBuilder.Insert(0, TalkGenerator.LettersUpper[TalkGenerator.Letters.FindIndex(x => x == letter)]);
                            }
                        }
                        else
                        {
                            skippedPosessive = true;
                        }
                        break;
                    case "pre":
                        // A preposition can appear only from line index 2 on, so never in the
                        // intro or the first song line; otherwise the tag writes nothing.
                        if (UnityEngine.Random.Range(0, 2) == 1 && id > 1)
                        {
                            _wordBuilder.Append(TalkGenerator.Prepositions[UnityEngine.Random.Range(0, TalkGenerator.Prepositions.Length)]);
                            if (needsCapital)
                            {
                                needsCapital = false;
                                letter = _wordBuilder[0];
                                _wordBuilder.Remove(0, 1);
                                _wordBuilder.Insert(0, TalkGenerator.LettersUpper[TalkGenerator.Letters.FindIndex(x => x == letter)]);
                            }
                        }
                        else
                        {
                            skippedPosessive = true;
                        }
                        break;
                    // Unknown tags write nothing, but the tag itself is still skipped.
                    default:
                        break;
                }

                // insert modified line
                for (int j = 0; j < _wordBuilder.Length; j++)
                {
                    _builder.Append(_wordBuilder[j]);
                }

                // skip tag
                if (!skippedPosessive)
                {
                    // Moves past the tag and its two brackets, for example 3 characters for [n] or
                    // 4 for [my]; a skipped [my] or [pre] moves one further.
                    i += _tag.Length + 2;
                }
                else
                {
                    skippedPosessive = false;
                    i += _tag.Length + 3;
                }
            }
            // if normal part of line
            else
            {
                // if letter
                if (needsCapital && lines[id].text[i] != ' ')
                {
                    // Capitalizes the first non-space character; a character not found in Letters,
                    // such as punctuation, is kept unchanged.
                    needsCapital = false;
                    letter = lines[id].text[i];
                    int letterId = TalkGenerator.Letters.FindIndex(x => x == letter);
                    if (letterId >= 0)
                    {
                        letter = TalkGenerator.LettersUpper[letterId];
                        _builder.Append(letter);
                    }
                    else
                    {
                        if (letter != ' ')
                        {
                            _builder.Append(letter);
                        }
                    }
                }
                else if (!needsCapital)
                {
                    // Once capitalization is done, the rest of the text is copied as it is; before
                    // that, spaces are dropped.
                    _builder.Append(lines[id].text[i]);
                }

                i++;
            }
        }

        if(isSong)
        {
            _builder.Append('"');
        }

        lines[id].text = _builder.ToString();
        lines[id].char_id = charId;
    }

    /// <summary>
    /// Rebuilds the five non-song pools. Each scratch list is filled with every index of its set,
    /// then random entries are moved one at a time into the matching pool. This leaves the scratch
    /// list empty and the pool holding a random order.
    /// </summary>
    private void ShuffleLines()
    {
        // Leftovers are cleared because a refill can start while other pools still hold indices.
        if (_curIntroLinesIds.Count > 0)
        {
            _curIntroLinesIds.Clear();
        }
        if(_curFirstOutroNegativeLinesIds.Count > 0)
        {
            _curFirstOutroNegativeLinesIds.Clear();
        }
        if(_curSecondOutroNegativeLinesIds.Count > 0)
        {
            _curSecondOutroNegativeLinesIds.Clear();
        }
        if(_curFirstOutroPositiveLinesIds.Count > 0)
        {
            _curFirstOutroPositiveLinesIds.Clear();
        }
        if(_curSecondOutroPositiveLinesIds.Count > 0)
        {
            _curSecondOutroPositiveLinesIds.Clear();
        }

        for (int i = 0; i < _introLines.lines.Length; i++)
        {
            _introLinesIds.Add(i);
        }
        for (int i = 0; i < _firstOutroNegativeLines.lines.Length; i++)
        {
            _firstOutroNegativeLinesIds.Add(i);
        }
        for (int i = 0; i < _secondOutroNegativeLines.lines.Length; i++)
        {
            _secondOutroNegativeLinesIds.Add(i);
        }
        for (int i = 0; i < _firstOutroPositiveLines.lines.Length; i++)
        {
            _firstOutroPositiveLinesIds.Add(i);
        }
        for (int i = 0; i < _secondOutroPositiveLines.lines.Length; i++)
        {
            _secondOutroPositiveLinesIds.Add(i);
        }

        int randId = 0;

        while (_introLinesIds.Count > 0)
        {
            randId = _introLinesIds[UnityEngine.Random.Range(0, _introLinesIds.Count)];
            _curIntroLinesIds.Add(randId);
            _introLinesIds.Remove(randId);
        }
        while (_firstOutroNegativeLinesIds.Count > 0)
        {
            randId = _firstOutroNegativeLinesIds[UnityEngine.Random.Range(0, _firstOutroNegativeLinesIds.Count)];
            _curFirstOutroNegativeLinesIds.Add(randId);
            _firstOutroNegativeLinesIds.Remove(randId);
        }
        while (_secondOutroNegativeLinesIds.Count > 0)
        {
            randId = _secondOutroNegativeLinesIds[UnityEngine.Random.Range(0, _secondOutroNegativeLinesIds.Count)];
            _curSecondOutroNegativeLinesIds.Add(randId);
            _secondOutroNegativeLinesIds.Remove(randId);
        }
        while (_firstOutroPositiveLinesIds.Count > 0)
        {
            randId = _firstOutroPositiveLinesIds[UnityEngine.Random.Range(0, _firstOutroPositiveLinesIds.Count)];
            _curFirstOutroPositiveLinesIds.Add(randId);
            _firstOutroPositiveLinesIds.Remove(randId);
        }
        while (_secondOutroPositiveLinesIds.Count > 0)
        {
            randId = _secondOutroPositiveLinesIds[UnityEngine.Random.Range(0, _secondOutroPositiveLinesIds.Count)];
            _curSecondOutroPositiveLinesIds.Add(randId);
            _secondOutroPositiveLinesIds.Remove(randId);
        }
    }

    /// <summary>
    /// Same draw-and-move shuffle as ShuffleLines, for the song set only.
    /// </summary>
    private void ShuffleSongLines()
    {
        _curSongLinesIds.Clear();

        for (int i = 0; i < _songLines.lines.Length; i++)
        {
            _songLinesIds.Add(i);
        }

        int randId = 0;

        while (_songLinesIds.Count > 0)
        {
            randId = _songLinesIds[UnityEngine.Random.Range(0, _songLinesIds.Count)];
            _curSongLinesIds.Add(randId);
            _songLinesIds.Remove(randId);
        }
    }

    /// <summary>
    /// Shuffles every rhyme set index into _curRhymeArraysIds.
    /// </summary>
    private void ShuffleRhymeArrays()
    {
        _curRhymeArraysIds.Clear();

        for (int i = 0; i < _rhymesURLs.Length; i++)
        {
            _rhymeArraysIds.Add(i);
        }

        int randId = 0;

        while (_rhymeArraysIds.Count > 0)
        {
            randId = _rhymeArraysIds[UnityEngine.Random.Range(0, _rhymeArraysIds.Count)];
            _curRhymeArraysIds.Add(randId);
            _rhymeArraysIds.Remove(randId);
        }
    }

    /// <summary>
    /// Builds a random order of every index in the loaded rhyme set; the local list serves only as
    /// scratch.
    /// </summary>
    private void ShuffleRhymes()
    {
        _curRhymeIds.Clear();

        List<int> ids = new List<int>(_curRhymes.rhymes.Count);
        for(int i=0; i<_curRhymes.rhymes.Count; i++)
        {
            ids.Add(i);
        }

        int randId = 0;

        while (ids.Count > 0)
        {
            randId = ids[UnityEngine.Random.Range(0, ids.Count)];
            _curRhymeIds.Add(randId);
            ids.Remove(randId);
        }

        ids = null;
    }

    /// <summary>
    /// Freezes the scene; Update keeps running, but CheckState does nothing in this state.
    /// </summary>
    public override void PauseTalk()
    {
        _curState = State.PAUSED;
    }

    /// <summary>
    /// Resumes with a fresh idle wait, so a song interrupted by a pause is not continued.
    /// </summary>
    public override void UnpauseTalk()
    {
        SetState_Idle();
    }

    /// <summary>
    /// Linear search of _charIds.
    /// </summary>
    public override bool ContainsCharacter(int charId)
    {
        for(int i=0; i<_charIds.Length; i++)
        {
            if(charId == _charIds[i])
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the serialized array itself, not a copy.
    /// </summary>
    public override int[] GetCharacterIds()
    {
        return _charIds;
    }
}
