/*
 * Defines the serializable dialog model: a DialogData holds Dialogs, and each Dialog holds
 * DialogLines carrying speaker, pose, gaze, emotion, pause, whisper and sound fields. The copy
 * constructors duplicate a Dialog together with its lines, so the copy can be edited without
 * changing the source.
 */
using System;
using System.Collections.Generic;

[System.Serializable]
public class DialogData
{
    public List<Dialog> dialogs;
}

[System.Serializable]
public class Dialog
{
    public int id;
    public List<DialogLine> lines;

    /// <summary>
    /// NonSerialized, so JsonUtility neither reads nor writes it; the copy constructor carries it
    /// over.
    /// </summary>
    [NonSerialized]
    public int char_id;

    public int type_id = -1;


    public Dialog(int _id, List<DialogLine> _lines)
    {
        id = _id;
        lines = _lines;
    }

    // copy constructor
    public Dialog(Dialog d)
    {
        id = d.id;
        char_id = d.char_id;
        type_id = d.type_id;
        // Each line goes through DialogLine's copy constructor, so the copy and the original share
        // no line objects and no PauseIds lists.
        lines = new List<DialogLine>(d.lines.Count);
        DialogLine line;
        for (int i =0; i < d.lines.Count; i++)
        {
            line = new DialogLine(d.lines[i]);
            lines.Add(line);
        }
    }
}

[System.Serializable]
public class DialogLine
{
    private const int _processedTextCapacity = 10;


    public int line_id;
    public int char_id;
    public string text;
    public int pose_id;
    public int look_at_id;
    public int emo_id;

    public List<int> PauseIds;

    public bool IsWhisper;
    
    public string Text_Old;

    public bool IsRegenerative;

    public string CustomName, CustomPronouns;

    public SFX SFX = SFX.NONE;


    public DialogLine()
    {
        PauseIds                    = new List<int>(_processedTextCapacity);
    }

    public DialogLine(int _id, string _text)
    {
        PauseIds = new List<int>(_processedTextCapacity);

        this.line_id        = _id;
        // Fixed defaults for this constructor: speaker 1000, look_at_id -2, pose and emotion 0.
        this.char_id        = 1000;
        this.text           = _text;

        this.look_at_id = -2;
        this.pose_id    = 0;
        this.emo_id     = 0;
    }

    public DialogLine(int _id, int _char_id, string _text, int _look_at_id, int _pose_id, int _emo_id)
    {
        PauseIds = new List<int>(_processedTextCapacity);

        this.line_id        = _id;
        this.char_id        = _char_id;
        this.text           = _text;

        this.look_at_id = _look_at_id;
        this.pose_id    = _pose_id;
        this.emo_id     = _emo_id;
    }

    // copy constructor
    public DialogLine(DialogLine line)
    {
        // PauseIds is copied item by item. The strings are shared, which cannot affect the
        // original because strings are immutable.
        PauseIds                = new List<int>(_processedTextCapacity);
        for (int i = 0; i < line.PauseIds.Count; i++)
        {
            PauseIds.Add(line.PauseIds[i]);
        }

        line_id = line.line_id;
        char_id = line.char_id;
        text    = line.text;
        look_at_id = line.look_at_id;
        pose_id = line.pose_id;
        emo_id  = line.emo_id;
        IsWhisper = line.IsWhisper;
        SFX = line.SFX;
        CustomName = line.CustomName;
        CustomPronouns = line.CustomPronouns;
        IsRegenerative = line.IsRegenerative;
        Text_Old = line.Text_Old;
    }
}

/// <summary>
/// JsonUtility cannot parse a top-level JSON array, so an array of lines is wrapped in this object.
/// </summary>
[System.Serializable]
public class DialogLineArray
{
    public DialogLine[] lines;
}
