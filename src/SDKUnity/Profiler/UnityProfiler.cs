/*
 * Empty profiling hooks. Methods marked Conditional are removed together with their call sites,
 * argument evaluation included, unless a listed symbol is defined; when kept, they still do
 * nothing. ToTimeSpan is not conditional and always returns zero.
 */
using System;
using System.Diagnostics;

namespace live2d.Euclid.SDKUnity.Profiler
{
  [DebuggerStepThrough]
  [DebuggerNonUserCode]
  internal static class UnityProfiler
  {
    [Conditional ("UNITY_EDITOR")]
    public static void BeginSample (string name, UnityEngine.Object obj) {}

    [Conditional ("UNITY_EDITOR")]
    public static void EndSample () {}

    [Conditional ("UNITY_EDITOR")]
    public static void BeginSample (this UnityEngine.Rendering.CommandBuffer buffer, string name)  {}

    [Conditional ("UNITY_EDITOR")]
    public static void EndSample (this UnityEngine.Rendering.CommandBuffer buffer, string name) {}

    /// <summary>
    /// With two Conditional attributes, calls are kept if either symbol is defined.
    /// </summary>
    [Conditional ("UNITY_EDITOR")]
    [Conditional ("UNITY_2017_3_OR_NEWER")]
    public static void BeginThreadProfiling (string threadName) {}

    [Conditional ("UNITY_EDITOR")]
    [Conditional ("UNITY_2017_3_OR_NEWER")]
    public static void EndThreadProfiling () {}

    [Conditional ("UNITY_EDITOR")]
    public static void BeginThreadedSample (this UnityEngine.Profiling.CustomSampler sampler, bool threading) {}

    [Conditional ("UNITY_EDITOR")]
    public static void EndThreadedSample (this UnityEngine.Profiling.CustomSampler sampler, bool threading) {}

    /// <summary>
    /// Has no Conditional attribute, since it returns a value, so every call compiles and yields
    /// TimeSpan.Zero.
    /// </summary>
    public static TimeSpan ToTimeSpan (this UnityEngine.Profiling.Recorder recorder) { return TimeSpan.Zero; }
  }
}
