using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using UnityEngine;

#pragma warning disable 649
#pragma warning disable 414
#pragma warning disable 169

namespace live2d.Euclid.SDKUnity.Native {
	/// <summary>
	/// Every P/Invoke in this class targets one native library; the attributes keep the debugger
	/// from stepping into these thin wrappers.
	/// </summary>
	[DebuggerNonUserCode, DebuggerStepThrough]
	internal static class NativeInterface {
		/// <summary>
		/// Library name without extension, so the platform loader supplies its own prefix and
		/// suffix; renaming the native binary breaks every entry point here at first call.
		/// </summary>
		const string import = "EuclidSDKNative";

		/// <summary>
		/// Native bool is one byte, so the return is marshalled as U1; the default four-byte Win32
		/// BOOL would read stray bytes as true.
		/// </summary>
		[DllImport(import)]
		[return: MarshalAs(UnmanagedType.U1)]
		internal static extern bool ecdSupportedFormatVersion(
				byte[] buffer,
				int length);
		
		/// <summary>
		/// Pointer overload for callers holding pinned or stack memory; it reaches the same native
		/// entry as the array form.
		/// </summary>
		[DllImport(import)]
		[return: MarshalAs(UnmanagedType.U1)]
		internal static extern unsafe bool ecdSupportedFormatVersion(
              byte* buffer,
              int length);


		/// <summary>
		/// Passes the whole array length, so the buffer must hold exactly the file contents; a null
		/// array throws before any native call.
		/// </summary>
		internal static bool ecdSupportedFormatVersion(
				byte[] buffer) {
			return ecdSupportedFormatVersion(buffer, buffer.Length);
		}


		unsafe delegate void FillString(byte* buffer);

		/// <summary>
		/// Lets fill write a string of length bytes and its trailing zero into a buffer, and
		/// decodes the length bytes.
		/// </summary>
		static unsafe string getString(int length, FillString fill) {
			byte* buffer = stackalloc byte[length + 1];
			fill(buffer);
			return StringUtil.GetString(buffer, length);
		}


		// U3BeanBody * ecdCreateBody(
		//     const void * pBuf,
		//     int bufLen
		//     );
		[DllImport(import)]
		internal static extern IntPtr ecdCreateBody(
				byte[] buffer,
				int length);
		
		/// <summary>
		/// Pointer overload of body creation; the caller keeps the memory pinned for the duration
		/// of the call.
		/// </summary>
		[DllImport(import)]
		internal static extern unsafe IntPtr ecdCreateBody(
              byte* buffer,
              int length);

		/// <summary>
		/// Length comes from the array itself. The returned handle is owned by the caller and is
		/// released with ecdReleaseBody, not ecdRelease.
		/// </summary>
		internal static IntPtr ecdCreateBody(
				byte[] buffer) {
			return ecdCreateBody(buffer, buffer.Length);
		}
		
		
		
		// void ecdReleaseBody(
		//     U3BeanBody * pU3BeanBody
		//     );
		[DllImport(import)]
		internal static extern void ecdReleaseBody(
					IntPtr body);


		// int ecdGetFormatVersion(
		//     const U3BeanBody * pU3BeanBody
		//     );
		[DllImport(import)]
		internal static extern int ecdGetFormatVersion(
					IntPtr body);
		
		
		// U3Model * ecdCreateEuclidModel(
		//     );
		[DllImport(import)]
		internal static extern IntPtr ecdCreateEuclidModel();

		// void ecdRelease(
		//     U3Model * pU3Model
		//     );
		[DllImport(import)]
		internal static extern void ecdRelease(
					IntPtr model);
		
		
		
		// void ecdInitContext(
		//     U3Model * pU3Model
		//     );
		[DllImport(import)]
		internal static extern void ecdInitContext(
					IntPtr model);


		// void ecdSetBody(
		//     U3Model * pU3Model,
		//     U3BeanBody *pU3BeanBody
		//     );
		[DllImport(import)]
		internal static extern void ecdSetBody(
					IntPtr model,
					IntPtr body);


		// bool ecdDrawEachLayer(
		//     U3Model * pU3Model
		//     );
		[DllImport(import)]
		[return: MarshalAs(UnmanagedType.U1)]
		internal static extern bool ecdDrawEachLayer(
					IntPtr model);


		// bool ecdUpdate(
		//       U3Model * pU3Model
		//       );
		[DllImport(import)]
		[return: MarshalAs(UnmanagedType.U1)]
		internal static extern bool ecdUpdate(
					IntPtr model);


