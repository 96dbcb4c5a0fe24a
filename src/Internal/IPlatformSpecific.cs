/*
 * Declares everything a platform layer offers the tracking code: camera control, the tracker's
 * start and release, tracking of one frame, and reading the results of that frame. The results are
 * pose, action units, feature points and a face mesh. It also covers a native texture update and a
 * CPU benchmark. The example and the tests call Track before reading results on the same instance.
 */
using System;

namespace TortaRix.Selfie.Internal
{
    internal interface IPlatformSpecific
    {
        void CloseCamera();
        void Get3DData(out float tx, out float ty, out float tz, out float rx, out float ry, out float rz);
        int GetActionUnitCount();
        bool GetActionUnitUsed(int index);
        void GetActionUnitValues(float[] values);
        float GetCameraFocus();
        void GetCameraFrameSize(out int actualWidth, out int actualHeight);
        /// <summary>
        /// The length is the buffer size in bytes, and the tests expect false when it is shorter
        /// than width * height * 4.
        /// </summary>
        bool GetCameraFrame(IntPtr array, int length);
        bool GetFaceMeshDescription(out int vertexNumber, out int triangleNumber);
        bool GetFaceMesh(IntPtr vertices, IntPtr triangles, IntPtr texCoords);
        /// <summary>
        /// The positions array receives two floats per point here and three per point in the 3D
        /// variants.
        /// </summary>
        bool GetFeaturePoints2D(int number, int[] groups, int[] indices, float[] positions);
        bool GetFeaturePoints3D(int number, int[] groups, int[] indices, float[] positions);
        bool GetFeaturePoints3DRel(int number, int[] groups, int[] indices, float[] positions);
        bool InitTracker(string config);
        bool IsSupported();
        void OpenCamera(int preferredWidth, int preferredHeight, int preferredFPS);
        void ReleaseTracker();
        /// <summary>
        /// The tests expect 1 when a face was found and 0 otherwise.
        /// </summary>
        int Track(IntPtr ptr, int width, int height);
        string GetVisageVersion();
        void SetNativeTextureUpdateProperties(IntPtr textureHandle, IntPtr pixelBuffer, int width, int height);
        /// <summary>
        /// The pointer returned here is called as an unmanaged function that takes an int event id.
        /// </summary>
        IntPtr GetNativeTextureUpdatePtr();
        float GetCpuScore(int iterations);
    }
}
