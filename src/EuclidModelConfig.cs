/*
 * Serializable settings for one model: source asset, joints, head axis and rotation, distance
 * mapping, textures, materials for normal, masked and composite drawing, and mask texture options.
 * Some internal fields are not exposed to the inspector and are filled at runtime by
 * EuclidModelBackend: rootRotation, EuclidMeshScale, rootOffset, CenterPosition and the angle
 * parameter IDs. Backends share one instance, so a non-null rootOffset marks these fields as
 * already filled.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using live2d.Euclid.SDKUnity.Native;
using EuclidBody = live2d.Euclid.SDKUnity.Native.EuclidBody;

namespace live2d.Euclid {
	[Serializable]
	public class EuclidModelConfig {
		// Constant
		public EuclidModelAsset ModelAsset;
		public TextAsset EuclidFile;

		// Instance data
		internal EuclidBody euclidBody;

		// parameter
		[SerializeField, FormerlySerializedAs("BodyModel")] internal Transform bodyModel;
		/// <summary>
		/// Lets data serialized under the names BodyModel and RootJoint load into these fields.
		/// </summary>
		[SerializeField, FormerlySerializedAs("RootJoint")] internal Transform rootJoint;
		public Transform BodyModel { get { return this.bodyModel; } }
		public Transform RootJoint { get { return this.rootJoint; } }

		/// <summary>
		/// Picks the base axis rotation in UpdateRootRotation; HeadRotation is degrees about y,
		/// applied negated.
		/// </summary>
		[SerializeField] internal HeadJointAxisType HeadJointAxis;
		[SerializeField] internal float HeadRotation;
		internal Quaternion rootRotation = Quaternion.identity;
		/// <summary>
		/// By default the mapping is linear from 0 to 1.
		/// </summary>
		[SerializeField] internal DistanceMap DistanceMapping = new DistanceMap () {
			method=DistanceMap.Method.Linear, lowerBound=0f, upperBound=1f
		};

		/// <summary>
		/// Defaults only; InitCommonData overwrites both with literal IDs.
		/// </summary>
		internal string ID_PARAM_ANGLE_X = ParameterId.ParamJointX.getString();
		internal string ID_PARAM_ANGLE_Y = ParameterId.ParamJointY.getString();
		/// <summary>
		/// Stays 1 until InitCommonData sets it to the body scale divided by the smaller canvas
		/// side.
		/// </summary>
		internal float EuclidMeshScale = 1;
		internal Transform rootOffset;
		internal Vector3 CenterPosition;

		// Texture
		public Texture2D[] TextureList;

		// no clipping, no processing
		public Material ModelNormalMaterial;
		public Material ModelAdditiveMaterial;	
		public Material ModelMultiplyMaterial;

		// clipping
		public Material ModelMaskedNormalMaterial;	
		public Material ModelMaskedAdditiveMaterial;	
		public Material ModelMaskedMultiplyMaterial;
		public Material MaskMaterial;
		
		// composite (mask, normal, additive, multiply)
		public Material SSBaseMaterial;
		public Material SSMaskMaterial;
		public Material ModelSSMaskedNormalMaterial;	
		public Material ModelSSMaskedAdditiveMaterial;	
		public Material ModelSSMaskedMultiplyMaterial;
		[SerializeField] internal RenderTextureFormat MaskTextureFormat;

		[SerializeField] internal int MaskTextureSize = 2048;
		[SerializeField] internal int MaskDivider = 2;	
		[SerializeField] internal bool UseThread = false;
		[SerializeField] internal bool MeshDoubleBuffering = false;


		#region private
		[Serializable]
		internal struct DistanceMap {
			public enum Method {
				Linear,
				Square
			}
			public Method method;
			public float lowerBound;
			public float upperBound;
		}

		internal enum HeadJointAxisType {
			/// <summary>
			/// Unity serializes enum fields by their integer value, so reordering these members
			/// changes the meaning of saved configs.
			/// </summary>
			X_up,
			Y_up,
			Z_up,

			X_down,
			Y_down,
			Z_down
		}
		#endregion
	}
}
