/*
 * Provides the Android implementation of IPlatformSpecific by forwarding each method one to one to
 * a P/Invoke entry point of the native face tracker library, declared in the nested Extern class.
 * The wrapper keeps no fields and adds no checks, conversion or error handling. Every argument,
 * buffer and result crosses the boundary unchanged. Any order of calls the native side needs must
 * therefore be kept by callers of this class.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

namespace TortaRix.Selfie
{
    using Internal;

    [PlatformSpecificExterns]
    internal class Android : IPlatformSpecific
    {
        /// <summary>
        /// The constructor does nothing, so creating an instance touches no native code. The
        /// library is loaded lazily, on the first call into an Extern method.
        /// </summary>
        public Android()
        {}

        public void CloseCamera()
        {
            Extern._ussn_closeCamera();
        }

        public void Get3DData(out float tx, out float ty, out float tz, out float rx, out float ry, out float rz)
        {
            // All six values are out parameters written by the native call. None of them is read
            // before the call.
            Extern._ussn_get3DData(out tx, out ty, out tz, out rx, out ry, out rz);
        }

        public int GetActionUnitCount()
        {
            return Extern._ussn_getActionUnitCount();
        }

        public bool GetActionUnitUsed(int index)
        {
            return Extern._ussn_getActionUnitUsed(index);
        }

        public void GetActionUnitValues(float[] values)
        {
            // The array is marshalled as a pointer to its first element with no length. The caller
            // must size it for as many values as the native side writes, because nothing here
            // checks it.
            Extern._ussn_getActionUnitValues(values);
        }

        public float GetCameraFocus()
        {
            return Extern._ussn_getCameraFocus();
        }

        public void GetCameraFrameSize(out int actualWidth, out int actualHeight)
        {
            // Both sizes come back from the native side as out parameters. They may differ from
            // the preferred width and height given to OpenCamera.
            Extern._ussn_getCameraFrameSize(out actualWidth, out actualHeight);
        }
        
        public bool GetCameraFrame(IntPtr array, int length)
        {
            // length is the only bound the native side receives for array. The caller must keep
            // the memory behind array allocated, and at least that large, for the whole call.
            return Extern._ussn_getCameraFrame(array, length);
        }
        
        public bool GetFaceMeshDescription(out int vertexNumber, out int triangleNumber)
        {
            return Extern._ussn_getFaceMeshDescription(out vertexNumber, out triangleNumber);
        }

        public bool GetFaceMesh(IntPtr vertices, IntPtr triangles, IntPtr texCoords)
        {
            // No sizes travel with these three caller-owned pointers. Each buffer must already be
            // large enough for whatever the native side writes into it.
            return Extern._ussn_getFaceMesh(vertices, triangles, texCoords);
        }

        public bool GetFeaturePoints2D(int number, int[] groups, int[] indices, float[] positions)
        {
            // number is passed alongside three arrays that carry no length of their own, so it is
            // the only count the native side receives. The caller must make each array large
            // enough for that count.
            return Extern._ussn_getFeaturePoints2D(number, groups, indices, positions);
        }

        public bool GetFeaturePoints3D(int number, int[] groups, int[] indices, float[] positions)
        {
            return Extern._ussn_getFeaturePoints3D(number, groups, indices, positions);
        }

        public bool GetFeaturePoints3DRel(int number, int[] groups, int[] indices, float[] positions)
        {
            return Extern._ussn_getFeaturePoints3DRel(number, groups, indices, positions);
        }

        public bool InitTracker(string config)
        {
            return Extern._ussn_initTracker(config);
        }
        
        public bool IsSupported()
        {
            return Extern._ussn_isSupported();
        }

        public void OpenCamera(int preferredWidth, int preferredHeight, int preferredFPS)
        {
            Extern._ussn_openCamera(preferredWidth, preferredHeight, preferredFPS); 
        }

        public void ReleaseTracker()
        {
            Extern._ussn_releaseTracker();
        }

        public int Track(IntPtr ptr, int width, int height)
        {
            // The frame pointer goes over with only a width and height, with no byte length or
            // pixel format. The buffer layout must therefore match what the native tracker reads.
            // The int result is returned as is.
            return Extern._ussn_track(ptr, width, height);
        }
        
        public string GetVisageVersion()
        {
            return Extern._ussn_getVisageVersion();
        }
        
        public void SetNativeTextureUpdateProperties(IntPtr textureHandle, IntPtr pixelBuffer, int width, int height)
        {
            Extern._ussn_setNativeTextureUpdateProperties(textureHandle, pixelBuffer, width, height);
        }

        public IntPtr GetNativeTextureUpdatePtr()
        {
            // The returned pointer is passed back unchanged and is never dereferenced on the
            // managed side.
            return Extern._ussn_getNativeTextureUpdatePtr();
        }
        
        public float GetCpuScore(int iterations)
        {
            return Extern._ussn_getCpuScore(iterations);
        }

        /// <summary>
        /// Default marshalling applies to every declaration here. bool results are read as a
        /// four-byte native integer where any nonzero value means true. The config string of
        /// _ussn_initTracker is converted to a native string only for the duration of the call.
        /// </summary>
        private static class Extern
        {
            /// <summary>
            /// On Android, Mono resolves this name to the shared library libTortaRixFaceTracker.so,
            /// so renaming the native library requires changing this constant.
            /// </summary>
            private const string dllImportTarget = "TortaRixFaceTracker";

            [DllImport (dllImportTarget)]
            public static extern bool _ussn_isSupported();

            [DllImport (dllImportTarget)]
            public static extern int _ussn_track(IntPtr ptr, int width, int height);

            [DllImport (dllImportTarget)]
            public static extern void _ussn_get3DData(out float tx, out float ty, out float tz, out float rx, out float ry, out float rz);

            [DllImport (dllImportTarget)]
            public static extern float _ussn_getCameraFocus();

            [DllImport (dllImportTarget)]
            public static extern int _ussn_getActionUnitCount();

            [DllImport (dllImportTarget)]
            public static extern bool _ussn_getActionUnitUsed(int index);

            [DllImport (dllImportTarget)]
            public static extern void _ussn_getActionUnitValues(float[] values);

            [DllImport (dllImportTarget)]
            public static extern bool _ussn_getFeaturePoints2D(int number, int[] groups, int[] indices, float[] positions);

            [DllImport (dllImportTarget)]
            public static extern bool _ussn_getFeaturePoints3D(int number, int[] groups, int[] indices, float[] positions);

            [DllImport (dllImportTarget)]
            public static extern bool _ussn_getFeaturePoints3DRel(int number, int[] groups, int[] indices, float[] positions);

            [DllImport (dllImportTarget)]
            public static extern void _ussn_releaseTracker();

            [DllImport (dllImportTarget)]
            public static extern bool _ussn_getFaceMeshDescription(out int vertexNumber, out int triangleNumber);

            [DllImport (dllImportTarget)]
            public static extern bool _ussn_getFaceMesh(IntPtr vertices, IntPtr triangles, IntPtr texCoords);

            [DllImport (dllImportTarget)]
            public static extern bool _ussn_initTracker(string config);

            [DllImport (dllImportTarget)]
            public static extern void _ussn_openCamera(int preferredWidth, int preferredHeight, int preferredFPS);

            [DllImport (dllImportTarget)]
            public static extern void _ussn_closeCamera();

            [DllImport (dllImportTarget)]
            public static extern void _ussn_getCameraFrameSize(out int actualWidth, out int actualHeight);

            [DllImport (dllImportTarget)]
            public static extern bool _ussn_getCameraFrame(IntPtr array, int length);
            
            /// <summary>
            /// For a string return value, the marshaller copies the native characters into a
            /// managed string and then frees the native buffer. The native side must therefore
            /// return memory that the marshaller is allowed to free.
            /// </summary>
            [DllImport (dllImportTarget)]
            public static extern string _ussn_getVisageVersion();
            
            [DllImport (dllImportTarget)]
            public static extern void _ussn_setNativeTextureUpdateProperties(IntPtr textureHandle, IntPtr pixelBuffer, int width, int height);

            [DllImport (dllImportTarget)]
            public static extern IntPtr _ussn_getNativeTextureUpdatePtr();
            
            [DllImport (dllImportTarget)]
            public static extern float _ussn_getCpuScore(int iterations);
        }
    }
}
