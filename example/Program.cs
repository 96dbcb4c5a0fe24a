/*
 * Runs one session of the platform interface from the command line, taking the tracker config,
 * then the camera width and height. It starts the tracker first and returns 1 if that fails.
 * Otherwise it opens the camera, tracks three frames into one reused buffer and prints each pose.
 * It then prints action units, feature points, the face mesh, one texture pixel and a CPU score.
 * Last it closes the camera and releases the tracker, returning 0.
 */
using System;
using System.Runtime.InteropServices;
using TortaRix.Selfie;
using TortaRix.Selfie.Internal;

// The host's part. Arguments: tracker config, camera width and height.
IPlatformSpecific platform = new Android();
Console.WriteLine($"supported: {platform.IsSupported()}, version: {platform.GetVisageVersion()}");
// Returning here comes before the camera is opened, so nothing needs closing on this path.
if (!platform.InitTracker(args[0]))
{
    Console.WriteLine("the tracker did not start");
    return 1;
}

platform.OpenCamera(int.Parse(args[1]), int.Parse(args[2]), 30);
// The camera is asked for a size, and the size it actually delivers is read back, so the buffer
// below fits the frames it hands out.
platform.GetCameraFrameSize(out int width, out int height);
Console.WriteLine($"camera: {width} x {height}, focus {platform.GetCameraFocus()}");
// Four bytes per pixel, so a 640 x 480 camera gives 640 * 480 * 4 = 1,228,800 bytes.
int length = width * height * 4;
IntPtr frame = Marshal.AllocHGlobal(length);
for (int i = 0; i < 3; i++)
{
    // The same unmanaged buffer is overwritten on every pass, so only the last frame stays in it.
    platform.GetCameraFrame(frame, length);
    int status = platform.Track(frame, width, height);
    platform.Get3DData(out float tx, out float ty, out float tz, out float rx, out float ry, out float rz);
    Console.WriteLine($"frame {i}: status {status}, position ({tx}, {ty}, {tz}), rotation ({rx}, {ry}, {rz})");
}

// The array is sized by the reported count, so the next call has one slot per action unit.
var values = new float[platform.GetActionUnitCount()];
platform.GetActionUnitValues(values);
for (int i = 0; i < values.Length; i++)
{
    Console.WriteLine($"action unit {i}: used {platform.GetActionUnitUsed(i)}, value {values[i]}");
}

// Three points, each picked by the group and index at the same position in both arrays.
int[] groups = { 0, 1, 2 }, indices = { 0, 1, 2 };
// Nine floats hold three points of x, y and z, so one buffer serves all three calls below.
var positions = new float[9];
platform.GetFeaturePoints2D(3, groups, indices, positions);
// The 2D call fills only two floats per point, so only the first six are printed.
Console.WriteLine($"feature points 2D: {string.Join(", ", positions[..6])}");
platform.GetFeaturePoints3D(3, groups, indices, positions);
Console.WriteLine($"feature points 3D: {string.Join(", ", positions)}");
platform.GetFeaturePoints3DRel(3, groups, indices, positions);
Console.WriteLine($"feature points 3D relative: {string.Join(", ", positions)}");

platform.GetFaceMeshDescription(out int vertexNumber, out int triangleNumber);
// Twelve bytes per vertex hold three 4-byte floats, twelve per triangle hold three ints and eight
// per texture coordinate hold two floats. The quad from the tests, with 4 vertices and 2
// triangles, needs 48, 24 and 32 bytes.
IntPtr vertices = Marshal.AllocHGlobal(vertexNumber * 12);
platform.GetFaceMesh(vertices, Marshal.AllocHGlobal(triangleNumber * 12), Marshal.AllocHGlobal(vertexNumber * 8));
var vertexValues = new float[vertexNumber * 3];
Marshal.Copy(vertices, vertexValues, 0, vertexValues.Length);
Console.WriteLine($"face mesh: {vertexNumber} vertices, {triangleNumber} triangles: {string.Join(", ", vertexValues)}");

IntPtr pixels = Marshal.AllocHGlobal(length);
platform.SetNativeTextureUpdateProperties(IntPtr.Zero, pixels, width, height);
// The pointer is wrapped in the RenderEvent delegate and called with event id 1, the id the tests
// also use.
Marshal.GetDelegateForFunctionPointer<RenderEvent>(platform.GetNativeTextureUpdatePtr())(1);
// The offset is the middle row times the width plus the middle column, times 4 bytes. For 640 x
// 480 it is (240 * 640 + 320) * 4 = 615,680, and the pixel is printed as eight hex digits.
Console.WriteLine($"texture pixel at the centre: {Marshal.ReadInt32(pixels, (height / 2 * width + width / 2) * 4):X8}");

Console.WriteLine($"CPU score: {platform.GetCpuScore(1000)}");
platform.CloseCamera();
platform.ReleaseTracker();
return 0;

/// <summary>
/// Matches the int-in, void-out signature that the texture update pointer is called with.
/// </summary>
internal delegate void RenderEvent(int eventId);