		// void ecdSetDistanceMapping(
		//       U3Model * pU3Model,
		//       ecdMappingMethod_t method,
		//       float upper,
		//       float lower
		//       );
		[DllImport(import)]
		internal static extern void ecdSetDistanceMapping(
					IntPtr model,
					ecdMappingMethod_t method,
					float upper,
					float lower);


		// void ecdSetClock(
		//       long time
		//       );
		[DllImport(import)]
		internal static extern void ecdSetClock(
					long time);

		
		// void ecddForceMeshCombining(
        //     U3BeanBody * pU3BeanBody
        //     );
		[DllImport(import)]
		internal static extern void ecddForceMeshCombining(
			IntPtr body);
		
		
		
		// int ecdGetTextureCountStatic(
		//     U3BeanBody * pU3BeanBody
		//     );
		[DllImport(import)]
		internal static extern int ecdGetTextureCountStatic(
				IntPtr body);

		// int ecdGetTextureNameLengthStatic(
		//     U3BeanBody * pU3BeanBody,
		//     int index
		//     );
		[DllImport(import)]
		internal static extern int ecdGetTextureNameLengthStatic(
				IntPtr body,
				int index);

		// void ecdGetTextureNameStatic(
		//     U3BeanBody * pU3BeanBody,
		//     int index,
		//     char* textureName
		//     );
		[DllImport(import)]
		internal static extern void ecdGetTextureNameStatic(
				IntPtr body,
				int index,
				byte[] textureName);
		
		/// <summary>
		/// Pointer overloads for the string getters follow one pattern: get the byte length first,
		/// then give a buffer of at least that many bytes.
		/// </summary>
		[DllImport(import)]
		internal static extern unsafe void ecdGetTextureNameStatic(
              IntPtr body,
              int index,
              byte* textureName);

		internal static unsafe string ecdGetTextureNameStatic(
				IntPtr body,
				int index) {
			return getString(ecdGetTextureNameLengthStatic(body, index), buffer => ecdGetTextureNameStatic(body, index, buffer));
		}


		// int ecdGetCanvasRootJointNameLengthStatic(
		//     U3BeanBody * pU3BeanBody
		//     );
		[DllImport(import)]
		internal static extern int ecdGetCanvasRootJointNameLengthStatic(
				IntPtr body);


		// void ecdGetCanvasRootJointNameStatic(
		//     U3BeanBody * pU3BeanBody,
		//     char* jointName
		//     );
		[DllImport(import)]
		internal static extern void ecdGetCanvasRootJointNameStatic(
				IntPtr body,
				byte[] jointName);
		
		/// <summary>
		/// Body-level (Static) query; the model-level twin further down takes a model handle
		/// instead and must not be given a body handle.
		/// </summary>
		[DllImport(import)]
		internal static extern unsafe void ecdGetCanvasRootJointNameStatic(
              IntPtr body,
              byte* jointName);

		internal static unsafe string ecdGetCanvasRootJointNameStatic(
				IntPtr body) {
			return getString(ecdGetCanvasRootJointNameLengthStatic(body), buffer => ecdGetCanvasRootJointNameStatic(body, buffer));
		}


		// ecdJointAxisType_t ecdGetRootJointAxisTypeStatic(
		//     U3BeanBody * pU3BeanBody
		//     );
		[DllImport(import)]
		internal static extern ecdJointAxisType_t ecdGetRootJointAxisTypeStatic(
				IntPtr body);


		// float ecdGetRootJointRotationStatic(
		//     U3BeanBody * pU3BeanBody
		//     );
		[DllImport(import)]
		internal static extern float ecdGetRootJointRotationStatic(
				IntPtr body);


		// ecdVector3_t ecdGetCanvasOffsetStatic(
		//     U3BeanBody * pU3BeanBody
		//     );
		[DllImport(import)]
		internal static extern ecdVector3_t ecdGetCanvasOffsetStatic(
				IntPtr body);


		// ecdSize_t ecdGetCanvasSizeStatic(
		//     U3BeanBody * pU3BeanBody
		//     );
		[DllImport(import)]
		internal static extern ecdSize_t ecdGetCanvasSizeStatic(
				IntPtr body);


		// float ecdGetCanvasScaleStatic(
		//     U3BeanBody * pU3BeanBody
		//     );
		[DllImport(import)]
		internal static extern float ecdGetCanvasScaleStatic(
				IntPtr body);


		// ecdVector2_t ecdGetCanvasCenterStatic(
		//     U3BeanBody * pU3BeanBody
		//     );
		[DllImport(import)]
		internal static extern ecdVector2_t ecdGetCanvasCenterStatic(
				IntPtr body);


