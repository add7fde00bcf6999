/*
 * Unity property attribute that holds one string, given to its constructor and kept in Varname.
 */
using UnityEngine;

public class ArrayElementTitleAttribute : PropertyAttribute {
    public string Varname;

    public ArrayElementTitleAttribute(string ElementTitleVar) 
    {
        Varname = ElementTitleVar;
    }
}
