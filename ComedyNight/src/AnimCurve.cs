/*
 * Five animation easing choices: linear, smooth, slow start, slow end, curve.
 */
namespace Comedy_Night
{
    public enum AnimCurve
    {
        Lerp,
        Smooth,
        SlowStart,
        SlowEnd,
        Curve
    }
}
