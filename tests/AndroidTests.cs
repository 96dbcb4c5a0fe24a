/*
 * Checks the Android implementation through the interface by feeding it synthetic frames and
 * comparing the numbers it returns. TrackFace has to succeed before pose, action units, feature
 * points or mesh are read. The camera tests open and close the camera inside the test itself.
 */
using System;
using TortaRix.Selfie.Internal;
using Xunit;

namespace TortaRix.Selfie.Tests
{
    /// <summary>
    /// One class, as the tests share the native side's state.
    /// </summary>
    public unsafe class AndroidTests
    {
        private readonly IPlatformSpecific platform = new Android();

        private static void Near(float[] expected, float[] actual)
        {
            // The 0.0001 tolerance absorbs float rounding, so a computed 0.15 still matches the
            // literal.
            Assert.Equal(expected, actual, (a, b) => Math.Abs(a - b) < 0.0001f);
        }

        /// <summary>
        /// Tracks a black 100 x 100 frame with a bright square of size pixels, the face, at (40, 20).
        /// </summary>
        private int Track(int size)
        {
            var frame = new byte[100 * 100 * 4];
            for (int i = 0; i < size * size; i++)
            {
                // Only the first byte of each 4-byte pixel is set. For size 20 and i = 21 the
                // index is ((20 + 1) * 100 + 40 + 1) * 4 = 8564, so the square covers rows 20 to
                // 39 and columns 40 to 59.
                frame[((20 + i / size) * 100 + 40 + i % size) * 4] = 200;
            }
            // Pinning keeps the array from moving while the native side reads through the pointer.
            fixed (byte* ptr = frame)
            {
                return platform.Track((IntPtr)ptr, 100, 100);
            }
        }

        private void TrackFace()
        {
            // Because of the short circuit, Track runs only if the config loaded.
            Assert.True(platform.InitTracker("face.cfg") && Track(20) == 1);
        }

        [Fact]
        public void PlatformSupportAndVersion()
        {
            Assert.True(platform.IsSupported());
            Assert.StartsWith("stand-in", platform.GetVisageVersion());
        }

        [Fact]
        public void TrackerStartsOnAConfigAndStops()
        {
            // An empty config is refused.
            Assert.False(platform.InitTracker(""));
            TrackFace();
            platform.ReleaseTracker();
            // After release, the same frame no longer tracks.
            Assert.Equal(0, Track(20));
        }

        [Fact]
        public void CameraFillsTheCallersBuffer()
        {
            platform.OpenCamera(64, 48, 30);
            platform.GetCameraFrameSize(out int width, out int height);
            Assert.Equal((64, 48, 64f), (width, height, platform.GetCameraFocus()));
            var frame = new byte[64 * 48 * 4];
            fixed (byte* ptr = frame)
            {
                // A buffer one byte short is refused.
                Assert.False(platform.GetCameraFrame((IntPtr)ptr, frame.Length - 1));
                Assert.True(platform.GetCameraFrame((IntPtr)ptr, frame.Length));
                // Finding the value 230 shows that the camera wrote into the caller's memory.
                Assert.Contains((byte)230, frame);
                platform.CloseCamera();
                platform.GetCameraFrameSize(out width, out height);
                // Closing resets the reported size to zero.
                Assert.Equal((0, 0), (width, height));
            }
        }

        [Fact]
        public void TrackGivesTheHeadPose()
        {
            TrackFace();
            platform.Get3DData(out float tx, out float ty, out float tz, out float rx, out float ry, out float rz);
            Near(new[] { 0f, 0.15f, 0.75f, 0f, 0f, 0f }, new[] { tx, ty, tz, rx, ry, rz });
            // A size of 0 leaves the frame black, which gives status 0.
            Assert.Equal(0, Track(0));
        }

        [Fact]
        public void ActionUnitsComeFromTheFace()
        {
            TrackFace();
            Assert.Equal(3, platform.GetActionUnitCount());
            Assert.True(platform.GetActionUnitUsed(2));
            // Index 3 is one past the count of 3 and is answered with false.
            Assert.False(platform.GetActionUnitUsed(3));
            var values = new float[3];
            platform.GetActionUnitValues(values);
            Near(new[] { 0f, 0.15f, 0.75f }, values);
        }

        [Fact]
        public void FeaturePointsLieOnTheFace()
        {
            TrackFace();
            int[] groups = { 2 }, indices = { 2 };
            float[] positions2D = new float[2], positions3D = new float[3], positions3DRel = new float[3];
            Assert.True(platform.GetFeaturePoints2D(1, groups, indices, positions2D));
            Assert.True(platform.GetFeaturePoints3D(1, groups, indices, positions3D));
            Assert.True(platform.GetFeaturePoints3DRel(1, groups, indices, positions3DRel));
            // The spreads join 2 + 3 + 3 floats so all three results are compared at once.
            Near(new[] { 0.6f, 0.6f, 0.075f, 0.075f, 0.75f, 0.075f, -0.075f, 0f }, [.. positions2D, .. positions3D, .. positions3DRel]);
        }

        [Fact]
        public void FaceMeshIsAQuadOverTheFace()
        {
            TrackFace();
            Assert.True(platform.GetFaceMeshDescription(out int vertexNumber, out int triangleNumber));
            Assert.Equal((4, 2), (vertexNumber, triangleNumber));
            float[] vertices = new float[12], texCoords = new float[8];
            var triangles = new int[6];
            // Three arrays are pinned together because the mesh call writes into all of them.
            fixed (float* v = vertices, c = texCoords)
            fixed (int* t = triangles)
            {
                Assert.True(platform.GetFaceMesh((IntPtr)v, (IntPtr)t, (IntPtr)c));
            }
            // Four vertices with z = 0 form a square of side 0.15 centred on the origin.
            Near(new[] { -0.075f, 0.075f, 0, 0.075f, 0.075f, 0, 0.075f, -0.075f, 0, -0.075f, -0.075f, 0 }, vertices);
            // The two triangles split the quad along the diagonal from vertex 0 to vertex 2.
            Assert.Equal(new[] { 0, 1, 2, 0, 2, 3 }, triangles);
            Near(new[] { 0.4f, 0.8f, 0.6f, 0.8f, 0.6f, 0.6f, 0.4f, 0.6f }, texCoords);
        }

        [Fact]
        public void NativeTextureUpdateCopiesTheLatestFrame()
        {
            platform.OpenCamera(32, 24, 30);
            byte[] frame = new byte[32 * 24 * 4], pixels = new byte[frame.Length];
            fixed (byte* f = frame, p = pixels)
            {
                Assert.True(platform.GetCameraFrame((IntPtr)f, frame.Length));
                // The update is then invoked through an unmanaged function pointer with event 1,
                // and the test expects it to copy the last camera frame into pixels.
                platform.SetNativeTextureUpdateProperties(IntPtr.Zero, (IntPtr)p, 32, 24);
                ((delegate* unmanaged<int, void>)platform.GetNativeTextureUpdatePtr())(1);
                platform.ReleaseTracker();
            }
            platform.CloseCamera();
            Assert.Equal(frame, pixels);
        }

        [Fact]
        public void CpuScoreCountsRounds()
        {
            Assert.True(platform.GetCpuScore(100) > 0);
            // Zero iterations give a score of exactly zero.
            Assert.Equal(0f, platform.GetCpuScore(0));
        }
    }
}