		// int ecdGetCanvasRootJointNameLength(
		//     U3Model * pU3Model
		//     );
		[DllImport(import)]
		internal static extern int ecdGetCanvasRootJointNameLength(
				IntPtr model);


		// void ecdGetCanvasRootJointName(
		//     U3Model * pU3Model,
		//     char* jointName
		//     );
		[DllImport(import)]
		internal static extern void ecdGetCanvasRootJointName(
				IntPtr model,
				byte[] jointName);
		
		/// <summary>
		/// Model-level form of the root joint name getter; both handle kinds are plain IntPtr, so
		/// swapping them is not caught at compile time.
		/// </summary>
		[DllImport(import)]
		internal static extern unsafe void ecdGetCanvasRootJointName(
              IntPtr model,
              byte* jointName);


		// ecdVector3_t ecdGetCanvasOffset(
		//     U3Model * pU3Model
		//     );
		[DllImport(import)]
		internal static extern ecdVector3_t ecdGetCanvasOffset(
				IntPtr model);


		// ecdSize_t ecdGetCanvasSize(
		//     U3Model * pU3Model
		//     );
		[DllImport(import)]
		internal static extern ecdSize_t ecdGetCanvasSize(
				IntPtr model);


		// float ecdGetCanvasScale(
		//     U3Model * pU3Model
		//     );
		[DllImport(import)]
		internal static extern float ecdGetCanvasScale(
				IntPtr model);


		// int ecdGetArtmeshesNum(
		//       U3Model * pU3Model
		//       );
		[DllImport(import)]
		internal static extern int ecdGetArtmeshesNum(
					IntPtr model);

		// int ecdGetArtmeshTextureIndex(
		//       U3Model * pU3Model,
		//       int index
		//       );
		[DllImport(import)]
		internal static extern int ecdGetArtmeshTextureIndex(
					IntPtr model,
					int index);

		// int ecdGetArtmeshIdLength(
		//       U3Model * pU3Model,
		//       int index
		//       );
		[DllImport(import)]
		internal static extern int ecdGetArtmeshIdLength(
					IntPtr model,
					int index);

		// void ecdGetArtmeshId(
		//       U3Model * pU3Model,
		//       int index,
		//       char* meshId
		//       );
		[DllImport(import)]
		internal static extern void ecdGetArtmeshId(
					IntPtr model,
					int index,
					byte[] meshId);
		
		/// <summary>
		/// Mesh index must lie in 0 to ecdGetArtmeshesNum minus one; no range check is made on this
		/// side.
		/// </summary>
		[DllImport(import)]
		internal static extern unsafe void ecdGetArtmeshId(
              IntPtr model,
              int index,
              byte* meshId);

		internal static unsafe string ecdGetArtmeshId(
				IntPtr model,
				int index) {
			return getString(ecdGetArtmeshIdLength(model, index), buffer => ecdGetArtmeshId(model, index, buffer));
		}

		// int ecdGetArtmeshSortingOrder(
		//       U3Model * pU3Model,
		//       int index
		//       );
		[DllImport(import)]
		internal static extern int ecdGetArtmeshSortingOrder(
					IntPtr model,
					int index);


		// bool ecdGetArtmeshNeedToDraw(
		//     U3Model * pU3Model,
		//     int index
		//     );
		[DllImport(import)]
		[return: MarshalAs(UnmanagedType.U1)]
		internal static extern bool ecdGetArtmeshNeedToDraw(
					IntPtr model,
					int index);


		// int ecdGetArtmeshBlendMode(
		//     U3Model * pU3Model,
		//     int index
		//     );
		[DllImport(import)]
		internal static extern int ecdGetArtmeshBlendMode(
					IntPtr model,
					int index);


		// bool ecdHasArtmeshDepthInfo(
		//     U3Model * pU3Model,
		//     int index
		//     );
		[DllImport(import)]
		[return: MarshalAs(UnmanagedType.U1)]
		internal static extern bool ecdHasArtmeshDepthInfo(
					IntPtr model,
					int index);


		// float ecdGetArtmeshClippingMaskThreshold(
		//     U3Model * pU3Model,
		//     int index
		//     );
		[DllImport(import)]
		internal static extern float ecdGetArtmeshClippingMaskThreshold(
					IntPtr model,
					int index);


		// int ecdGetArtmeshClippingMaskNum(
		//     U3Model * pU3Model,
		//     int index
		//     );
		[DllImport(import)]
		internal static extern int ecdGetArtmeshClippingMaskNum(
					IntPtr model,
					int index);


		// int ecdGetArtmeshClippingMaskIdLength(
		//     U3Model * pU3Model,
		//     int index,
		//     int maskIndex
		//     );
		[DllImport(import)]
		internal static extern int ecdGetArtmeshClippingMaskIdLength(
					IntPtr model,
					int index,
					int maskIndex);


