/*
 * Reads model data from a native handle held by a EuclidModelAsset and exposes canvas, root joint,
 * parameter, texture and physics point queries through NativeInterface. Every query comes in two
 * forms: an instance method that reads the handle of the configuration's current asset, and a
 * static method that takes an asset directly. Both forms pass the raw handle to one private static
 * helper. GetInstance is the only way to build a body: it reuses the body cached on the
 * configuration, creates the asset from the configured file if it is missing, and resolves
 * textures once. Disposal destroys the configuration's root offset object and leaves the asset and
 * its handle alone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace live2d.Euclid.SDKUnity.Native
{

internal class EuclidBody : IDisposable
{
    /// <summary>
    /// The body and its configuration share this object. The body reads the asset, mask material
    /// and texture list from it, and writes back the cached body and the cleared rootOffset.
    /// </summary>
    internal readonly EuclidModelConfig configure;

    internal EuclidModelAsset asset { get { return configure.ModelAsset; } }

    internal IntPtr InternalBodyPtr
    {
        get
        {
            // Unity's bool conversion is false for a null or destroyed asset, so in that case the
            // queries below receive IntPtr.Zero instead of a stale handle.
            return asset ? asset.Handle : IntPtr.Zero;
        }
    }

    /// <summary>
    /// Unity overloads == null, so a destroyed mask material also counts as absent and turns
    /// clipping off.
    /// </summary>
    internal bool IsClippingEnabled { get { return (configure.MaskMaterial != null); } }

    private EuclidBody( EuclidModelConfig configure )
    {
        this.configure = configure;
    }

    private bool disposed = false;

    private void Dispose( bool disposing )
    {
        // With this guard, a second Dispose call, or the finalizer running after Dispose, does
        // nothing.
        if ( disposed ) {
            return;
        }
        disposed = true;
        // rootOffset is cleared after it is destroyed, so later code sees null rather than a
        // destroyed object. The finalizer runs on the GC thread, where the engine may not be
        // called, so only Dispose() destroys it.
        if ( disposing && configure.rootOffset != null ) {
            UnityEngine.Object.Destroy(configure.rootOffset.gameObject);
            configure.rootOffset = null;
        }
    }

    public void Dispose()
    {
        Dispose( true );
        // Dispose(true) has already done the cleanup, so the finalizer is suppressed.
        GC.SuppressFinalize( this );
    }

    /// <summary>
    /// The finalizer passes false, so it never touches rootOffset.
    /// </summary>
    ~EuclidBody()
    {
        Dispose( false );
    }

    public static EuclidBody GetInstance( EuclidModelConfig configure )
    {
        // This can be null when initialized.
        if ( configure.euclidBody != null ) {
            return configure.euclidBody;
        }
        // A destroyed asset also fails this check, so it gets rebuilt from EuclidFile. The flags
        // keep the new asset from being unloaded as unused and from being saved with the scene.
        if ( !configure.ModelAsset ) {
            configure.ModelAsset = EuclidModelAsset.CreateInstance( configure.EuclidFile );
            configure.ModelAsset.hideFlags = HideFlags.DontUnloadUnusedAsset | HideFlags.DontSave;
        }
        // An invalid asset returns null and nothing is cached. A later call skips creation because
        // the asset exists, and it checks Valid again.
        if ( !configure.ModelAsset.Valid ) {
            return null;
        }
        var euclid = new EuclidBody( configure );
        // Textures are resolved before the body is cached, so a cached body always has a
        // TextureList array.
        euclid.initializeTextureList();
        configure.euclidBody = euclid;
        return euclid;
    }

    //-////////////////////////////
    // Body methods.
    //-////////////////////////////
    private static int _getFormatVersion( IntPtr handle )
    {
        return NativeInterface.ecdGetFormatVersion( handle );
    }
    public int GetFormatVersion()
    {
        return _getFormatVersion( InternalBodyPtr );
    }
    /// <summary>
    /// The static forms read asset.Handle directly, so a null asset throws here. The instance forms
    /// go through InternalBodyPtr, which falls back to IntPtr.Zero.
    /// </summary>
    public static int GetFormatVersion( EuclidModelAsset asset )
    {
        return _getFormatVersion( asset.Handle );
    }

    private static Vector3 _getCanvasOffset( IntPtr handle )
    {
        return NativeInterface.ecdGetCanvasOffsetStatic( handle );
    }
    public Vector3 GetCanvasOffset()
    {
        return _getCanvasOffset( InternalBodyPtr );
    }
    public static Vector3 GetCanvasOffset( EuclidModelAsset asset )
    {
        return _getCanvasOffset( asset.Handle );
    }

    private static Vector2 _getCanvasSize( IntPtr handle )
    {
        return NativeInterface.ecdGetCanvasSizeStatic( handle );
    }
    public Vector2 GetCanvasSize()
    {
        return _getCanvasSize( InternalBodyPtr );
    }
    public static Vector2 GetCanvasSize( EuclidModelAsset asset )
    {
        return _getCanvasSize( asset.Handle );
    }

    private static Vector2 _getCanvasCenter( IntPtr handle )
    {
        return NativeInterface.ecdGetCanvasCenterStatic( handle );
    }
    public Vector2 GetCanvasCenter()
    {
        return _getCanvasCenter( InternalBodyPtr );
    }
    public static Vector2 GetCanvasCenter( EuclidModelAsset asset )
    {
        return _getCanvasCenter( asset.Handle );
    }

    private static float _getScale( IntPtr handle )
    {
        return NativeInterface.ecdGetCanvasScaleStatic( handle );
    }
    public float GetScale()
    {
        return _getScale( InternalBodyPtr );
    }
    public static float GetScale( EuclidModelAsset asset )
    {
        return _getScale( asset.Handle );
    }

    private static String _getRootJointName( IntPtr handle )
    {
        return NativeInterface.ecdGetCanvasRootJointNameStatic( handle );
    }
    public String GetRootJointName()
    {
        return _getRootJointName( InternalBodyPtr );
    }
    public static String GetRootJointName( EuclidModelAsset asset )
    {
        return _getRootJointName( asset.Handle );
    }

    private static NativeInterface.ecdJointAxisType_t _getRootJointAxisType( IntPtr handle )
    {
        return NativeInterface.ecdGetRootJointAxisTypeStatic( handle );
    }
    public NativeInterface.ecdJointAxisType_t GetRootJointAxisType()
    {
        return _getRootJointAxisType( InternalBodyPtr );
    }
    public static NativeInterface.ecdJointAxisType_t GetRootJointAxisType( EuclidModelAsset asset )
    {
        return _getRootJointAxisType( asset.Handle );
    }

    private static float _getRootJointRotation( IntPtr handle )
    {
        return NativeInterface.ecdGetRootJointRotationStatic( handle );
    }
    public float GetRootJointRotation()
    {
        return _getRootJointRotation( InternalBodyPtr );
    }
    public static float GetRootJointRotation( EuclidModelAsset asset )
    {
        return _getRootJointRotation( asset.Handle );
    }

    private static ParameterInfo[] _getParametersInfo( IntPtr handle )
    {
        // The capacity is set to the full native count, but the result can be shorter because
        // joint parameters are skipped.
        var numberOfParameters = NativeInterface.ecdGetParameterNumStatic( handle );
        var parametersInfo = new List<ParameterInfo>();
        parametersInfo.Capacity = numberOfParameters;

        for ( int i = 0; i < numberOfParameters; ++i ) {
            string name = NativeInterface.ecdGetParameterNameStatic( handle, i );
            // Skipped entries shift the indices of the returned array away from native indices.
            // For example, if native parameter 0 is PARAM_JOINT_X, native parameter 1 becomes
            // element 0.
            if ( name.StartsWith("PARAM_JOINT_") ) {
                // Ignore this parameter's info.
                continue;
            }
            var nativeParamInfo = NativeInterface.ecdGetParameterInfoStatic( handle, i );
            parametersInfo.Add( new ParameterInfo( name, nativeParamInfo ) );
        }
        return parametersInfo.ToArray();
    }
    public ParameterInfo[] GetParametersInfo()
    {
        return _getParametersInfo( InternalBodyPtr );
    }
    public static ParameterInfo[] GetParametersInfo( EuclidModelAsset asset )
    {
        return _getParametersInfo( asset.Handle );
    }

    /// <summary>
    /// Texture list. It isn't null, but can be a null element.
    /// </summary>
    public Texture2D[] TextureList { get; private set; }

    private static string _normalizedTextureName( string filename )
    {
        // The match ignores case, and at most one suffix is removed. "Body.PNG" becomes "Body",
        // and "a.png.png" becomes "a.png".
        if ( filename.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ) {
            return filename.Remove( filename.Length - 4 );
        }
        return filename;
    }
    private void initializeTextureList()
    {
        var numberOfTextures = NativeInterface.ecdGetTextureCountStatic( InternalBodyPtr );
        // The array is sized to the native texture count even when no textures are configured, so
        // TextureList is never null but its slots can stay null.
        TextureList = new Texture2D[numberOfTextures];
        if ( configure.TextureList == null ) {
            return;
        }
        for ( int t = 0; t < numberOfTextures; ++t ) {
            // Remove a .png extension if it exists, so the name matches the texture asset's name.
            string name = NativeInterface.ecdGetTextureNameStatic( InternalBodyPtr, t );
            name = _normalizedTextureName( name );
            // The search takes the first configured texture whose name matches exactly, with case
            // counted, and it skips null entries. When two textures share a name, the earlier one
            // wins.
            int index = Array.FindIndex(
                configure.TextureList, (Texture2D tex) => {return tex != null && tex.name == name;}
            );
            // A native texture with no configured match keeps a null slot at its native index.
            if ( index == -1 ) {
                continue;
            }
            TextureList[t] = configure.TextureList[index];
        }
    }

    private static uint _getPhysicsPointCount( IntPtr handle )
    {
        return NativeInterface.ecdGetPhysicsPointCountStatic( handle );
    }
    public uint GetPhysicsPointCount()
    {
        return _getPhysicsPointCount( InternalBodyPtr );
    }
    public static uint GetPhysicsPointCount( EuclidModelAsset asset )
    {
        return _getPhysicsPointCount( asset.Handle );
    }
    private static String _getPhysicsPointName( IntPtr handle, int i )
    {
        return NativeInterface.ecdGetPhysicsPointNameStatic( handle, i );
    }
    public String GetPhysicsPointName( int i )
    {
        return _getPhysicsPointName( InternalBodyPtr, i );
    }
    public static String GetPhysicsPointName( EuclidModelAsset asset, int i )
    {
        return _getPhysicsPointName( asset.Handle, i );
    }
    private static int _getPhysicsPointParentIndex( IntPtr handle, int i )
    {
        return NativeInterface.ecdGetPhysicsPointParentIndexStatic( handle, i );
    }
    public int GetPhysicsPointParentIndex( int i )
    {
        return _getPhysicsPointParentIndex( InternalBodyPtr, i );
    }
    public static int GetPhysicsPointParentIndex( EuclidModelAsset asset, int i )
    {
        return _getPhysicsPointParentIndex( asset.Handle, i );
    }
    private static PhysicsPointType _getPhysicsPointType( IntPtr handle, int i )
    {
        return PointTypeConverter.ToManaged( NativeInterface.ecdGetPhysicsPointTypeStatic( handle, i ) );
    }
    public PhysicsPointType GetPhysicsPointType( int i )
    {
        return _getPhysicsPointType( InternalBodyPtr, i );
    }
    public static PhysicsPointType GetPhysicsPointType( EuclidModelAsset asset, int i )
    {
        return _getPhysicsPointType( asset.Handle, i );
    }
    private static bool _getPhysicsPointIsCollider( IntPtr handle, int i )
    {
        return NativeInterface.ecdGetPhysicsPointIsColliderStatic( handle, i );
    }
    public bool GetPhysicsPointIsCollider( int i )
    {
        return _getPhysicsPointIsCollider( InternalBodyPtr, i );
    }
    public static bool GetPhysicsPointIsCollider( EuclidModelAsset asset, int i )
    {
        return _getPhysicsPointIsCollider( asset.Handle, i );
    }
    private static Vector3 _getPhysicsPointInitialPosition( IntPtr handle, int i )
    {
        // Only x is negated, and y and z pass through. A native (1, 5, -3) becomes (-1, 5, -3).
        var axis = NativeInterface.ecdGetPhysicsPointInitialPositionStatic( handle, i );
        return new Vector3 {
            x = -axis.x,
            y = axis.y,
            z = axis.z
        };
    }
    public Vector3 GetPhysicsPointInitialPosition( int i )
    {
        return _getPhysicsPointInitialPosition( InternalBodyPtr, i );
    }
    public static Vector3 GetPhysicsPointInitialPosition( EuclidModelAsset asset, int i )
    {
        return _getPhysicsPointInitialPosition( asset.Handle, i );
    }
    private static PointInfo[] _getPhysicsPointsInfo( IntPtr handle )
    {
        // The native count is an unsigned value cast to int. Each point then takes five separate
        // native calls, all using the same index i.
        int length = (int)_getPhysicsPointCount( handle );
        var points = new PointInfo[length];
        for ( int i = 0; i < length; ++i ) {
            // The position getter inverts the x axis once. For example, a native x of 2 gives -2.
            points[i] = new PointInfo{
                name = _getPhysicsPointName( handle, i ),
                parent = _getPhysicsPointParentIndex( handle, i ),
                type = _getPhysicsPointType( handle, i ),
                isCollider = _getPhysicsPointIsCollider( handle, i ),
                position = _getPhysicsPointInitialPosition( handle, i )
            };
        }
        return points;
    }
    public PointInfo[] GetPhysicsPointsInfo()
    {
        // The instance form reads through the configuration's asset, so it returns an empty array
        // only if the native count for that handle is zero.
        return _getPhysicsPointsInfo( InternalBodyPtr );
    }
    public static PointInfo[] GetPhysicsPointsInfo( EuclidModelAsset asset )
    {
        return _getPhysicsPointsInfo( asset.Handle );
    }
}

}
