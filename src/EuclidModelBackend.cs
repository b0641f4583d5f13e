/*
 * Connects one model configuration to a native model and a hidden anchor object in the scene.
 * Initialize creates the anchor under the given parent and loads the native model. It then fills
 * the shared configuration data once, adds a mask renderer if the body uses clipping, and finally
 * sets up the native context with the anchor and camera. Each frame the camera backend calls
 * UpdateRootRotation, UpdateAnchorPosition and Rendering; Rendering writes the two angle
 * parameters, applies overrides from ParameterRoot and PhysicsPointRoot, updates and draws. Close
 * removes only scene objects, while Destroy also disposes the native model.
 */
using System;
using UnityEngine;
using live2d.Euclid.SDKUnity;
using live2d.Euclid.SDKUnity.Native;
using live2d.Euclid.SDKUnity.Graphics;
using live2d.Euclid.Extension.Vector;
using live2d.Euclid.Extension.Quaternion;

/**************************************************************************/

namespace live2d.Euclid {
	public class EuclidModelBackend {
		/// <summary>
		/// The config is shared by reference; InitCommonData and SetupRootOffset write into it, and
		/// only the first backend to initialize with a given config fills those fields.
		/// </summary>
		internal readonly EuclidModelConfig configure;
		GameObject anchor;
		readonly Transform parent;

		internal EuclidModelNative eModelNative;
		MaskRenderer _maskRenderer;

		internal Transform transform { get { return anchor.transform; } }
		internal bool enabled { get { return anchor.activeInHierarchy; } }

		public EuclidModelBackend (EuclidModelConfig configure, Transform transform) {
			this.configure = configure;
			this.parent = transform;
		}

		public void Initialize (Transform cameraXfrm, bool isRight) {
			this.anchor = new GameObject("Euclid Model Backend", typeof(UnityEngine.Rendering.SortingGroup));
			// These flags stay only if loading fails; on success CreateModel replaces them with
			// flags that leave the anchor visible in the hierarchy.
			this.anchor.hideFlags = HideFlags.HideAndDontSave;

			// For RenderOrderAccessor
			this.anchor.transform.parent = this.parent;

			// On failure the anchor is kept but made inactive, so the camera skips this backend as
			// it skips any inactive anchor.
			if (this.CreateModel () == false) {    // load Euclid Model
				Debug.LogError("[Live2D Euclid] Failed to load model.");
				this.anchor.SetActive(false);
				return;
			}

			// Needs the body that CreateModel just loaded, and runs before the context is
			// initialized.
			this.InitCommonData(this.eModelNative.body);

			// mask renderer
			if (this.eModelNative.body.IsClippingEnabled) {
				var go = new GameObject("__euclidMaskRenderer", typeof(MaskRenderer));
				go.hideFlags = HideFlags.DontSaveInEditor | HideFlags.NotEditable | HideFlags.DontSaveInBuild;
				go.transform.parent = this.transform;
				this._maskRenderer = go.GetComponent<MaskRenderer>();
			}

			this.eModelNative.InitContext(this.transform, cameraXfrm, isRight); // Initialize After

			if (this._maskRenderer != null) {
				this._maskRenderer.Initialize (this.eModelNative);
			}
		}

    /// <summary>
    /// Destroy is deferred while playing, and DestroyImmediate is used in edit mode; Unity's
    /// equality treats an already destroyed object as null, so it is skipped.
    /// </summary>
    private static void Purge (UnityEngine.Object obj) {
      if (obj == null) {
        return;
      }

      if (Application.isPlaying) {
        UnityEngine.Object.Destroy(obj);
      } else {
        UnityEngine.Object.DestroyImmediate(obj);
      }
    }

		public void Close () {
      Purge (this.anchor);
			this.anchor = null;

			if (this._maskRenderer != null) {
        Purge (this._maskRenderer.gameObject);
				this._maskRenderer = null;
			}
		}

