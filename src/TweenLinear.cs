/*
 * Shape returns t unchanged; TweenValue still normalizes, clamps and inverts it.
 */
using System;

[Serializable]
public class TweenLinear : TweenBase
{
    protected override float Shape(float t)
    {
        return t;
    }
}
