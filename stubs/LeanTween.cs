// Stand-in for LeanTween: value and rotate tweens that advance with the frames, with the
// easeInOutQuad ease, onUpdate and onComplete callbacks, and cancel by object.
using System;
using System.Collections.Generic;
using UnityEngine;
using StandIn;

/// <summary>
/// Only these two eases exist here, unlike LeanTween, which offers many more tween types.
/// </summary>
public enum LeanTweenType { linear, easeInOutQuad }

public class LTDescr
{
    internal GameObject owner;
    internal float from, to, time, elapsed;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal Action<float> onUpdate;
    internal Action onComplete;
    internal Action<float> apply;

    public LTDescr setEase(LeanTweenType type) { ease = type; return this; }
    public LTDescr setOnUpdate(Action<float> action) { onUpdate = action; return this; }
    public LTDescr setOnComplete(Action action) { onComplete = action; return this; }

    internal float Eased(float t)
    {
        if (ease == LeanTweenType.easeInOutQuad) t = t < 0.5f ? 2 * t * t : 1 - (float)Math.Pow(-2 * t + 2, 2) / 2;
        return from + (to - from) * t;
    }
}

public static class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();

    static LTDescr Add(LTDescr d)
    {
        if (!Engine.tickers.Contains(Tick)) Engine.tickers.Add(Tick);
        tweens.Add(d);
        return d;
    }

    public static LTDescr value(float from, float to, float time) { return value(null, from, to, time); }
    public static LTDescr value(GameObject owner, float from, float to, float time)
    {
        return Add(new LTDescr { owner = owner, from = from, to = to, time = time });
    }

    public static LTDescr rotate(GameObject owner, Vector3 to, float time)
    {
        Quaternion start = owner.transform.rotation, end = Quaternion.Euler(to);
        var d = new LTDescr { owner = owner, from = 0, to = 1, time = time };
        d.apply = t => owner.transform.rotation = Quaternion.Slerp(start, end, t);
        return Add(d);
    }

    public static void cancel(GameObject owner) { tweens.RemoveAll(t => t.owner == owner && !ReferenceEquals(owner, null)); }

    static void Finish(LTDescr d)
    {
        tweens.Remove(d);
        d.elapsed = d.time;
        d.apply?.Invoke(d.to);
        d.onUpdate?.Invoke(d.to);
        d.onComplete?.Invoke();
    }

    static void Tick()
    {
        foreach (var d in tweens.ToArray())
        {
            if (!tweens.Contains(d)) continue;
            if (!ReferenceEquals(d.owner, null) && !d.owner) { tweens.Remove(d); continue; }
            d.elapsed += Time.deltaTime;
            // The 1e-5 s slack lets float error in the summed deltas still end a tween on its last
            // frame, where Finish passes exactly the to value.
            if (d.elapsed >= d.time - 1e-5f) { Finish(d); continue; }
            float v = d.Eased(d.elapsed / d.time);
            d.apply?.Invoke(v);
            d.onUpdate?.Invoke(v);
        }
    }

    /// <summary>Not LeanTween's: drops every tween, for a new run of the host.</summary>
    public static void Reset() { tweens.Clear(); }
}