		/// <summary>
		/// Scene objects are removed first, then the native model is disposed and cleared so the
		/// finalizer won't dispose it again.
		/// </summary>
		public void Destroy () {
			this.Close();

			if (this.eModelNative != null) {
				this.eModelNative.Dispose ();
				this.eModelNative = null;
			}
		}

		/// <summary>
		/// The finalizer runs on the GC thread, where Unity object calls are not allowed, so it
		/// releases only the native model and leaves the scene objects to Close.
		/// </summary>
		~EuclidModelBackend () {
			if (this.eModelNative != null) {
				this.eModelNative.Dispose ();
			}
		}

		// Rendering
		public void Rendering (float angleX, float angleY) {
			// The angles are written first, so a ParameterObject under ParameterRoot with the same
			// name overrides them.
			this.eModelNative.SetParameterValue (this.configure.ID_PARAM_ANGLE_X, angleX);		
			this.eModelNative.SetParameterValue (this.configure.ID_PARAM_ANGLE_Y, angleY);

			// Searches the parent and its active descendants, the anchor included.
			var parameterRoot = this.transform.parent.GetComponentInChildren<ParameterRoot> ();
			if(parameterRoot!=null){
				parameterRoot.GatherParameters(this.eModelNative);
			}

			var physicsRoot = this.transform.parent.GetComponentInChildren<PhysicsPointRoot>();
			if (physicsRoot != null) {
				physicsRoot.OverridePhysicsPointRotation (this.eModelNative);
			}

			// Update runs after all parameter and physics overrides so they apply this frame, and
			// the mask renderer renders after Draw.
			this.eModelNative.Update ();
			this.eModelNative.Draw ();

			if(this._maskRenderer != null){
				this._maskRenderer.Render();
			}
		}

		public void ResetPhysicsState () {
			// Returns silently before a native model exists.
			if (this.eModelNative == null) return;

			this.eModelNative.ResetPhysicsState ();
		}

		// private methods
		bool CreateModel () {
			// The native model is created only once, so Initialize after Close reuses it.
			if (this.eModelNative == null) {
				EuclidBody body = SDKUnity.Native.EuclidBody.GetInstance(configure);

				if (body == null) {
					return false;
				}

				this.eModelNative = new EuclidModelNative (configure);
        this.eModelNative.SetBody(body);
			}

			this.anchor.hideFlags = HideFlags.DontSaveInEditor | HideFlags.NotEditable | HideFlags.DontSaveInBuild;

			return true;
		}

		void InitCommonData (EuclidBody body) {
			// rootOffset is set by SetupRootOffset in this same call, so it marks the shared
			// config as filled.
			if (this.configure.rootOffset != null)  // already initialize data
				return;

			this.UpdateRootRotation ();
			this.SetupRootOffset (body);

			var canvasSize = body.GetCanvasSize ();
			var canvasMinSize = Mathf.Min (canvasSize.x, canvasSize.y);
			// Example: a 1024 by 2048 canvas gives a smaller side of 1024, so the mesh scale is
			// the body scale divided by 1024.
			this.configure.EuclidMeshScale = body.GetScale () / canvasMinSize;

			// These literals replace the defaults the config got from ParameterId.
			this.configure.ID_PARAM_ANGLE_X = "PARAM_JOINT_X";
			this.configure.ID_PARAM_ANGLE_Y = "PARAM_JOINT_Y";
		}

		public Transform GetRootJoint () {
			// Without a configured joint, the parent transform stands in for it.
			return this.configure.rootJoint == null ? this.transform.parent : this.configure.rootJoint;
		}

		// position where root is
		void SetupRootOffset (EuclidBody body) {
			var gameobj = new GameObject ("RootOffset");
			gameobj.hideFlags = HideFlags.HideAndDontSave;
			this.configure.rootOffset = gameobj.transform;

			Vector3 offset = configure.rootRotation.ConvertLR() * body.GetCanvasOffset ();
			offset = offset.ConvertLR ();
			// With worldPositionStays false, the local position set next is in the joint's space,
			// scaled by the anchor's lossy scale.
			this.configure.rootOffset.SetParent (this.GetRootJoint (), false);
			this.configure.rootOffset.localPosition = Vector3.Scale (offset, this.transform.lossyScale);

			this.configure.CenterPosition = body.GetCanvasCenter ();
		}