		// void ecdGetArtmeshClippingMaskId(
		//     U3Model * pU3Model,
		//     int index,
		//     int maskIndex,
		//     char* maskId
		//     );
		[DllImport(import)]
		internal static extern void ecdGetArtmeshClippingMaskId(
					IntPtr model,
					int index,
					int maskIndex,
					byte[] maskId);
		
		/// <summary>
		/// Two-level index: mesh index first, then mask index, which is below
		/// ecdGetArtmeshClippingMaskNum for that mesh.
		/// </summary>
		[DllImport(import)]
		internal static extern unsafe void ecdGetArtmeshClippingMaskId(
              IntPtr model,
              int index,
              int maskIndex,
              byte* maskId);

		internal static unsafe string ecdGetArtmeshClippingMaskId(
				IntPtr model,
				int index,
				int maskIndex) {
			return getString(ecdGetArtmeshClippingMaskIdLength(model, index, maskIndex), buffer => ecdGetArtmeshClippingMaskId(model, index, maskIndex, buffer));
		}
 
 
		// void* ecdGetArtmeshClippingMaskOverlaps(
		//     U3Model * pU3Model,
		//     int index
		//     );
		[DllImport(import)]
		internal static extern IntPtr ecdGetArtmeshClippingMaskOverlaps(
					IntPtr model,
					int index);


		// unsigned int ecdGetArtmeshVertexCount(
		//     U3Model * pU3Model,
		//     int index
		//     );
		[DllImport(import)]
		internal static extern uint ecdGetArtmeshVertexCount(
					IntPtr model,
					int index);


		// unsigned int ecdGetArtmeshTriangleCount(
		//     U3Model * pU3Model,
		//     int index
		//     );
		[DllImport(import)]
		internal static extern uint ecdGetArtmeshTriangleCount(
					IntPtr model,
					int index);


		// const void* ecdGetArtmeshVertexBuffer(
		//     U3Model * pU3Model,
		//     int index
		//     );
		[DllImport(import)]
		internal static extern IntPtr ecdGetArtmeshVertexBuffer(
					IntPtr model,
					int index);


		// const void* ecdGetArtmeshIndicesBuffer(
		//     U3Model * pU3Model,
		//     int index
		//     );
		[DllImport(import)]
		internal static extern IntPtr ecdGetArtmeshIndicesBuffer(
					IntPtr model,
					int index);


		// const void* ecdGetArtmeshUVsBuffer(
		//     U3Model * pU3Model,
		//     int index
		//     );
		[DllImport(import)]
		internal static extern IntPtr ecdGetArtmeshUVsBuffer(
					IntPtr model,
					int index);


		// ecdRect_t ecdGetArtmeshBounds(
		//     U3Model * pU3Model,
		//     int index
		//     );
		[DllImport(import)]
		internal static extern ecdRect_t ecdGetArtmeshBounds(
					IntPtr model,
					int index);


		// unsigned int ecdGetArtmeshSubmeshCount(
		//     U3Model * pU3Model,
		//     int index
		//     );
		[DllImport(import)]
		internal static extern uint ecdGetArtmeshSubmeshCount(
					IntPtr model,
					int index);


		// float ecdGetArtmeshSubmeshOpacity(
		//     U3Model * pU3Model,
		//     int index,
		//     int sindex
		//     );
		[DllImport(import)]
		internal static extern float ecdGetArtmeshSubmeshOpacity(
					IntPtr model,
					int index,
					int sindex);


		// unsigned int ecdGetArtmeshSubmeshVertexCount(
		//     U3Model * pU3Model,
		//     int index,
		//     int sindex
		//     );
		[DllImport(import)]
		internal static extern uint ecdGetArtmeshSubmeshVertexCount(
					IntPtr model,
					int index,
					int sindex);

 
		// unsigned int ecdGetArtmeshSubmeshTriangleCount(
		//     U3Model * pU3Model,
		//     int index,
		//     int sindex
		//     );
		[DllImport(import)]
		internal static extern uint ecdGetArtmeshSubmeshTriangleCount(
					IntPtr model,
					int index,
					int sindex);
		
		
		// int      ecdGetParameterNumStatic(
		//     U3BeanBody * pU3BeanBody
		//     );
		[DllImport(import)]
		internal static extern int ecdGetParameterNumStatic(
					IntPtr body);


		// int      ecdGetParameterNameLengthStatic(
		//     U3BeanBody * pU3BeanBody,
		//     int index
		//     );
		[DllImport(import)]
		internal static extern int ecdGetParameterNameLengthStatic(
					IntPtr body,
					int index);


