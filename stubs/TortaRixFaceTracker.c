/* Stand-in for the native tracker libTortaRixFaceTracker.so with the device's camera: the camera
 * draws a bright square on a dark ground, the tracker takes a frame's bright pixels for the face. */
#include <string.h>
#include <time.h>

#define FACE_METRES 0.15f

static int started, cam_w, cam_h, frame_no, texture_w, texture_h;
static unsigned char *texture_pixels;
/* The face in the last tracked frame: its square in pixels and the head's translation. */
static struct { int found, x, y, size, w, h; float pose[3]; } face;

static void draw(unsigned char *rgba, int w, int h, int n)
{
    int side = (w < h ? w : h) / 4, x0 = (w - side) * (2 + n % 4) / 8, y0 = (h - side) / 2;
    for (int i = 0; i < w * h; i++)
    {
        int x = i % w, y = i / w, in = x >= x0 && x < x0 + side && y >= y0 && y < y0 + side;
        memset(rgba + 4 * i, in ? 230 : 20, 3);
        rgba[4 * i + 3] = 255;
    }
}

int _ussn_isSupported(void) { return 1; }

char *_ussn_getVisageVersion(void) { return strdup("stand-in 1.0"); }

int _ussn_initTracker(const char *config)
{
    return started = config != NULL && config[0] != '\0';
}

void _ussn_releaseTracker(void)
{
    started = 0;
    memset(&face, 0, sizeof face);
    texture_pixels = NULL;
}

void _ussn_openCamera(int w, int h, int fps)
{
    cam_w = w;
    cam_h = h;
    frame_no = 0;
}

void _ussn_closeCamera(void) { cam_w = cam_h = 0; }

void _ussn_getCameraFrameSize(int *w, int *h)
{
    *w = cam_w;
    *h = cam_h;
}

float _ussn_getCameraFocus(void) { return (float)cam_w; }

int _ussn_getCameraFrame(unsigned char *rgba, int length)
{
    if (cam_w == 0 || length < cam_w * cam_h * 4)
        return 0;
    draw(rgba, cam_w, cam_h, frame_no++);
    return 1;
}

/* The face: the run of bright pixels from the first; the pose: a pinhole camera's, focal length w. */
int _ussn_track(const unsigned char *rgba, int w, int h)
{
    int i = 0;
    if (!started)
        return face.found = 0;
    while (i < w * h && rgba[4 * i] < 128)
        i++;
    if (i == w * h)
        return face.found = 0;
    face.x = i % w;
    face.y = i / w;
    for (face.size = 0; face.x + face.size < w && rgba[4 * (i + face.size)] >= 128; face.size++)
    {}
    face.w = w;
    face.h = h;
    face.pose[2] = (float)w * FACE_METRES / face.size;
    face.pose[0] = (face.x + face.size / 2.0f - w / 2.0f) * face.pose[2] / w;
    face.pose[1] = (h / 2.0f - face.y - face.size / 2.0f) * face.pose[2] / w;
    return face.found = 1;
}

void _ussn_get3DData(float *tx, float *ty, float *tz, float *rx, float *ry, float *rz)
{
    *tx = face.pose[0];
    *ty = face.pose[1];
    *tz = face.pose[2];
    *rx = *ry = *rz = 0;
}

int _ussn_getActionUnitCount(void) { return 3; }

int _ussn_getActionUnitUsed(int index) { return index >= 0 && index < 3; }

void _ussn_getActionUnitValues(float *values) { memcpy(values, face.pose, sizeof face.pose); }

/* The face's point (u, v), from 0 to 1: in the frame, y up (mode 0); in metres from the head (1)
 * or from the camera (2). */
static void point(float u, float v, float *out, int mode)
{
    if (mode == 0)
    {
        out[0] = (face.x + u * face.size) / face.w;
        out[1] = 1 - (face.y + v * face.size) / face.h;
        return;
    }
    const float *head = mode == 2 ? face.pose : (const float[3]){ 0 };
    out[0] = (u - 0.5f) * FACE_METRES + head[0];
    out[1] = (0.5f - v) * FACE_METRES + head[1];
    out[2] = head[2];
}

static int feature_points(int number, const int *groups, const int *indices, float *positions, int mode)
{
    for (int i = 0; face.found && i < number; i++)
        point(indices[i] % 3 / 2.0f, groups[i] % 3 / 2.0f, positions + (mode ? 3 : 2) * i, mode);
    return face.found;
}

int _ussn_getFeaturePoints2D(int number, const int *groups, const int *indices, float *positions)
{
    return feature_points(number, groups, indices, positions, 0);
}

int _ussn_getFeaturePoints3D(int number, const int *groups, const int *indices, float *positions)
{
    return feature_points(number, groups, indices, positions, 2);
}

int _ussn_getFeaturePoints3DRel(int number, const int *groups, const int *indices, float *positions)
{
    return feature_points(number, groups, indices, positions, 1);
}

int _ussn_getFaceMeshDescription(int *vertices, int *triangles)
{
    *vertices = 4 * face.found;
    *triangles = 2 * face.found;
    return face.found;
}

/* A quad over the face's corners, with the frame's points under them as texture coordinates. */
int _ussn_getFaceMesh(float *vertices, int *triangles, float *tex_coords)
{
    static const int quad[6] = { 0, 1, 2, 0, 2, 3 };
    if (!face.found)
        return 0;
    for (int i = 0; i < 4; i++)
    {
        point(i == 1 || i == 2, i >= 2, tex_coords + 2 * i, 0);
        point(i == 1 || i == 2, i >= 2, vertices + 3 * i, 1);
    }
    memcpy(triangles, quad, sizeof quad);
    return 1;
}

static void render_event(int event_id)
{
    if (texture_pixels && frame_no > 0)
        draw(texture_pixels, texture_w, texture_h, frame_no - 1);
}

void _ussn_setNativeTextureUpdateProperties(void *texture, unsigned char *pixels, int w, int h)
{
    texture_pixels = pixels;
    texture_w = w;
    texture_h = h;
}

void *_ussn_getNativeTextureUpdatePtr(void) { return (void *)render_event; }

float _ussn_getCpuScore(int iterations)
{
    struct timespec start, end;
    volatile float x = 1;
    clock_gettime(CLOCK_MONOTONIC, &start);
    for (int i = 0; i < iterations * 1000; i++)
        x = x * 1.0001f + 0.5f;
    clock_gettime(CLOCK_MONOTONIC, &end);
    double ms = (end.tv_sec - start.tv_sec) * 1e3 + (end.tv_nsec - start.tv_nsec) / 1e6 + 1e-6;
    return iterations > 0 ? (float)(iterations / ms) : 0;
}
