/*
 * Holds one color as hue, saturation and value, each a float.
 */
using System;
using UnityEngine;

public struct ColorHSV
{
    public Single Hue;
    public Single Saturation;
    public Single Value;
}