		// void     ecdGetParameterNameStatic(
		//     U3BeanBody * pU3BeanBody,
		//     int index,
		//     char* name
		//     );
		[DllImport(import)]
		internal static extern void ecdGetParameterNameStatic(
					IntPtr body,
					int index,
					byte[] name);
		
		/// <summary>
		/// Pointer form of the parameter name getter; size the buffer from
		/// ecdGetParameterNameLengthStatic for the same index.
		/// </summary>
		[DllImport(import)]
		internal static extern unsafe void ecdGetParameterNameStatic(
              IntPtr body,
              int index,
              byte* name);

		internal static unsafe string ecdGetParameterNameStatic(
				IntPtr body,
				int index) {
			return getString(ecdGetParameterNameLengthStatic(body, index), buffer => ecdGetParameterNameStatic(body, index, buffer));
		}


		// ecdParameterInfo_t ecdGetParameterInfoStatic(
		//     U3BeanBody * pU3BeanBody,
		//     int index
		//     );
		[DllImport(import)]
		internal static extern ecdParameterInfo_t ecdGetParameterInfoStatic(
					IntPtr body,
					int index);


		
		// int      ecdGetParameterNum(
		//     U3Model * pU3Model
		//     );
		[DllImport(import)]
		internal static extern int ecdGetParameterNum(
					IntPtr model);


		// int      ecdGetParameterNameLength(
		//     U3Model * pU3Model,
		//     int index
		//     );
		[DllImport(import)]
		internal static extern int ecdGetParameterNameLength(
					IntPtr model,
					int index);


		// void     ecdGetParameterName(
		//     U3Model * pU3Model,
		//     int index,
		//     char* name
		//     );
		[DllImport(import)]
		internal static extern void ecdGetParameterName(
					IntPtr model,
					int index,
					byte[] name);
		
		/// <summary>
		/// Model-level parameter name by index; index is below ecdGetParameterNum.
		/// </summary>
		[DllImport(import)]
		internal static extern unsafe void ecdGetParameterName(
              IntPtr model,
              int index,
              byte* name);


		// ecdParameterInfo_t ecdGetParameterInfo(
		//     U3Model * pU3Model,
		//     int index
		//     );
		[DllImport(import)]
		internal static extern ecdParameterInfo_t ecdGetParameterInfo(
					IntPtr model,
					int index);


		// float ecdGetParameterValue(
		//     U3Model * pU3Model,
		//     const char* name
		//     );
		[DllImport(import)]
		internal static extern float ecdGetParameterValue(
					IntPtr model,
					byte[] name);
		
		/// <summary>
		/// Name arguments are C strings, so the bytes must end in a zero byte;
		/// StringUtil.GetNTBSCount and GetNTBS build such a buffer.
		/// </summary>
		[DllImport(import)]
		internal static extern unsafe float ecdGetParameterValue(
              IntPtr model,
              byte* name);

		internal static unsafe float ecdGetParameterValue(
				IntPtr model,
				string name) {
			int count = StringUtil.GetNTBSCount(name);
			byte* buffer = stackalloc byte[count];
			StringUtil.GetNTBS(name, buffer, count);
			return ecdGetParameterValue(model, buffer);
		}


		// bool ecdSetParameterValue(
		//     U3Model * pU3Model,
		//     const char* name,
		//     float value
		//     );
		[DllImport(import)]
		[return: MarshalAs(UnmanagedType.U1)]
		internal static extern bool ecdSetParameterValue(
					IntPtr model,
					byte[] name,
					float value);
		
		/// <summary>
		/// Returns the native one-byte bool, marshalled as U1 like the other bool results.
		/// </summary>
		[DllImport(import)]
		[return: MarshalAs(UnmanagedType.U1)]
		internal static extern unsafe bool ecdSetParameterValue(
              IntPtr model,
              byte* name,
              float value);

		internal static unsafe bool ecdSetParameterValue(
				IntPtr model,
				string name,
				float value) {
			int count = StringUtil.GetNTBSCount(name);
			byte* buffer = stackalloc byte[count];
			StringUtil.GetNTBS(name, buffer, count);
			return ecdSetParameterValue(model, buffer, value);
		}


		// bool ecdAddParameterValue(
		//     U3Model * pU3Model,
		//     const char* name,
		//     float value
		//     );
		[DllImport(import)]
		[return: MarshalAs(UnmanagedType.U1)]
		internal static extern bool ecdAddParameterValue(
					IntPtr model,
					byte[] name,
					float value);
		
