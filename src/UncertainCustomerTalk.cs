/*
 * Makes a single customer character say a short, randomly assembled remark about store products
 * every 5 to 20 seconds. Each remark is a random first line and second line, plus a third line
 * half of the time, drawn without repeats from three shuffled JSON pools. Before use, each chosen
 * line has its bracket tags replaced with three distinct random products and with pronoun and verb
 * forms from TalkGenerator, and it is assigned to this talk's character. Lines go to the start
 * callback seven seconds apart, and the end callback closes the remark before the talk idles
 * again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Uncertain Customer Talk
/// </summary>
[CreateAssetMenu(fileName = "UncertainCustomerTalk", menuName = "AmbientTalks/Uncertain Customer Talk", order = 51)]
public class UncertainCustomerTalk : AmbientTalk
{
    // URLs
    private const string _firstLinesURL     = "Ambient/Uncertain Customer/uncertain_customer_line_1";
    private const string _secondLinesURL    = "Ambient/Uncertain Customer/uncertain_customer_line_2";
    private const string _thirdLinesURL     = "Ambient/Uncertain Customer/uncertain_customer_line_3";

    // States
    private enum State
    {
        IDLE        = 0,
        TALKING     = 1,
        PAUSED      = 2
    }

    [SerializeField]
    private int _charId = 0;

    // Dialog Lines
    private DialogLineArray _firstLines     = null;
    private DialogLineArray _secondLines    = null;
    private DialogLineArray _thirdLines     = null;

    // Indices list (so we can randomize)
    private List<int> _firstLinesIds    = null;
    /// <summary>
    /// These pool lists are scratch space: ShuffleLines fills them with every index and then drains
    /// them at random into the matching current lists, so they are empty between calls.
    /// </summary>
    private List<int> _secondLinesIds   = null;
    private List<int> _thirdLinesIds    = null;

    // Current Indices
    private List<int> _curFirstLinesIds     = null;
    /// <summary>
    /// Shuffled indices not yet used in this cycle. Each picked line is removed, and all three
    /// lists are refilled once any of them runs out.
    /// </summary>
    private List<int> _curSecondLinesIds    = null;
    private List<int> _curThirdLinesIds     = null;

    private State _curState = State.IDLE;
    
    private float _stateT = 0f;
    private float _curStateTime = 0f;

    private List<int> _productIds   = null;
    /// <summary>
    /// Indices into ProductsManager.Products for the [p1], [p2] and [p3] tags of the current
    /// remark; SetCurrentProducts always fills it with three distinct values.
    /// </summary>
    private int[] _curProductIds    = null;

    // Current Data
    private int _curLineId              = 0;
    private List<DialogLine> _curLines  = null;
    private int _curCharId              = 0;

    // Builders
    private StringBuilder _tagBuilder   = null;
    private StringBuilder _wordBuilder  = null;
    private StringBuilder _builder      = null;

    private string _tag     = null;
    private string _word    = null;

    /// <summary>
    /// Starting plural setting for each formatted line; FormatLine copies it, and only a [pl] tag
    /// turns plural on for the rest of that line.
    /// </summary>
    private bool _isProductPlural = false;

    private const float _minIdleTime    = 5f;
    private const float _maxIdleTime    = 20f;
    private const string _pluralTag     = "pl";
    private const string _firstProductTag   = "p1";
    private const string _secondProductTag  = "p2";
    private const string _thirdProductTag   = "p3";

    private const float _talkingTime    = 7f;

    // Override base funcs ===
    // =============================
    // =============================
    public override void Init(int talkId)
    {
        base.Init(talkId);
        LoadDialogLines();

        _builder        = new StringBuilder(140);
        _tagBuilder     = new StringBuilder(5);
        _wordBuilder    = new StringBuilder(20);

        // Capacities come from the line counts loaded by LoadDialogLines, so these lists have to
        // be created after it has run.
        _firstLinesIds      = new List<int>(_firstLines.lines.Length);
        _secondLinesIds     = new List<int>(_secondLines.lines.Length);
        _thirdLinesIds      = new List<int>(_thirdLines.lines.Length);

        _curFirstLinesIds   = new List<int>(_firstLines.lines.Length);
        _curSecondLinesIds  = new List<int>(_secondLines.lines.Length);
        _curThirdLinesIds   = new List<int>(_thirdLines.lines.Length);

        _productIds         = new List<int>(ProductsManager.Products.Count);
        _curLines           = new List<DialogLine>(3);
        _curProductIds      = new int[3];

        // Fills the current index lists before the first talk, because SetState_Talking reads from
        // them directly.
        ShuffleLines();

        SetState_Idle();
    }
    // =============================
    // =============================
    public override void OnDestroy()
    {
        base.OnDestroy();
        _endTalkCallback(_charId, true);
    }
    // =============================
    // =============================
    public override void Update()
    {
        base.Update();
        CheckState();
    }
    // =============================
    // =============================

    // Private funcs ======
    // =============================
    // =============================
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
            default:
                break;
        }
    }
    // =============================
    // =============================
    private void OnIdle()
    {
        // Example: with an idle time of 10 seconds, progress reaches 1 after 10 seconds of frames
        // and the remark starts on that frame.
        _stateT += Time.deltaTime / _curStateTime;
        if (_stateT >= 1f)
        {
            SetState_Talking();
        }
    }
    // =============================
    // =============================
    private void OnTalking()
    {
        _stateT += Time.deltaTime / _curStateTime;

        if (_stateT >= 1f)
        {
            _curLineId++;

            if (_curLineId < _curLines.Count)
            {
                _stateT = 0f;
                _startTalkCallback(_curLines[_curLineId], this.MinDistance, this.MaxDistance, true);
                _curCharId = _curLines[_curLineId].char_id;
                return;
            }

            _endTalkCallback(_curCharId, false);
            SetState_Idle();
            return;
        }
    }
    // =============================
    // =============================
    private void SetState_Idle()
    {
        _stateT = 0f;
        _curStateTime = Random.Range(_minIdleTime, _maxIdleTime);
        _curState = State.IDLE;
    }
    // =============================
    // =============================
    private void SetState_Talking()
    {
        _curLineId = 0;
        _curLines.Clear();

        // Reshuffles all three lists as soon as any one is empty, which also returns unused lines
        // in the others to the pool. Each JSON file must hold at least one line, or the picks
        // below have nothing to take.
        if(_curFirstLinesIds.Count == 0 || _curSecondLinesIds.Count == 0 || _curThirdLinesIds.Count == 0)
        {
            ShuffleLines();
        }

        // Products are picked before any formatting, so all lines of one remark name the same
        // three products.
        SetCurrentProducts();

        int id = _curFirstLinesIds[Random.Range(0, _curFirstLinesIds.Count)];
        _curLines.Add(_firstLines.lines[id]);
        _curFirstLinesIds.Remove(id);
        // FormatLine puts a formatted copy into _curLines, so the loaded line keeps its tags and
        // gets this talk's products and pronouns each time it is picked.
        FormatLine(ref _curLines, 0);

        id = _curSecondLinesIds[Random.Range(0, _curSecondLinesIds.Count)];
        _curLines.Add(_secondLines.lines[id]);
        _curSecondLinesIds.Remove(id);
        FormatLine(ref _curLines, 1);

        // Random.Range with integer bounds excludes the upper one, giving 0 or 1, so the third
        // line is added about half of the time.
        if(Random.Range(0, 2) == 1)
        {
            id = _curThirdLinesIds[Random.Range(0, _curThirdLinesIds.Count)];
            _curLines.Add(_thirdLines.lines[id]);
            _curThirdLinesIds.Remove(id);
            FormatLine(ref _curLines, 2);
        }

        _stateT = 0f;
        _curStateTime = _talkingTime;
        _curState = State.TALKING;

        // The first line starts here at once rather than on the next tick, which is why OnTalking
        // increments the index before using it.
        _curCharId = _curLines[_curLineId].char_id;
        _startTalkCallback(_curLines[_curLineId], this.MinDistance, this.MaxDistance, true);
    }
    // =============================
    // =============================

    // Formatting ===
    // =============================
    // =============================
    private void LoadDialogLines()
    {
        TextAsset file = Resources.Load<TextAsset>(_firstLinesURL);
        _firstLines = JsonUtility.FromJson<DialogLineArray>(file.text);

        file = Resources.Load<TextAsset>(_secondLinesURL);
        _secondLines = JsonUtility.FromJson<DialogLineArray>(file.text);

        file = Resources.Load<TextAsset>(_thirdLinesURL);
        _thirdLines = JsonUtility.FromJson<DialogLineArray>(file.text);

        file = null;
    }
    // =============================
    // =============================
    private void SetCurrentProducts()
    {
        // Builds a list of every product index and removes three at random, so
        // ProductsManager.Products needs at least three entries; with fewer, the emptied list
        // cannot supply an index.
        _isProductPlural = false;
        _productIds.Clear();

        for (int i = 0; i < ProductsManager.Products.Count; i++)
        {
            _productIds.Add(i);
        }

        int id = 0;
        for (int i = 0; i < _curProductIds.Length; i++)
        {
            id = _productIds[Random.Range(0, _productIds.Count)];
            _productIds.Remove(id);
            _curProductIds[i] = id;
        }
    }
    // =============================
    // =============================
    private static int[] _pronounIds = {5, 6}; // 0 is singular, 1 is plural
    /// <summary>
    /// Rebuilds lines[id] with each bracket tag replaced and copies text outside brackets as is.
    /// [pl] switches to plural forms for the rest of the line, [p1] to [p3] insert the current
    /// products, and the TalkGenerator I, Be and Me tags insert the entry chosen through
    /// _pronounIds.
    /// </summary>
    private void FormatLine(ref List<DialogLine> lines, int id)
    {
         char firstChar = '\0';
        // formatPlural stays on once a [pl] tag is seen. first records a [pl] tag at position 0,
        // so the next substituted word is still capitalised even though it no longer opens the
        // text.
        bool formatPlural = _isProductPlural;
        bool first = false;
        // The shared builders are emptied at the start of each call and refilled character by
        // character from lines[id].text.
        _builder.Remove(0, _builder.Length);
        for (int i = 0, v = 0; i < lines[id].text.Length; )
        {
            if (lines[id].text[i] == '[')
            {
                _tagBuilder.Remove(0, _tagBuilder.Length);
                _wordBuilder.Remove(0, _wordBuilder.Length);

                // Every '[' must be closed by a ']' later in the same text, because the scan below
                // reads up to it and has no other stop.
                v = i + 1;
                // Capture tag
                while (lines[id].text[v] != ']')
                {
                    _tagBuilder.Append(lines[id].text[v]);
                    v++;
                }

                _tag = _tagBuilder.ToString();
                // Tags are matched exactly; an unknown tag leaves the word empty, so it is dropped
                // with nothing in its place. Trace for "[pl][p1] are here": [pl] at i 0 sets
                // plural and first and moves i to 4; [p1] then inserts the capitalised plural_name
                // with no article and moves i to 8.
                switch (_tag)
                {
                    case _pluralTag:
                        formatPlural = true;
                        if(i == 0)
                        {
                            first = true;
                        }
                        break;
                    case _firstProductTag:
                        if (!formatPlural)
                        {
                            // In singular form, a product with a non-negative article_id gets that
                            // article and a space in front of its name; a negative article_id or
                            // plural form gives the bare name.
                            if (ProductsManager.Products[_curProductIds[0]].article_id >= 0)
                            {
                                _wordBuilder.Append(TalkGenerator.Articles[ProductsManager.Products[_curProductIds[0]].article_id]);
                                _wordBuilder.Append(' ');
                            }
                        }

                        _wordBuilder.Append(formatPlural ? ProductsManager.Products[_curProductIds[0]].plural_name : ProductsManager.Products[_curProductIds[0]].singular_name);

                        // Capitalises the word when its tag opens the line or follows a leading
                        // [pl]. It finds the first character in TalkGenerator.Letters and swaps in
                        // the LettersUpper entry at the same index, so that character must be
                        // present in Letters.
                        if (i == 0 || first)
                        {
                            first = false;
                            firstChar = _wordBuilder[0];
                            _wordBuilder.Remove(0, 1);
                            _wordBuilder.Insert(0, TalkGenerator.LettersUpper[TalkGenerator.Letters.FindIndex(x => x == firstChar)]);
                        }
                        break;
                    case _secondProductTag:
                        if (!formatPlural)
                        {
                            if (ProductsManager.Products[_curProductIds[1]].article_id >= 0)
                            {
                                _wordBuilder.Append(TalkGenerator.Articles[ProductsManager.Products[_curProductIds[1]].article_id]);
                                _wordBuilder.Append(' ');
                            }
                        }

                        _wordBuilder.Append(formatPlural ? ProductsManager.Products[_curProductIds[1]].plural_name : ProductsManager.Products[_curProductIds[1]].singular_name);
                        if (i == 0 || first)
                        {
                            first = false;
                            firstChar = _wordBuilder[0];
                            _wordBuilder.Remove(0, 1);
                            _wordBuilder.Insert(0, TalkGenerator.LettersUpper[TalkGenerator.Letters.FindIndex(x => x == firstChar)]);
                        }
                        break;
                    case _thirdProductTag:
                        if (!formatPlural)
                        {
                            if (ProductsManager.Products[_curProductIds[2]].article_id >= 0)
                            {
                                _wordBuilder.Append(TalkGenerator.Articles[ProductsManager.Products[_curProductIds[2]].article_id]);
                                _wordBuilder.Append(' ');
                            }
                        }

                        _wordBuilder.Append(formatPlural ? ProductsManager.Products[_curProductIds[2]].plural_name : ProductsManager.Products[_curProductIds[2]].singular_name);
                        if (i == 0 || first)
                        {
                            first = false;
                            firstChar = _wordBuilder[0];
                            _wordBuilder.Remove(0, 1);
                            _wordBuilder.Insert(0, TalkGenerator.LettersUpper[TalkGenerator.Letters.FindIndex(x => x == firstChar)]);
                        }
                        break;
                    case TalkGenerator.ITag:
                        _wordBuilder.Append(TalkGenerator.I[formatPlural ? _pronounIds[1] : _pronounIds[0]]);
                        if (i == 0 || first)
                        {
                            first = false;
                            firstChar = _wordBuilder[0];
                            _wordBuilder.Remove(0, 1);
                            _wordBuilder.Insert(0, TalkGenerator.LettersUpper[TalkGenerator.Letters.FindIndex(x => x == firstChar)]);
                        }
                        break;
                    case TalkGenerator.BeTag:
                        _wordBuilder.Append(TalkGenerator.Be[formatPlural ? _pronounIds[1] : _pronounIds[0]]);
                        if (i == 0 || first)
                        {
                            first = false;
                            firstChar = _wordBuilder[0];
                            _wordBuilder.Remove(0, 1);
                            _wordBuilder.Insert(0, TalkGenerator.LettersUpper[TalkGenerator.Letters.FindIndex(x => x == firstChar)]);
                        }
                        break;
                    case TalkGenerator.MeTag:
                        _wordBuilder.Append(TalkGenerator.Me[formatPlural ? _pronounIds[1] : _pronounIds[0]]);
                        if (i == 0 || first)
                        {
                            first = false;
                            firstChar = _wordBuilder[0];
                            _wordBuilder.Remove(0, 1);
                            _wordBuilder.Insert(0, TalkGenerator.LettersUpper[TalkGenerator.Letters.FindIndex(x => x == firstChar)]);
                        }
                        break;
                    default:
                        break;
                }

                for (int j = 0; j < _wordBuilder.Length; j++)
                {
                    _builder.Append(_wordBuilder[j]);
                }

                i += _tag.Length + 2; // Increment i by tag + 2 ([])
            }
            else
            {
                _builder.Append(lines[id].text[i]);
                i++;
            }
        }

        lines[id] = new DialogLine(lines[id]);
        lines[id].text = _builder.ToString();
        // Every formatted line is assigned to this talk's own character, whatever char_id the JSON
        // gave it, so _curCharId always ends up equal to _charId.
        lines[id].char_id = _charId;
    }
    // =============================
    // =============================
    private void ShuffleLines()
    {
        // Empties the current lists, even ones with unused indices left, before the full refill
        // below.
        if (_curFirstLinesIds.Count > 0)
        {
            _curFirstLinesIds.Clear();
        }
        if(_curSecondLinesIds.Count > 0)
        {
            _curSecondLinesIds.Clear();
        }
        if(_curThirdLinesIds.Count > 0)
        {
            _curThirdLinesIds.Clear();
        }

        for (int i = 0; i < _firstLines.lines.Length; i++)
        {
            _firstLinesIds.Add(i);
        }
        for (int i = 0; i < _secondLines.lines.Length; i++)
        {
            _secondLinesIds.Add(i);
        }
        for (int i = 0; i < _thirdLines.lines.Length; i++)
        {
            _thirdLinesIds.Add(i);
        } 

        int id = 0;
        // Each pass draws a random remaining index, moves it to the current list and removes it
        // from the pool, giving a random order of every index and leaving the pool empty.
        while (_firstLinesIds.Count > 0)
        {
            id = _firstLinesIds[Random.Range(0, _firstLinesIds.Count)];
            _curFirstLinesIds.Add(id);
            _firstLinesIds.Remove(id);
        }
        while (_secondLinesIds.Count > 0)
        {
            id = _secondLinesIds[Random.Range(0, _secondLinesIds.Count)];
            _curSecondLinesIds.Add(id);
            _secondLinesIds.Remove(id);
        }
        while (_thirdLinesIds.Count > 0)
        {
            id = _thirdLinesIds[Random.Range(0, _thirdLinesIds.Count)];
            _curThirdLinesIds.Add(id);
            _thirdLinesIds.Remove(id);
        }
    }
    // =============================
    // =============================

    // Actions ===
    // =============================
    // =============================
    public override void EndTalk()
    {
        Debug.Log("CUSTOMER END TALK");
        // Ends this character with true and restarts the idle timer, so the next remark comes
        // after a new 5 to 20 second wait.
        _endTalkCallback(_charId, true);
        SetState_Idle();
    }
    // =============================
    // =============================
    public override void PauseTalk()
    {
        // Freezes the state machine; the current remark is not resumed later, since UnpauseTalk
        // starts a new idle wait.
        _curState = State.PAUSED;
    }
    // =============================
    // =============================
    public override void UnpauseTalk()
    {
        // Restarts the idle wait instead of returning to the interrupted remark, and does so even
        // if the talk was not paused.
        SetState_Idle();
    }
    // =============================
    // =============================
    public override bool ContainsCharacter(int charId)
    {
        return charId == _charId;
    }

    public override int[] GetCharacterIds()
    {
        return new int[] { _charId };
    }
    // =============================
    // =============================
}
