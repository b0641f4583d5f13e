using System;
using UnityEngine.Profiling;

namespace live2d.Euclid.SDKUnity.Profiler
{
	using Profiler = UnityEngine.Profiling.Profiler;

  /// <summary>
  /// Model profiler.
  /// </summary>
	[UnityEngine.AddComponentMenu ("")]
  public class ModelProfiler : UnityEngine.MonoBehaviour,
      System.Collections.IEnumerable,
      System.Collections.Generic.IEnumerable<ModelProfiler.ModelStat>
	{
    #region Struct definitions

    /// <summary>
    /// Model statistics.
    /// </summary>
		public struct ModelStat
    {
      /// <summary>
      /// The backend.
      /// </summary>
      public EuclidModelBackend backend;

      /// <summary>
      /// The update time.
      /// </summary>
      public TimeSpan update;

      /// <summary>
      /// The render time.
      /// </summary>
      public TimeSpan render;

      internal ModelStat (EuclidModelBackend backend)
      {
        this.backend = backend;
        this.update = TimeSpan.Zero;
        this.render = TimeSpan.Zero;
      }

      /// <summary>
      /// Reset is unsafe when called through a copy; only the copy would change.
      /// </summary>
      internal void Reset (EuclidModelBackend backend)
      {
        this.backend = backend;
        this.update = TimeSpan.Zero;
        this.render = TimeSpan.Zero;
      }

      internal void Collect ()
      {
        // Throws if the backend's native model has been destroyed.
        this.update = this.backend.eModelNative.cpuTimeOnUpdate;
        this.render = this.backend.eModelNative.cpuTimeOnRender;
      }
    }

    #endregion
    /// <summary>
    /// The watch list.
    /// </summary>
		System.Collections.Generic.List<ModelStat> watchList;

    #region Enumeration

    /// <summary>
    /// Gets the enumerator.
    /// </summary>
    /// <returns>The enumerator.</returns>
    public System.Collections.Generic.IEnumerator<ModelStat> GetEnumerator()
    {
      return this.watchList.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return this.watchList.GetEnumerator();
    }

    /// <summary>
    /// Gets the <see cref="live2d.Euclid.SDKUnity.Profiler.ModelProfiler"/> with the specified i.
    /// </summary>
    /// <param name="i">The index.</param>
    public ModelStat this [int i]
    {
      get
      {
        return this.watchList[i];
      }
    }

    /// <summary>
    /// Gets the number of watch target models.
    /// </summary>
    public int Count
    {
      get
      {
        return this.watchList.Count;
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Start this instance.
    /// </summary>
    public virtual void Start ()
    {
      // The list exists only after Start runs; calling Add, Count or Collect earlier throws.
      this.watchList = new System.Collections.Generic.List<ModelStat> ();
    }

    /// <summary>
    /// Add the specified backend.
    /// </summary>
    /// <param name="backend">Backend.</param>
    public void Add (EuclidModelBackend backend)
    {
      if (backend == null) {
        return;
      }
      this.watchList.Add (new ModelStat (backend));
    }

    /// <summary>
    /// Remove the specified backend.
    /// </summary>
    /// <param name="backend">Backend.</param>
    public void Remove (EuclidModelBackend backend)
    {
      // Matches by reference, removing every entry for that backend.
      this.watchList.RemoveAll (s => s.backend == backend);
    }

    /// <summary>
    /// Collects the statistics.
    /// </summary>
    public void Collect ()
    {
      for (int i = 0; i < this.Count; ++i) {
        var stat = this.watchList[i];
        stat.Collect();
        // ModelStat is a struct, so the updated copy must be written back or the change is lost.
        this.watchList[i] = stat; // NOTE: `stat` is a local variable, not a `ref` object!!
      }
    }

    #endregion
	}
}
