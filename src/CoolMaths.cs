/*
 * Gathers static math helpers: a weighted random pick, cubic Bezier evaluation, and 2D and 3D
 * side, angle and segment tests. GetRandomIndex and GetBezierLength reuse static scratch lists and
 * vectors between calls instead of allocating new ones.
 */
using System.Collections.Generic;
using UnityEngine;

public static class CoolMaths
{
    public const float FZero = 0f;
    public const float FOne = 1f;
    public const float FTwo = 2f;
    public const float Half = 0.5f;

    public const int Zero = 0;
    public const int One = 1;

    public static float Sqrt2 = Mathf.Sqrt(2);

    private static List<int> _ids = new List<int>(100);
    private static List<int> _mixedIds = new List<int>(100);

    /// <summary>
    /// Shuffles the indices, then walks them in shuffled order, giving each index a slice of [0,1)
    /// as wide as its probability. It returns the index whose slice contains one random draw. With
    /// probs {0.2, 0.8} and shuffled order {1, 0}, a draw of 0.5 lands in [0, 0.8) and returns 1. A
    /// zero probability gives an empty slice. If the draw falls past the sum of all probabilities,
    /// for example when they add up to less than 1, the result is 0.
    /// </summary>
    public static int GetRandomIndex(float[] probs)
    {
        _ids.Clear();
        _mixedIds.Clear();

        for (int i = 0; i < probs.Length; i++)
        {
            _ids.Add(i);
        }

        while (_ids.Count > 0)
        {
            int index = UnityEngine.Random.Range(0, _ids.Count);
            _mixedIds.Add(_ids[index]);
            _ids.RemoveAt(index);
        }

        float prob = UnityEngine.Random.Range(0f, 1f);
        float progress = 0f;

        for (int i = 0; i < probs.Length; i++)
        {
            if (prob >= progress && prob < (progress + probs[_mixedIds[i]]))
            {
                return _mixedIds[i];
            }

            progress += probs[_mixedIds[i]];
        }
        return 0;
    }

    #region Bezier

    private static Vector3 _pos_1 = Vector3.zero;
    private static Vector3 _pos_2 = Vector3.zero;
    
    /// <summary>
    /// Writes the cubic Bernstein sum into res, with weights (1-t)^3, 3(1-t)^2 t, 3(1-t) t^2 and
    /// t^3. At t = 0.5 these are 1/8, 3/8, 3/8 and 1/8. Unlike GetBezierPoint, t is not clamped.
    /// </summary>
    public static void EvaluateBezierPosition
        (float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, ref Vector3 res)
    {
        float oneMinusT = 1f - t;
        float tSq = t * t;
        float oneMinusTSq = oneMinusT * oneMinusT;
        float oneMinusTCube = oneMinusTSq * oneMinusT;
        float tCube = tSq * t;

        res.x = oneMinusTCube * p0.x;
        res.y = oneMinusTCube * p0.y;
        res.z = oneMinusTCube * p0.z;

        res.x += 3f * oneMinusTSq * t * p1.x;
        res.y += 3f * oneMinusTSq * t * p1.y;
        res.z += 3f * oneMinusTSq * t * p1.z;

        res.x += 3f * oneMinusT * tSq * p2.x;
        res.y += 3f * oneMinusT * tSq * p2.y;
        res.z += 3f * oneMinusT * tSq * p2.z;

        res.x += tCube * p3.x;
        res.y += tCube * p3.y;
        res.z += tCube * p3.z;
    }

    public static Vector3 EvaluateBezierDirection(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        Vector3 dir = GetBezierFirstDerivative(p0, p1, p2, p3, t);
        return dir.normalized;
    }

    /// <summary>
    /// Approximates length as a polyline of pointsCount-1 chords. Steps go from t=0 up to t=1 in
    /// increments of 1/(pointsCount-1). With pointsCount 4 it samples t = 0, 1/3, 2/3, 1.
    /// </summary>
    public static float GetBezierLength(int pointsCount, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
    {
        float length = 0f;
        for (int i = 0; i < pointsCount - 1; i++)
        {
            EvaluateBezierPosition((float)i / (float)(pointsCount - 1), p0, p1, p2, p3, ref _pos_1);
            EvaluateBezierPosition((float)(i + 1) / (float)(pointsCount - 1), p0, p1, p2, p3, ref _pos_2);

            length += Vector3.Distance(_pos_1, _pos_2);
        }
        return length;
    }

    public static Vector3 GetBezierPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        t = Mathf.Clamp01(t);
        float oneMinusT = 1f - t;
        return
            oneMinusT * oneMinusT * oneMinusT * p0 +
            3f * oneMinusT * oneMinusT * t * p1 +
            3f * oneMinusT * t * t * p2 +
            t * t * t * p3;
    }

