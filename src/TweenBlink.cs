using System;

/// <summary>A square wave with timeScale cycles per unit of time: on for the first half of each cycle.</summary>
[Serializable]
public class TweenBlink : TweenBase
{
    protected override float Shape(float t)
    {
        double phase = t * timeScale - Math.Floor(t * timeScale);
        return phase < 0.5 ? 1 : 0;
    }
}
