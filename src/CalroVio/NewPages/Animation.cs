/*
 * A fluent builder for a time-driven animation: the With methods store callbacks, a duration, an
 * easing function and bounds, and each returns the same instance so the calls can be chained. Play
 * runs the begin action, then about every millisecond turns elapsed time into a 0..1 fraction,
 * optionally eases it, interpolates between the bounds and passes the value to the callback. It
 * ends with either the finish action or one last callback at the end value. A callback must be set
 * before Play is called.
 */
using System;
using System.Threading.Tasks;

namespace CalroVio.NewPages;

public class Animation
{
    private Action? _beginAction;
    private Action? _finishAction;
    private Action<double>? _callbackAction;
    private TimeSpan _duration;
    private Func<double, double>? _easing;
    private double _startValue;
    /// <summary>
    /// The default bounds of 0 to 1 pass the eased fraction straight to the callback.
    /// </summary>
    private double _endValue = 1.0;

    public Animation WithBegin(Action action)
    {
        _beginAction = action;
        return this;
    }

    public Animation WithFinish(Action action)
    {
        _finishAction = action;
        return this;
    }

    public Animation WithCallback(Action<double> action)
    {
        _callbackAction = action;
        return this;
    }

    public Animation WithDuration(int durationMs)
    {
        _duration = TimeSpan.FromMilliseconds(durationMs);
        return this;
    }

    public Animation WithDuration(TimeSpan duration)
    {
        _duration = duration;
        return this;
    }

    public Animation WithEasing(Func<double, double> easing)
    {
        _easing = easing;
        return this;
    }

    public Animation WithBounds(double start, double end)
    {
        _startValue = start;
        _endValue = end;
        return this;
    }

    public async void Play()
    {
        if (_beginAction != null)
        {
            _beginAction();
            // Waits about a millisecond after the begin action before timing starts.
            await Task.Delay(TimeSpan.FromMilliseconds(1));
        }

        var startTime = DateTime.UtcNow;
        while (true)
        {
            var timePassed = DateTime.UtcNow - startTime;
            if (timePassed >= _duration) break;

            // Dividing two TimeSpans gives a double fraction; 250 ms elapsed of a 1000 ms duration
            // gives 0.25.
            var step = timePassed / _duration;
            if (double.IsNaN(step)) break;

            if (_easing != null) step = _easing(step);

            // With bounds 10..30 and a step of 0.25, the value is 10 + 20 * 0.25 = 15.
            var value = _startValue + (_endValue - _startValue) * step;

            _callbackAction!(value);

            await Task.Delay(TimeSpan.FromMilliseconds(1));
        }

        // When a finish action is set, no callback is made at the end value, so the last value
        // delivered can fall short of _endValue.
        if (_finishAction == null)
        {
            _callbackAction!(_endValue);
        }
        else
        {
            _finishAction();
        }
    }

    // Normalized easing functions
    public static double EaseOutElastic(double x)
    {
        // Inputs outside 0..1 are clamped to the end values.
        if (x < 0) return 0;
        if (x > 1) return 1;
        // At x = 0 the sine term is -1, which gives 0; the decaying power of two then makes the
        // curve swing around 1 with shrinking overshoots.
        return Math.Pow(2, -10 * x) * Math.Sin((x * 10 - 0.75) * (2 * Math.PI / 3)) + 1;
    }

    public static double EaseInOutCubic(double x)
    {
        // Both halves meet at x = 0.5, where 4 * 0.125 and 1 - 1/2 both equal 0.5.
        return x < 0.5 ? 4 * x * x * x : 1 - Math.Pow(-2 * x + 2, 3) / 2;
    }

    public static double EaseInOutQuad(double x)
    {
        return x < 0.5 ? 2 * x * x : 1 - Math.Pow(-2 * x + 2, 2) / 2;
    }

    public static double EaseOutBack(double x)
    {
        // Maps 0 to 1 - 2.70158 + 1.70158 = 0 and 1 to 1, and rises above 1 in between before
        // settling.
        return 1 + 2.70158 * Math.Pow(x - 1, 3) + 1.70158 * Math.Pow(x - 1, 2);
    }
}
