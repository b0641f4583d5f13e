/*
 * Wraps one native Euclid model handle and drives it from Unity: InitContext builds one EuclidMesh
 * per native artmesh and links control bones to scene transforms, Update records the clock, and
 * Draw uploads mesh data and then schedules the next native update. Without threading, Update
 * pushes bones and runs the native update, and Draw runs the native per-layer draw before the
 * Unity-side upload. With threading, a worker thread runs the native update and layer draw between
 * two Draw calls. Parameter and physics rotation writes made during the frame are buffered, and
 * are flushed only after Draw has waited for the worker to finish. The two AutoResetEvents pass
 * control back and forth: the worker runs only after workerGoAhead is set, and Draw blocks on
 * doneUpdate before it reads mesh data or flushes buffered writes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using live2d.Euclid.Extension.Quaternion;
using live2d.Euclid.Extension.Vector;
using UnityEngine.Profiling;

namespace live2d.Euclid.SDKUnity.Native
{
    internal class EuclidModelNative : IDisposable
    {
        /// <summary>
        /// Creates the native model handle that every other call passes as InternalModelPtr; it is
        /// released once, by Dispose or the finalizer. The model cannot be drawn until InitContext
        /// has run.
        /// </summary>
        public EuclidModelNative(EuclidModelConfig configure)
        {
            this.configure = configure;
            InternalModelPtr = NativeInterface.ecdCreateEuclidModel();

            recorder_update = profiler_update.GetRecorder();
            recorder_nativeDraw = profiler_nativeDraw.GetRecorder();
        }

        internal readonly EuclidModelConfig configure;
        internal EuclidBody body => configure.euclidBody;

        /// <summary>
        /// Looked up on the camera transform at each access, so InitContext must have run first;
        /// every bone update reads the camera state from it.
        /// </summary>
        internal Camera camera => _cameraTransform.GetComponent<Camera>();

        /// <summary>
        /// Both stopwatches are started and stopped around each timed section but are not reset
        /// anywhere here, so their Elapsed values, and the cpuTimeOn properties copied from them,
        /// are running totals over all frames rather than per-frame times.
        /// </summary>
        readonly Stopwatch _stopwatchUpdate = new Stopwatch();
        readonly Stopwatch _stopwatchRender = new Stopwatch();

        public TimeSpan cpuTimeOnUpdate { get; private set; }
        public TimeSpan cpuTimeOnRender { get; private set; }

        /// <summary>
        /// Called from Draw after the frame's render work, so with threading the update total
        /// includes every worker pass finished up to this Draw.
        /// </summary>
        void gatherPerformanceCounter()
        {
            cpuTimeOnUpdate = _stopwatchUpdate.Elapsed;
            cpuTimeOnRender = _stopwatchRender.Elapsed;
        }

        readonly CustomSampler profiler_update = CustomSampler.Create("EuclidModel._update()");
        readonly CustomSampler profiler_nativeDraw = CustomSampler.Create("EuclidModel._nativeDraw()");

        readonly Recorder recorder_update;
        readonly Recorder recorder_nativeDraw;

        internal readonly IntPtr InternalModelPtr;

        private Transform _parentTransform;
        public Transform transform => _parentTransform;
        private Transform _cameraTransform;
        internal EuclidMesh[] _euclidMeshList;

        /// <summary>
        /// Distance from the parent transform to the camera, divided by the root joint's lossy
        /// scale z whenever SetRootJointPosture runs after SetCameraState; a distance of 10 with
        /// scale z of 2 ends as 5.
        /// </summary>
        public float CameraDistance { get; private set; }


        /// <summary>
        /// workerGoAhead releases the worker for one update and layer draw, and doneUpdate tells
        /// Draw that the pass is finished. threading says whether the current pass was handed to
        /// the worker, and terminateWorker ends the worker's loop.
        /// </summary>
        Thread workerThread;
        AutoResetEvent workerGoAhead;
        AutoResetEvent doneUpdate;
        bool terminateWorker;
        bool threading;

        /// <summary>
        /// Starts the worker, which blocks at once on workerGoAhead, and allocates the buffers that
        /// SetParameterValue and OverridePhysicsPointRotation fill. They are created before
        /// threading can become true, so the buffered write paths find them.
        /// </summary>
        void ensureThreading()
        {
            workerGoAhead = new AutoResetEvent(false);
            doneUpdate = new AutoResetEvent(false);

            workerThread = new Thread(workerMain);
            workerThread.Start();

            ensureParameterTempBuffer();
            ensurePhysicsRotationTempBuffer();
        }

        /// <summary>
        /// Runs at the end of Draw, after any worker pass has been waited for, so the worker is
        /// blocked in WaitOne while the clock copy and buffered writes reach the native model here.
        /// When the worker has just been created, threading is still false, so nothing was buffered
        /// and nothing is flushed. If UseThread is switched off while threading, the branch below
        /// still flushes the buffers, threading becomes false and the worker is left waiting;
        /// switching it on again wakes the same thread.
        /// </summary>
        void wakeUpdateThread()
        {
            var next_threading = configure.UseThread && Application.isPlaying;
            if (next_threading && workerThread == null)
            {
                ensureThreading();
            }
            else if (threading)
            {
                // The worker reads updateClock, not clock, so it gets a copy taken while it is
                // idle and is unaffected by Update writing clock during the next frame.
                updateClock = clock;
                // ApplyPendingBoneValues ends with _updateBones, so with threading the bone and 3D
                // update runs here on the main thread with the fresh updateClock. The worker only
                // runs _update and _nativeDraw.
                ApplyPendingParameterValues();
                ApplyPendingBoneValues();
            }
            // This is an assignment, not a comparison: threading takes the new value, and the
            // worker is released only when it is true, so the next Draw waits on doneUpdate for
            // exactly this pass.
            if (threading = next_threading)
            {
                workerGoAhead.Set();
            }
        }

        /// <summary>
        /// Each loop runs one native update and layer draw, then signals doneUpdate and waits
        /// again. terminateWorker is checked after each wait, so the final Set from Dispose makes
        /// the loop exit without running another pass.
        /// </summary>
        void workerMain()
        {
            workerGoAhead.WaitOne();
            while (!terminateWorker)
            {
                _update();
                _nativeDraw();
                doneUpdate.Set();
                workerGoAhead.WaitOne();
            }
        }

        /// <summary>
        /// Order matters here. The camera state and native context come first so that the artmesh
        /// count can be read. Every EuclidMesh exists before stencil meshes are linked across the
        /// whole array, and main materials are set up for all meshes before any SetupSSMaskMaterial
        /// call. Threading starts only in play mode with UseThread set, and even then the first
        /// Draw runs synchronously, because threading stays false until wakeUpdateThread sets it.
        /// </summary>
        public void InitContext(Transform parentTransform, Transform cameraTransform, bool isRight)
        {
            _parentTransform = parentTransform;
            _cameraTransform = cameraTransform;
            SetCameraState(camera);
            NativeInterface.ecdInitContext(InternalModelPtr);

            var num = GetArtmeshesNum();

            _euclidMeshList = new EuclidMesh[num];
            // One flag per mesh, allocated once and reused by _draw every frame.
            hasEnableMaskedMesh = new bool[num];

            for (var index = 0; index < num; index++)
            {
                var euclidMesh = new EuclidMesh(index, this);
                _euclidMeshList[index] = euclidMesh;
                euclidMesh.Initialize(isRight);
            }

            if (body.IsClippingEnabled)
            {
                foreach (var euclidMesh in _euclidMeshList)
                {
                    euclidMesh.InitializeStencilMesh(_euclidMeshList);
                }
            }

            foreach (var mesh in _euclidMeshList)
            {
                mesh.SetupMainMaterial();
            }

            foreach (var mesh in _euclidMeshList)
            {
                mesh.SetupSSMaskMaterial();
            }

            InitializeBones();

            if (configure.UseThread && Application.isPlaying)
            {
                ensureThreading();
            }
        }

        /// <summary>
        /// Only forwards the body handle to the native model; configure.euclidBody, which the body
        /// property reads, does not change.
        /// </summary>
        public void SetBody(EuclidBody body)
        {
            NativeInterface.ecdSetBody(InternalModelPtr, body.InternalBodyPtr);
        }

        void SetCameraState(Camera camera)
        {
            var cameraPosition = camera.transform.position;
            var cameraRotation = camera.transform.rotation;
            SetCameraState(cameraPosition, cameraRotation, !camera.orthographic);
        }

        /// <summary>
        /// Position and rotation are converted with ConvertLR before they reach native code;
        /// persEnabled is true for a non-orthographic camera.
        /// </summary>
        void SetCameraState(Vector3 pos, Quaternion rot, bool persEnabled)
        {
            NativeInterface.ecdSetCameraState(
                InternalModelPtr,
                pos.ConvertLR(),
                rot.ConvertLR(),
                persEnabled);
            CameraDistance = Vector3.Distance(transform.position, pos);
        }

        /// <summary>
        /// Depth-first walk that keys transforms by name. The first transform found with a given
        /// name wins; a later duplicate is skipped together with its whole subtree, because the
        /// continue also skips the recursive call.
        /// </summary>
        void getChildBone(Dictionary<string, Transform> jointList, Transform parent)
        {
            for (int i = 0, childNum = parent.childCount; i < childNum; i++)
            {
                var t = parent.GetChild(i);
                if (jointList.ContainsKey(t.name)) { continue; }
                jointList.Add(t.name, t);
                getChildBone(jointList, t);
            }
        }

        /// <summary>
        /// Includes bodyModel itself. With no bodyModel the map is empty, and every control bone
        /// then falls back to rootOffset in InitializeBones.
        /// </summary>
        Dictionary<string, Transform> constructModelTree()
        {
            var jointList = new Dictionary<string, Transform>();
            if (configure.bodyModel != null)
            {
                jointList.Add(configure.bodyModel.name, configure.bodyModel);
                getChildBone(jointList, configure.bodyModel);
            }
            return jointList;
        }

        /// <summary>
        /// Links a native bone index to the scene transform whose pose is copied into that bone on
        /// each bone update.
        /// </summary>
        internal struct TargetBone
        {
            public readonly int id;
            public readonly string name;
            public readonly NativeInterface.ecdPhysicsPointType_t mode;
            public readonly Transform transform;

            public TargetBone(int id, string name, NativeInterface.ecdPhysicsPointType_t mode, Transform transform)
            {
                this.id = id;
                this.name = name;
                this.mode = mode;
                this.transform = transform;
            }
        }

        private List<TargetBone> _targetFBXBoneList = new List<TargetBone>();

        /// <summary>
        /// Sets the root posture before the native 3D information is initialized. Only Control-type
        /// bones are kept, and a Control bone whose target joint name is empty or missing from the
        /// model tree follows rootOffset instead. Entries are appended to _targetFBXBoneList, which
        /// is not cleared here.
        /// </summary>
        public void InitializeBones()
        {
            SetRootJointPosture(configure.rootOffset, configure.rootRotation);

            NativeInterface.ecdInitializeInformation3D(InternalModelPtr);
            var jointList = constructModelTree();

            for (int i = 0, num = GetBonesNum(); i < num; i++)
            {
                var boneName = GetBoneName(i);
                var targetName = GetBoneTargetJointName(i);
                var type = GetBonePointType(i);

                if (type != NativeInterface.ecdPhysicsPointType_t.Control)
                {
                    continue;
                }

                var target = configure.rootOffset;
                if (!string.IsNullOrEmpty(targetName) && jointList.ContainsKey(targetName))
                {
                    target = jointList[targetName];
                }

                _targetFBXBoneList.Add(new TargetBone(i, boneName, type, target));
            }
        }

        /// <summary>
        /// The camera is set first so that SetRootJointPosture can rescale CameraDistance
        /// afterwards. The physics step uses updateClock.deltaTime, so this must run after
        /// updateClock is refreshed, which Update or wakeUpdateThread does.
        /// </summary>
        void _updateBones()
        {
            SetCameraState(camera);

            for (int i = 0, num = _targetFBXBoneList.Count; i < num; i++)
            {
                var bone = _targetFBXBoneList[i];
                if (bone.mode != NativeInterface.ecdPhysicsPointType_t.Control)
                {
                    continue;
                }
                SetAnimationBoneTransform(bone.id, bone.transform, configure.rootRotation);
            }

            SetRootJointPosture(configure.rootOffset, configure.rootRotation);
            NativeInterface.ecdSetPhysicsElapsedTime(InternalModelPtr, updateClock.deltaTime);
            NativeInterface.ecdUpdateInformation3D(InternalModelPtr);
        }

        public void ResetPhysicsState()
        {
            NativeInterface.ecdResetPhysicsState(InternalModelPtr);
        }

        /// <summary>
        /// Multiplies rootRotation on the right of the joint rotation, then converts position and
        /// rotation with ConvertLR. Only position and rotation reach the caller, because
        /// rootRotation is passed by value.
        /// </summary>
        void AdjustJointPosture(
            ref Vector3 position, ref Quaternion rotation,
            Quaternion rootRotation
            )
        {
            rotation = rotation * rootRotation;
            position = position.ConvertLR();
            rotation = rotation.ConvertLR();
            rootRotation = rootRotation.ConvertLR();
        }

        void SetRootJointPosture(Transform transform, Quaternion rootRotation)
        {
            var position = transform.position;
            var rotation = transform.rotation;
            var scale = transform.lossyScale;

            AdjustJointPosture(ref position, ref rotation, rootRotation);
            NativeInterface.ecdSetRootJointPosture(InternalModelPtr, position, rotation, scale);
            // A scale z of 0 gives 1f / 0, which is infinity, so CameraDistance becomes infinity,
            // or NaN if it was 0.
            CameraDistance *= 1f / scale.z;
        }

        void SetAnimationBoneTransform(int id, Transform transform, Quaternion rootRotation)
        {
            var position = transform.position;
            var rotation = transform.rotation;
            AdjustJointPosture(ref position, ref rotation, rootRotation);
            NativeInterface.ecdSetAnimationBoneTransform(InternalModelPtr, id, position, rotation);
        }

        private struct TempPhysicsRotationKeyValuePair
        {
            public int id;
            public Quaternion rotation;
        }

        /// <summary>
        /// Buffered physics rotations, one entry per id, where the last write wins. ensureThreading
        /// sets the capacity to the body's physics point count; this only preallocates and does not
        /// cap the list.
        /// </summary>
        List<TempPhysicsRotationKeyValuePair> pendingRotation;

        void ensurePhysicsRotationTempBuffer()
        {
            var bufferSize = (int)body.GetPhysicsPointCount();
            pendingRotation = new List<TempPhysicsRotationKeyValuePair>();
            pendingRotation.Capacity = bufferSize;
        }

        /// <summary>
        /// Linear search over the ids written so far this frame; -1 means the id is not buffered.
        /// </summary>
        int findPendingRotationIndex(int id)
        {
            for (int i = 0, num = pendingRotation.Count; i < num; i++)
            {
                if (pendingRotation[i].id == id)
                {
                    return i;
                }
            }
            return -1;
        }

        void _overridePhysicsPointRotation(int id, Quaternion rotation)
        {
            NativeInterface.ecdOverridePhysicsPointRotation(InternalModelPtr, id, rotation);
        }

        /// <summary>
        /// Without threading, the rotation goes straight to native code. With threading, it is held
        /// until wakeUpdateThread, because the worker may be running the native update; writing the
        /// same id twice in one frame replaces the earlier rotation.
        /// </summary>
        internal void OverridePhysicsPointRotation(int id, Quaternion rotation)
        {
            if (!threading)
            {
                _overridePhysicsPointRotation(id, rotation);
                return;
            }

            var index = findPendingRotationIndex(id);
            if (index == -1)
            {
                pendingRotation.Add(new TempPhysicsRotationKeyValuePair
                {
                    id = id,
                    rotation = rotation,
                });
                return;
            }

            pendingRotation[index] = new TempPhysicsRotationKeyValuePair
            {
                id = id,
                rotation = rotation,
            };
        }

        /// <summary>
        /// Runs only from wakeUpdateThread while the worker is idle. The buffer is cleared so that
        /// each rotation is applied once.
        /// </summary>
        void ApplyPendingBoneValues()
        {
            foreach (var kvp in pendingRotation)
            {
                _overridePhysicsPointRotation(kvp.id, kvp.rotation);
            }

            pendingRotation.Clear();

            _updateBones();
        }

        /// <summary>
        /// time is Time.time in whole milliseconds, truncated by the cast, so 1.2345 s becomes
        /// 1234.
        /// </summary>
        struct ClockData
        {
            public long time;
            public float deltaTime;
        }
        ClockData clock;
        /// <summary>
        /// The copy that the update passes read, while clock is written by Update every frame.
        /// </summary>
        ClockData updateClock;


        /// <summary>
        /// Without threading, the whole update runs here on the main thread, bones before the
        /// native update, and Draw later runs the layer draw.
        /// </summary>
        public void Update()
        {
            clock.time = (long)(Time.time * 1000);
            clock.deltaTime = Time.deltaTime;
            // With threading on, this only records the time; the worker picks it up through
            // updateClock in wakeUpdateThread.
            if (threading) { return; }

            updateClock = clock;

            _updateBones();
            _update();
        }

        /// <summary>
        /// ecdSetClock takes no model handle. The distance mapping from configure is pushed on
        /// every pass, so a change to it applies on the next update, and its method is cast
        /// directly to the native enum.
        /// </summary>
        private void _update()
        {
            _stopwatchUpdate.Start();
            NativeInterface.ecdSetClock(updateClock.time);
            var distanceSetting = configure.DistanceMapping;
            NativeInterface.ecdSetDistanceMapping(InternalModelPtr,
                (NativeInterface.ecdMappingMethod_t)distanceSetting.method,
                distanceSetting.upperBound,
                distanceSetting.lowerBound);
            NativeInterface.ecdUpdate(InternalModelPtr);
            _stopwatchUpdate.Stop();
        }

        /// <summary>
        /// With threading, this blocks until the worker finishes the pass released by the previous
        /// Draw, so mesh buffers are read only after that pass's native update and layer draw. The
        /// next pass is released only after the upload and the performance snapshot.
        /// </summary>
        public void Draw()
        {
            if (threading)
            {
                doneUpdate.WaitOne();
                _draw();
            }
            else
            {
                _nativeDraw();
                _draw();
            }

            gatherPerformanceCounter();
            wakeUpdateThread();
        }

        void _nativeDraw()
        {
            _stopwatchRender.Start();
            NativeInterface.ecdDrawEachLayer(InternalModelPtr);
            _stopwatchRender.Stop();
        }

        /// <summary>
        /// Indexed like _euclidMeshList and filled through GetStencilIds by enabled meshes that
        /// have stencils; a true entry keeps an UpdateOnly mesh uploaded.
        /// </summary>
        bool[] hasEnableMaskedMesh;

        /// <summary>
        /// Two passes over the meshes. The first settles every status and collects stencil flags,
        /// so the second sees complete flags even when a mask mesh comes before the mesh that uses
        /// it. Discard meshes are skipped, and UpdateOnly meshes are uploaded only when flagged,
        /// yet FinalizeRenderer still runs for every mesh.
        /// </summary>
        void _draw()
        {
            _stopwatchRender.Start();
            // Cleared each frame so that flags set by meshes that are no longer enabled do not
            // carry over.
            Array.Clear(hasEnableMaskedMesh, 0, hasEnableMaskedMesh.Length);
            foreach (var mesh in _euclidMeshList)
            {
                mesh.UpdateShowing();
                if (mesh.status == EuclidMesh.MeshStatus.Enabled && mesh.HasStencil())
                {
                    mesh.GetStencilIds(hasEnableMaskedMesh);
                }
            }

            for (var index = 0; index < _euclidMeshList.Length; index++)
            {
                var mesh = _euclidMeshList[index];
                var currentMeshStatus = mesh.status;
                if (currentMeshStatus == EuclidMesh.MeshStatus.Discard) { continue; }

                if (currentMeshStatus == EuclidMesh.MeshStatus.UpdateOnly && !hasEnableMaskedMesh[index])
                {
                    continue;
                }

                mesh.PrepareToUpload();
                mesh.UpdatePositions();

                if (currentMeshStatus == EuclidMesh.MeshStatus.Enabled && mesh.HasStencil())
                {
                    mesh.EnableStencilRenderer(_euclidMeshList);
                }
            }
            foreach (var mesh in _euclidMeshList)
            {
                mesh.FinalizeRenderer();
            }
            _stopwatchRender.Stop();
        }

        private struct TempParameterKeyValuePair
        {
            public string name;
            public float value;
        }

        /// <summary>
        /// Parameter writes buffered while threading, keyed by name with ordinal string comparison,
        /// where the last write wins. The capacity is the native parameter count and does not cap
        /// the list.
        /// </summary>
        List<TempParameterKeyValuePair> pendingParameter;

        void ensureParameterTempBuffer()
        {
            var parameterCounts = NativeInterface.ecdGetParameterNum(InternalModelPtr);
            pendingParameter = new List<TempParameterKeyValuePair>();
            pendingParameter.Capacity = parameterCounts;
        }

        Vector3 pendingEuler;

        /// <summary>
        /// With threading, returns the value passed on the previous call and keeps this one, so the
        /// result lags by one call; the first threaded call can return Vector3.zero. Without
        /// threading it returns its input but still records it, so switching threading on returns
        /// the latest input.
        /// </summary>
        public Vector3 AdjustEulerAngle(Vector3 value)
        {
            var inputValue = threading ? pendingEuler : value;
            pendingEuler = value;
            return inputValue;
        }

        int findPendingIndex(string name)
        {
            for (int i = 0, num = pendingParameter.Count; i < num; i++)
            {
                if (pendingParameter[i].name == name)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// With threading, the value is held until wakeUpdateThread flushes it while the worker is
        /// idle; setting the same name twice in one frame keeps only the latest value.
        /// </summary>
        public void SetParameterValue(string parameterName, float value)
        {
            if (!threading)
            {
                _setParameterValue(parameterName, value);
                return;
            }

            var index = findPendingIndex(parameterName);
            if (index == -1)
            {
                pendingParameter.Add(new TempParameterKeyValuePair
                {
                    name = parameterName,
                    value = value,
                });
                return;
            }

            pendingParameter[index] = new TempParameterKeyValuePair
            {
                name = parameterName,
                value = value,
            };
        }

        void _setParameterValue(string parameterName, float value)
        {
            NativeInterface.ecdSetParameterValue(InternalModelPtr, parameterName, value);
        }

        /// <summary>
        /// With threading, a value buffered this frame is returned first, so a caller reads back
        /// what it just set before it reaches native code. Otherwise the native value is read.
        /// </summary>
        public float GetParameterValue(string parameterName)
        {
            if (threading)
            {
                var index = findPendingIndex(parameterName);
                if (index != -1)
                {
                    return pendingParameter[index].value;
                }
            }

            return NativeInterface.ecdGetParameterValue(InternalModelPtr, parameterName);
        }

        /// <summary>
        /// Called only from wakeUpdateThread, before the bone values are applied; the buffer is
        /// then cleared.
        /// </summary>
        void ApplyPendingParameterValues()
        {
            for (int i = 0, num = pendingParameter.Count; i < num; i++)
            {
                _setParameterValue(pendingParameter[i].name, pendingParameter[i].value);
            }

            pendingParameter.Clear();
        }

        public ParameterInfo[] GetParametersInfo()
        {
            return body.GetParametersInfo();
        }

        /// <summary>
        /// Artmesh queries take indices from 0 to GetArtmeshesNum() - 1, the range InitContext uses
        /// when it creates one EuclidMesh per index. The stencil getters forward to the native
        /// clipping-mask queries.
        /// </summary>
        public int GetArtmeshesNum()
        {
            return NativeInterface.ecdGetArtmeshesNum(InternalModelPtr);
        }

        public int GetArtmeshTextureIndex(int index)
        {
            return NativeInterface.ecdGetArtmeshTextureIndex(InternalModelPtr, index);
        }

        public string GetArtmeshId(int index)
        {
            return NativeInterface.ecdGetArtmeshId(InternalModelPtr, index);
        }

        public int GetArtmeshSortingOrder(int index)
        {
            return NativeInterface.ecdGetArtmeshSortingOrder(InternalModelPtr, index);
        }

        public bool GetArtmeshNeedToDraw(int index)
        {
            return NativeInterface.ecdGetArtmeshNeedToDraw(InternalModelPtr, index);
        }

        public int GetArtmeshBlendMode(int index)
        {
            return NativeInterface.ecdGetArtmeshBlendMode(InternalModelPtr, index);
        }

        public bool HasArtMeshDepthInfo(int index)
        {
            return NativeInterface.ecdHasArtmeshDepthInfo(InternalModelPtr, index);
        }

        public float GetArtmeshStencilThreshold(int index)
        {
            return NativeInterface.ecdGetArtmeshClippingMaskThreshold(InternalModelPtr, index);
        }

        public int GetArtmeshStencilNum(int index)
        {
            return NativeInterface.ecdGetArtmeshClippingMaskNum(InternalModelPtr, index);
        }

        public string GetArtmeshStencilId(int index, int stencilIndex)
        {
            return NativeInterface.ecdGetArtmeshClippingMaskId(InternalModelPtr, index, stencilIndex);
        }

        public IntPtr GetArtmeshStencilOverlaps(int index)
        {
            return NativeInterface.ecdGetArtmeshClippingMaskOverlaps(InternalModelPtr, index);
        }

        public uint GetArtmeshVertexCount(int index)
        {
            return NativeInterface.ecdGetArtmeshVertexCount(InternalModelPtr, index);
        }

        public uint GetArtmeshTriangleCount(int index)
        {
            return NativeInterface.ecdGetArtmeshTriangleCount(InternalModelPtr, index);
        }

        public IntPtr GetArtmeshVertexBuffer(int index)
        {
            return NativeInterface.ecdGetArtmeshVertexBuffer(InternalModelPtr, index);
        }

        public IntPtr GetArtmeshIndicesBuffer(int index)
        {
            return NativeInterface.ecdGetArtmeshIndicesBuffer(InternalModelPtr, index);
        }

        public IntPtr GetArtmeshUVsBuffer(int index)
        {
            return NativeInterface.ecdGetArtmeshUVsBuffer(InternalModelPtr, index);
        }

        public Rect GetArtmeshBounds(int index)
        {
            return NativeInterface.ecdGetArtmeshBounds(InternalModelPtr, index);
        }

        public uint GetArtmeshSubmeshCount(int index)
        {
            return NativeInterface.ecdGetArtmeshSubmeshCount(InternalModelPtr, index);
        }

        public float GetArtmeshSubmeshOpacity(int index, int sindex)
        {
            return NativeInterface.ecdGetArtmeshSubmeshOpacity(InternalModelPtr, index, sindex);
        }

        public uint GetArtmeshSubmeshVertexCount(int index, int sindex)
        {
            return NativeInterface.ecdGetArtmeshSubmeshVertexCount(InternalModelPtr, index, sindex);
        }

        public uint GetArtmeshSubmeshTriangleCount(int index, int sindex)
        {
            return NativeInterface.ecdGetArtmeshSubmeshTriangleCount(InternalModelPtr, index, sindex);
        }

        /// <summary>
        /// Bone queries take indices from 0 to GetBonesNum() - 1, and InitializeBones stores these
        /// indices as TargetBone.id.
        /// </summary>
        public int GetBonesNum()
        {
            return NativeInterface.ecdGetBonesNum(InternalModelPtr);
        }

        public string GetBoneName(int index)
        {
            return NativeInterface.ecdGetBoneName(InternalModelPtr, index);
        }

        public string GetBoneTargetJointName(int index)
        {
            return NativeInterface.ecdGetBoneTargetJointName(InternalModelPtr, index);
        }

        public NativeInterface.ecdPhysicsPointType_t GetBonePointType(int index)
        {
            return NativeInterface.ecdGetBonePointType(InternalModelPtr, index);
        }

        //======== debug interfaces ===============================================
        public NativeInterface.__ecddJointInfo_t debug_GetJointPosition(int index)
        {
            return NativeInterface.ecddGetJointPosition(InternalModelPtr, index);
        }

        #region IDisposable Support

        bool disposed = false;

        /// <summary>
        /// Both Dispose() and the finalizer reach here. disposing is not read, so either path joins
        /// the worker and releases the native handle, and the disposed flag makes any later call do
        /// nothing.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (disposed) return;
            disposed = true;

            // The flag is set before waking the worker, so the worker sees it after WaitOne and
            // leaves the loop instead of running another frame. It is joined before the release,
            // since it may still be in the frame that the last Draw released.
            if (workerThread != null)
            {
                terminateWorker = true;
                workerGoAhead.Set();
                workerThread.Join();
            }

            NativeInterface.ecdRelease(InternalModelPtr);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~EuclidModelNative()
        {
            Dispose(false);
        }

        #endregion

    }
}