		// UpdateAnchorPosition
		internal void UpdateAnchorPosition () {
			// The local scale is chosen so the anchor's world scale matches rootOffset's: with
			// rootOffset at lossy scale 2 and an unrotated parent at 4, the local scale is 0.5.
			// Without a parent, rootOffset's lossy scale is used directly.
			Vector3 parentScale = Vector3.one;
			if (this.transform.parent != null) {
				var lossyScale = this.transform.parent.lossyScale;
				parentScale = new Vector3 () {
					x = 1f / lossyScale.x,
					y = 1f / lossyScale.y,
					z = 1f / lossyScale.z
				};
			}

			this.transform.localScale = Vector3.Scale (this.configure.rootOffset.lossyScale, parentScale);
			this.transform.position = this.configure.rootOffset.position;
		}

		// UpdateRootRotation
		internal void UpdateRootRotation () {
			Quaternion axisRotation = Quaternion.identity;	// root up = z
			// Y_up has no case, so it keeps the identity rotation.
			switch (this.configure.HeadJointAxis) {
				case EuclidModelConfig.HeadJointAxisType.X_up:
					axisRotation = Quaternion.Euler (-90, 90, 0);
					break;
				case EuclidModelConfig.HeadJointAxisType.Z_up:
					axisRotation = Quaternion.Euler (-90, 180, 0);
					break;
				case EuclidModelConfig.HeadJointAxisType.X_down:
					axisRotation = Quaternion.Euler (-90, 0, -90);
					break;
				case EuclidModelConfig.HeadJointAxisType.Y_down:
					axisRotation = Quaternion.Euler (0, 0, 180);
					break;
				case EuclidModelConfig.HeadJointAxisType.Z_down:
					axisRotation = Quaternion.Euler (-90, 0, 0);
					break;
			}
			// Example: HeadRotation 30 with Y_up gives a rotation of -30 degrees about y.
			configure.rootRotation = axisRotation * Quaternion.Euler (0, -configure.HeadRotation, 0);	// cancel rot
		}

		internal Vector3 AdjustEulerAngle (Vector3 value) {
			return this.eModelNative.AdjustEulerAngle(value);
		}

		// Getter and Setter

		/// <summary>
		/// Get the parameter value.
		/// </summary>
		/// <returns>The parameter value.</returns>
		/// <param name="parameterName">Parameter name.</param>
		public float getParameterValue(string parameterName) {
			return eModelNative.GetParameterValue(parameterName);
		}

		float getParameterValue(ParameterId parameterId) {
			return eModelNative.GetParameterValue(parameterId.getString());
		}

		/// <summary>
		/// Set the parameter value.
		/// </summary>
		/// <param name="parameterName">Parameter name.</param>
		/// <param name="value">Value.</param>
		public void setParameterValue(string parameterName, float value) {
			// Returns silently until Initialize has created the native model.
			if (this.eModelNative == null) return;

			this.eModelNative.SetParameterValue(parameterName, value);
		}

		/// <summary>
		/// Gets the parameters info.
		/// </summary>
		/// <returns>The parameters info.</returns>
		public static ParameterInfo[] GetParametersInfo (EuclidModelConfig config)
		{
			// If the model was already loaded and its handle is accessible.
			if (config.euclidBody != null)
				return config.euclidBody.GetParametersInfo ();
			// If the model asset instance is already created.
			if (config.ModelAsset != null)
				return EuclidBody.GetParametersInfo (config.ModelAsset);
			// In all other cases...
			var asset = EuclidModelAsset.CreateInstance (config.EuclidFile);
			var retval = EuclidBody.GetParametersInfo (asset);
			// Destroying the temporary asset runs its OnDisable, which releases the native body
			// created only for this query.
			UnityEngine.Object.DestroyImmediate (asset);
			return retval;
		}


	}
}