		/// <summary>
		/// Same name and return conventions as ecdSetParameterValue.
		/// </summary>
		[DllImport(import)]
		[return: MarshalAs(UnmanagedType.U1)]
		internal static extern unsafe bool ecdAddParameterValue(
              IntPtr model,
              byte* name,
              float value);


		// bool ecdMultParameterValue(
		//     U3Model * pU3Model,
		//     const char* name,
		//     float value
		//     );
		[DllImport(import)]
		[return: MarshalAs(UnmanagedType.U1)]
		internal static extern bool ecdMultParameterValue(
					IntPtr model,
					byte[] name,
					float value);
		
		/// <summary>
		/// Same name and return conventions as ecdSetParameterValue.
		/// </summary>
		[DllImport(import)]
		[return: MarshalAs(UnmanagedType.U1)]
		internal static extern unsafe bool ecdMultParameterValue(
              IntPtr model,
              byte* name,
              float value);


		// void ecdLoadParameterValue(
		//     U3Model * pU3Model
		//     );
		[DllImport(import)]
		internal static extern void ecdLoadParameterValue(
					IntPtr model);


		// void ecdSaveParameterValue(
		//     U3Model * pU3Model
		//     );
		[DllImport(import)]
		internal static extern void ecdSaveParameterValue(
					IntPtr model);



		// void ecdSetCameraState(
		//     U3Model * pU3Model,
		//     ecdVector3_t position,
		//     ecdQuaternion_t rotation,
		//     bool perseEnabled
		//     );
		[DllImport(import)]
		internal static extern void ecdSetCameraState(
					IntPtr model,
					ecdVector3_t position,
					ecdQuaternion_t rotation,
					[MarshalAs(UnmanagedType.U1)]bool perseEnabled);



		// void ecdSetRootJointPosture(
		//     U3Model * pU3Model,
		//     ecdVector3_t translate,
		//     ecdQuaternion_t rotation,
		//     ecdVector3_t scale
		//     );
		[DllImport(import)]
		internal static extern void ecdSetRootJointPosture(
					IntPtr model,
					ecdVector3_t translate,
					ecdQuaternion_t rotation,
					ecdVector3_t scale);



		// unsigned int ecdGetPhysicsPointCountStatic(
		//     U3BeanBody * pU3BeanBody
		//     );
		[DllImport(import)]
		internal static extern uint ecdGetPhysicsPointCountStatic(
					IntPtr body);

		// int ecdGetPhysicsPointNameLengthStatic(
		//     U3BeanBody * pU3BeanBody,
		//     int index
		//     );
		[DllImport(import)]
		internal static extern int ecdGetPhysicsPointNameLengthStatic(
					IntPtr body,
					int index);


		// void         ecdGetPhysicsPointNameStatic(
		//     U3BeanBody* pU3BeanBody,
		//     int index,
		//     char* name
		//     );
		[DllImport(import)]
		internal static extern void ecdGetPhysicsPointNameStatic(
					IntPtr body,
					int index,
					byte[] name);
		
		[DllImport(import)]
		internal static extern unsafe void ecdGetPhysicsPointNameStatic(
              IntPtr body,
              int index,
              byte* name);

		internal static unsafe string ecdGetPhysicsPointNameStatic(
				IntPtr body,
				int index) {
			return getString(ecdGetPhysicsPointNameLengthStatic(body, index), buffer => ecdGetPhysicsPointNameStatic(body, index, buffer));
		}


		// int          ecdGetPhysicsPointParentIndexStatic(
		//     U3BeanBody * pU3BeanBody,
		//     int index
		//     );
		[DllImport(import)]
		internal static extern int ecdGetPhysicsPointParentIndexStatic(
					IntPtr body,
					int index);


		// ecdPhysicsPointType_t ecdGetPhysicsPointTypeStatic(
		//     U3BeanBody * pU3BeanBody,
		//     int index
		//     );
		[DllImport(import)]
		internal static extern ecdPhysicsPointType_t ecdGetPhysicsPointTypeStatic(
					IntPtr body,
					int index);


		// bool ecdGetPhysicsPointIsColliderStatic(
		//     U3BeanBody * pU3BeanBody,
		//     int index
		//     );
		[DllImport(import)]
		[return: MarshalAs(UnmanagedType.U1)]
		internal static extern bool ecdGetPhysicsPointIsColliderStatic(
					IntPtr body,
					int index);


		// ecdVector3_t ecdGetPhysicsPointInitialPositionStatic(
		//     U3BeanBody * pU3BeanBody,
		//     int index
		//     );
		[DllImport(import)]
		internal static extern ecdVector3_t ecdGetPhysicsPointInitialPositionStatic(
					IntPtr body,
					int index);