    /// <summary>
    /// Derivative of the cubic. At t = 0 it equals 3(p1-p0), and at t = 1 it equals 3(p3-p2).
    /// </summary>
    public static Vector3 GetBezierFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        t = Mathf.Clamp01(t);
        float oneMinusT = 1f - t;
        return
            3f * oneMinusT * oneMinusT * (p1 - p0) +
            6f * oneMinusT * t * (p2 - p1) +
            3f * t * t * (p3 - p2);
    }

    /// <summary>
    /// If the derivative is the zero vector, for example when all four points coincide, normalized
    /// returns zero.
    /// </summary>
    public static Vector3 GetBezierDirection(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        Vector3 dir = GetBezierFirstDerivative(p0, p1, p2, p3, t);
        return dir.normalized;
    }

    #endregion

    // -- Other useful methods --

    public static bool FlipCoin()
    {
        // The integer Range excludes its max, so this yields 0 or 1 with equal odds.
        return UnityEngine.Random.Range(0, 2) == 1;
    }

    /// <summary>
    /// Takes degrees, so 90 gives roughly (0, 1).
    /// </summary>
    public static Vector2 Vector2FromAngle(float a)
    {
        a *= Mathf.Deg2Rad;
        return new Vector2(Mathf.Cos(a), Mathf.Sin(a));
    }

    /// <summary>
    /// Sign of the 2D cross product of (b-a) and (c-a). For a (0,0), b (1,0) and c (0,1) it is 1,
    /// so the result is true. A collinear c gives false.
    /// </summary>
    public static bool IsToTheLeft(Vector2 a, Vector2 b, Vector2 c)
    {
        return ((b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x)) > 0;
    }

    /// <summary>
    /// Returns 1, -1 or 0. For fwd (0,0,1), targetDir (1,0,0) and up (0,1,0), the cross product is
    /// (0,1,0), the dot is 1, and the result is 1.
    /// </summary>
    public static float AngleDir(Vector3 fwd, Vector3 targetDir, Vector3 up)
    {
        Vector3 perp = Vector3.Cross(fwd, targetDir);
        float dir = Vector3.Dot(perp, up);

        if (dir > 0f)
        {
            return 1f;
        }
        else if (dir < 0f)
        {
            return -1f;
        }
        else
        {
            return 0f;
        }
    }

    public static bool AreLineSegmentsIntersectingDotProduct(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4)
    {
        bool result = false;

        // Both segments must straddle each other's line. The tests are strict, so touching
        // endpoints or collinear overlap return false.
        if (IsPointsOnDifferentSides(p1, p2, p3, p4) && IsPointsOnDifferentSides(p3, p4, p1, p2)) 
        {
            result = true;
        }

        return result;
    }

    /// <summary>
    /// Comparison for sorting points around center; -1 puts a first. Points with x at or right of
    /// center come before those left of it, and within a side the order runs clockwise with y up.
    /// For center (0,0), (0,1) comes before (1,0). Points on one ray are sorted farther first.
    /// </summary>
    public static int CheckClockwise(Vector2 a, Vector2 b, Vector2 center)
    {
        if (a.x - center.x >= 0 && b.x - center.x < 0)
            return -1;
        if (a.x - center.x < 0 && b.x - center.x >= 0)
            return 1;
        if (a.x - center.x == 0 && b.x - center.x == 0)
        {
            if (a.y - center.y >= 0 || b.y - center.y >= 0)
                return a.y > b.y ? -1 : 1;
            return b.y > a.y ? -1 : 1;
        }

        // compute the cross product of vectors (center -> a) x (center -> b)
        float det = (a.x - center.x) * (b.y - center.y) - (b.x - center.x) * (a.y - center.y);
        if (det < 0)
            return -1;
        if (det > 0)
            return 1;

        // points a and b are on the same line from the center
        // check which point is closer to the center
        float d1 = (a.x - center.x) * (a.x - center.x) + (a.y - center.y) * (a.y - center.y);
        float d2 = (b.x - center.x) * (b.x - center.x) + (b.y - center.y) * (b.y - center.y);
        return d1 > d2 ? -1 : 1;
    }

    private static bool IsPointsOnDifferentSides(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4)
    {
        bool result = false;

        Vector3 edgeVector = p2 - p1;
        // For an edge with y = 0, (-z, y, x) is perpendicular to it within the XZ plane, since
        // -z·x + x·z = 0.
        Vector3 normVector = new Vector3(-edgeVector.z, edgeVector.y, edgeVector.x);

        float p3Dot = Vector3.Dot(normVector, p3 - p1);
        float p4Dot = Vector3.Dot(normVector, p4 - p1);

        if (p3Dot * p4Dot < 0)
        {
            result = true;
        }

        return result;
    }

    /// <summary>
    /// Get the angle of a vector around an axis
    /// </summary>
    public static float AngleOffAroundAxis(Vector3 v, Vector3 forward, Vector3 axis, bool clockwise = false)
    {
        Vector3 right;
        if (clockwise)
        {
            right = Vector3.Cross(forward, axis);
            forward = Vector3.Cross(axis, right);
        }
        else
        {
            right = Vector3.Cross(axis, forward);
            forward = Vector3.Cross(right, axis);
        }
        // Builds right and forward perpendicular to axis and returns the signed angle in degrees.
        // With axis up, forward (0,0,1) and v (1,0,0), the result is 90; with clockwise true it is
        // -90.
        return Mathf.Atan2(Vector3.Dot(v, right), Vector3.Dot(v, forward)) * Mathf.Rad2Deg;
    }
}