		// void ecdSetPhysicsEnable(
		//     U3Model * pU3Model,
		//     bool value
		//     );
		[DllImport(import)]
		internal static extern void ecdSetPhysicsEnable(
					IntPtr model,
					[MarshalAs(UnmanagedType.U1)]Boolean value);
		
		
		
		// int ecdGetBonesNum(
		//     U3Model * pU3Model
		//     );
		[DllImport(import)]
		internal static extern int ecdGetBonesNum(
					IntPtr model);


		// int ecdGetBoneNameLength(
		//     U3Model * pU3Model,
		//     int boneIndex
		//     );
		[DllImport(import)]
		internal static extern int ecdGetBoneNameLength(
					IntPtr model,
					int boneIndex);


		// void ecdGetBoneName(
		//     U3Model * pU3Model,
		//     int boneIndex,
		//     char* boneName
		//     );
		[DllImport(import)]
		internal static extern void ecdGetBoneName(
					IntPtr model,
					int boneIndex,
					byte[] boneName);
		
		
		/// <summary>
		/// Bone index is below ecdGetBonesNum.
		/// </summary>
		[DllImport(import)]
		internal static extern unsafe void ecdGetBoneName(
              IntPtr model,
              int boneIndex,
              byte* boneName);

		internal static unsafe string ecdGetBoneName(
				IntPtr model,
				int boneIndex) {
			return getString(ecdGetBoneNameLength(model, boneIndex), buffer => ecdGetBoneName(model, boneIndex, buffer));
		}


		// int ecdGetBoneTargetJointNameLength(
		//     U3Model * pU3Model,
		//     int boneIndex
		//     );
		[DllImport(import)]
		internal static extern int ecdGetBoneTargetJointNameLength(
					IntPtr model,
					int boneIndex);


		// void ecdGetBoneTargetJointName(
		//     U3Model * pU3Model,
		//     int boneIndex,
		//     char* jointName
		//     );
		[DllImport(import)]
		internal static extern void ecdGetBoneTargetJointName(
					IntPtr model,
					int boneIndex,
					byte[] jointName);
		
		/// <summary>
		/// Pointer form of the target joint name getter; size the buffer from
		/// ecdGetBoneTargetJointNameLength.
		/// </summary>
		[DllImport(import)]
		internal static extern unsafe void ecdGetBoneTargetJointName(
              IntPtr model,
              int boneIndex,
              byte* jointName);

		internal static unsafe string ecdGetBoneTargetJointName(
				IntPtr model,
				int boneIndex) {
			return getString(ecdGetBoneTargetJointNameLength(model, boneIndex), buffer => ecdGetBoneTargetJointName(model, boneIndex, buffer));
		}
		
		
		// ecdPhysicsPointType_t ecdGetBonePointType(
		//     U3Model * pU3Model,
		//     int boneIndex
		//     );
		[DllImport(import)]
		internal static extern ecdPhysicsPointType_t ecdGetBonePointType(
					IntPtr model,
					int boneIndex);
		
		
		// void ecdSetAnimationBoneTransform(
        //     U3Model * pU3Model,
        //     int boneIndex,
        //     ecdVector3_t position, 
        //     ecdQuaternion_t rotation
        //     );
		[DllImport(import)]
		internal static extern void ecdSetAnimationBoneTransform(
		            IntPtr model,
		            int boneIndex,
		            ecdVector3_t position, 
		            ecdQuaternion_t rotation);
 
 
		// void ecdOverridePhysicsPointRotation(
		//     U3Model * pU3Model,
		//     int boneIndex,
		//     ecdQuaternion_t rotation
		//     );
		[DllImport(import)]
		internal static extern void ecdOverridePhysicsPointRotation(
		            IntPtr model,
		            int boneIndex,
		            ecdQuaternion_t rotation);
		
 
		// void ecdInitializeInformation3D(
		//     U3Model * pU3Model
		//     );
		[DllImport(import)]
		internal static extern void ecdInitializeInformation3D(
					IntPtr model);


		// void ecdUpdateInformation3D(
		//     U3Model * pU3Model
		//     );
		[DllImport(import)]
		internal static extern void ecdUpdateInformation3D(
					IntPtr model);
 
 
		// void ecdSetPhysicsElapsedTime(
		//     U3Model * pU3Model,
		//     float elapsedTime
		//     );
		[DllImport(import)]
		internal static extern void ecdSetPhysicsElapsedTime(
					IntPtr model,
					float elapsedTime);
 
 
		// void ecdResetPhysicsState(
		//     U3Model * pU3Model
		//     );
		[DllImport(import)]
		internal static extern void ecdResetPhysicsState(
					IntPtr model);

 
		// ecddJointInfo_t ecddGetJointPosition(
		//     U3Model * pU3Model,
		//     int boneIndex
		//     );
		[DllImport(import)]
		internal static extern __ecddJointInfo_t ecddGetJointPosition(
					IntPtr model,
					int boneIndex);
		
		
		
		/// <summary>
		/// Mirrors a native struct by field order; the fields must stay in this order and this type
		/// so the sequential layout matches.
		/// </summary>
		internal struct ecdVector2_t {
			public float x;
			public float y;

			/// <summary>
			/// Field-by-field copies keep Unity's own layout out of the native contract.
			/// </summary>
			public static implicit operator Vector2(ecdVector2_t native) {
				return new Vector2 {
					x = native.x,
					y = native.y,
				};
			}

			public static implicit operator ecdVector2_t(Vector2 unity) {
				return new ecdVector2_t {
					x = unity.x,
					y = unity.y,
				};
			}
		}

		/// <summary>
		/// Three packed floats passed and returned by value; field order is the native x, y, z
		/// order.
		/// </summary>
		internal struct ecdVector3_t {
			public float x;
			public float y;
			public float z;

			public static implicit operator Vector3(ecdVector3_t native) {
				return new Vector3 {
					x = native.x,
					y = native.y,
					z = native.z,
				};
			}

			public static implicit operator ecdVector3_t(Vector3 unity) {
				return new ecdVector3_t {
					x = unity.x,
					y = unity.y,
					z = unity.z,
				};
			}
		}

		/// <summary>
		/// w comes first here while Unity's Quaternion stores x, y, z, w, so only the named copies
		/// below are correct; a raw memory cast would scramble the components.
		/// </summary>
		internal struct ecdQuaternion_t {
			public float w;
			public float x;
			public float y;
			public float z;

			public static implicit operator Quaternion(ecdQuaternion_t native) {
				return new Quaternion {
					w = native.w,
					x = native.x,
					y = native.y,
					z = native.z,
				};
			}

			public static implicit operator ecdQuaternion_t(Quaternion unity) {
				return new ecdQuaternion_t {
					w = unity.w,
					x = unity.x,
					y = unity.y,
					z = unity.z,
				};
			}
		}

		/// <summary>
		/// Size maps onto Vector2 as width to x and height to y.
		/// </summary>
		internal struct ecdSize_t {
			public float width;
			public float height;

			public static implicit operator Vector2(ecdSize_t native) {
				return new Vector2 {
					x = native.width,
					y = native.height,
				};
			}

			public static implicit operator ecdSize_t(Vector2 unity) {
				return new ecdSize_t {
					width = unity.x,
					height = unity.y,
				};
			}
		}

		/// <summary>
		/// Origin plus extent, copied one to one into Rect.
		/// </summary>
		internal struct ecdRect_t {
			public float x;
			public float y;
			public float width;
			public float height;

			public static implicit operator Rect(ecdRect_t native) {
				return new Rect {
					x = native.x,
					y = native.y,
					width = native.width,
					height = native.height,
				};
			}

			public static implicit operator ecdRect_t(Rect unity) {
				return new ecdRect_t {
					x = unity.x,
					y = unity.y,
					width = unity.width,
					height = unity.height,
				};
			}
		}

		/// <summary>
		/// Values are sent to native code as ints; the numbers must not be renumbered.
		/// </summary>
		internal enum ecdMappingMethod_t {
			Linear = 0,
			Square = 1,
		}

		/// <summary>
		/// Numbering is fixed by the native side and must stay as written.
		/// </summary>
		internal enum ecdJointAxisType_t {
			X_up = 0,
			Y_up = 1,
			Z_up = 2,
			X_down = 3,
			Y_down = 4,
			Z_down = 5,
		}

		/// <summary>
		/// Numbering is fixed by the native side and must stay as written.
		/// </summary>
		internal enum ecdPhysicsPointType_t {
			Physical = 0,
			Control = 1,
			Nothing = 2,
		}

		/// <summary>
		/// Field order is default, minimum, maximum and must match the native struct.
		/// </summary>
		internal struct ecdParameterInfo_t {
			public float dephault;
			public float minimum;
			public float maximum;
		}

		/// <summary>
		/// Four vectors in native order; the marshalled size is twelve floats, 48 bytes.
		/// </summary>
		internal struct __ecddJointInfo_t {
			public ecdVector3_t initialPosition;
			public ecdVector3_t updatedPosition;
			public ecdVector3_t projectedInitialPosition;
			public ecdVector3_t projectedUpdatedPosition;
		}
	}
}
