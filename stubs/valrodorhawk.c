/*
 * Stand-in for the native driver library of the Hawk depth camera (libvalrodorhawk), which is a
 * device's and can't be had here. It is not the driver: it plays one simulated device behind the
 * valrodor SDK's DllImports, with the structs laid out as the SDK marshals them.
 * - The device: one, at the address "usb:hawk-sim-0", opened once at a time; opening it resets
 *   its modes and settings. Setting the state callback reports it connected.
 * - Streams: colour (a moving RGB888 pattern: R follows x, G follows y, B moves with the frame
 *   index), depth (16-bit millimetres), IR and light IR (8-bit). IR and light IR follow the
 *   depth mode. Each read computes a fresh frame from its index, paced to the mode's fps within
 *   the read's timeout.
 * - Recordings: each frame a stream delivers while recording is appended as a RecordDataHeadInfo
 *   header followed by its pixels.
 * - The point cloud is the pinhole back-projection from the intrinsics handed in; the settings
 *   are kept in memory and answered OK.
 * Build: gcc -shared -fPIC -o libvalrodorhawk.so valrodorhawk.c -lpthread
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define STATUS_OK 0
#define STATUS_ERROR (-1)

enum { COLOR_FLAG = 1, DEPTH_FLAG = 2, IR_FLAG = 4, LIGHT_IR_FLAG = 8 };
enum { COLOR_STREAM = COLOR_FLAG, DEPTH_STREAM = DEPTH_FLAG };
enum { PIXEL_RGB888 = 1, PIXEL_DEPTH_16BIT = 2, PIXEL_GRAY_8BIT = 3 };
enum { DEVICE_CONNECTED = 0 };

typedef struct { int32_t pixelType, resolutionX, resolutionY, fps; } FrameMode;
typedef struct { int32_t vendorId, productId; char deviceAddress[64]; } DeviceInfo;
typedef struct { char firmwareVersion[32], hardwareVersion[32]; } Versions;
typedef struct { float liteIr[9], color[9]; } IntrinsicParams;
typedef struct { float x, y, z; } Point3D;
typedef struct {
    int32_t type, pixelType;
    uint32_t width, height, fps, dataSize, frameIndex;
    uint64_t timeStamp;
    void *pData;
} ImageFrame;
typedef struct {
    uint32_t streamType, width, height, pixelType, frameIndex, dataSize;
    uint64_t timeStamp;
} RecordDataHeadInfo;
typedef void (*DeviceStateCallback)(const char *uri, int32_t state);

typedef struct Stream Stream;
typedef struct { FILE *file; int recording; Stream *stream; } Record;
struct Stream {
    int flag;
    uint32_t frameIndex;
    uint64_t nextFrameUs;
    Record *record;
    pthread_mutex_t lock;
};
typedef struct {
    int open;
    FrameMode colorMode, depthMode;
    Stream *streams[4];
    int32_t flagMode;
    uint32_t mirror, registration, denoise, fillHole, temperatureCompensation, colorAE;
    uint32_t colorExposure, colorGain, depthAE, slaveMode, depthExposure, depthGain;
    uint32_t depthElectricCurrent, frameSync;
    int64_t clockOffsetUs;
} Device;

static const DeviceInfo g_deviceInfo = { 0x1234, 0x5678, "usb:hawk-sim-0" };
static const IntrinsicParams g_intrinsics = {
    { 1000.0f, 1000.0f, 400.0f, 640.0f, 0.02f, -0.04f, 0.001f, 0.002f, 0.01f },
    { 1100.0f, 1100.0f, 402.0f, 636.0f, 0.03f, -0.05f, 0.002f, 0.001f, 0.02f } };
static const FrameMode g_colorModes[] = {
    { PIXEL_RGB888, 400, 640, 30 }, { PIXEL_RGB888, 640, 400, 30 }, { PIXEL_RGB888, 800, 1280, 15 } };
static const FrameMode g_depthModes[] = {
    { PIXEL_DEPTH_16BIT, 400, 640, 30 }, { PIXEL_DEPTH_16BIT, 200, 320, 30 },
    { PIXEL_DEPTH_16BIT, 800, 1280, 15 }, { PIXEL_DEPTH_16BIT, 640, 400, 30 },
    { PIXEL_DEPTH_16BIT, 320, 200, 30 }, { PIXEL_DEPTH_16BIT, 1280, 800, 15 } };
#define MODE_COUNT(modes) ((int)(sizeof(modes) / sizeof((modes)[0])))

static int g_initialised = 0;
static DeviceStateCallback g_callback = NULL;
static Device g_device;
static pthread_mutex_t g_deviceLock = PTHREAD_MUTEX_INITIALIZER;

static uint64_t clockUs(clockid_t clock)
{
    struct timespec ts;
    clock_gettime(clock, &ts);
    return (uint64_t)ts.tv_sec * 1000000u + (uint64_t)ts.tv_nsec / 1000u;
}

static Device *openDevice(void *device)
{
    return (device == &g_device && g_device.open) ? &g_device : NULL;
}

static int streamIndex(uint32_t flag)
{
    switch (flag) {
    case COLOR_FLAG: return 0;
    case DEPTH_FLAG: return 1;
    case IR_FLAG: return 2;
    case LIGHT_IR_FLAG: return 3;
    default: return -1;
    }
}

static FrameMode *streamFrameMode(Device *dev, uint32_t streamType)
{
    if (streamType == COLOR_STREAM) return &dev->colorMode;
    if (streamType == DEPTH_STREAM) return &dev->depthMode;
    return NULL;
}

static int supportedModes(uint32_t streamType, const FrameMode **modes)
{
    if (streamType == COLOR_STREAM) { *modes = g_colorModes; return MODE_COUNT(g_colorModes); }
    if (streamType == DEPTH_STREAM) { *modes = g_depthModes; return MODE_COUNT(g_depthModes); }
    return 0;
}

int valrodorInit(void)
{
    g_initialised = 1;
    return STATUS_OK;
}

int valrodorRelease(void)
{
    if (!g_initialised) return STATUS_ERROR;
    g_initialised = 0;
    g_callback = NULL;
    return STATUS_OK;
}

int valrodorSetDeviceStateCallback(DeviceStateCallback callback)
{
    if (!g_initialised) return STATUS_ERROR;
    g_callback = callback;
    if (g_callback) g_callback(g_deviceInfo.deviceAddress, DEVICE_CONNECTED);
    return STATUS_OK;
}

int valrodorGetDeviceList(const DeviceInfo **deviceList, int32_t *deviceCount)
{
    if (!g_initialised || !deviceList || !deviceCount) return STATUS_ERROR;
    *deviceList = &g_deviceInfo;
    *deviceCount = 1;
    return STATUS_OK;
}

int valrodorOpenDeviceByAddr(const char *deviceAddress, void **device)
{
    int status = STATUS_ERROR;
    if (!g_initialised || !deviceAddress || !device || strcmp(deviceAddress, g_deviceInfo.deviceAddress) != 0) {
        return STATUS_ERROR;
    }
    pthread_mutex_lock(&g_deviceLock);
    if (!g_device.open) {
        memset(&g_device, 0, sizeof(g_device));
        g_device.open = 1;
        g_device.colorMode = g_colorModes[0];
        g_device.depthMode = g_depthModes[0];
        g_device.flagMode = COLOR_FLAG | DEPTH_FLAG;
        g_device.colorAE = g_device.depthAE = 1;
        g_device.clockOffsetUs = -(int64_t)clockUs(CLOCK_REALTIME);
        *device = &g_device;
        status = STATUS_OK;
    }
    pthread_mutex_unlock(&g_deviceLock);
    return status;
}

int valrodorCloseStream(Stream *stream);

int valrodorCloseDevice(void *device)
{
    Device *dev = openDevice(device);
    if (!dev) return STATUS_ERROR;
    for (int i = 0; i < 4; ++i) {
        if (dev->streams[i]) valrodorCloseStream(dev->streams[i]);
    }
    dev->open = 0;
    return STATUS_OK;
}

int valrodorGetDeviceIntriscParams(void *device, IntrinsicParams *params)
{
    if (!openDevice(device) || !params) return STATUS_ERROR;
    *params = g_intrinsics;
    return STATUS_OK;
}

int valrodorGetCurrentDeviceInfo(void *device, DeviceInfo *deviceInfo)
{
    if (!openDevice(device) || !deviceInfo) return STATUS_ERROR;
    *deviceInfo = g_deviceInfo;
    return STATUS_OK;
}

int valrodorGetVersion(void *device, Versions *version)
{
    if (!openDevice(device) || !version) return STATUS_ERROR;
    memset(version, 0, sizeof(*version));
    strcpy(version->firmwareVersion, "sim-fw-1.0.0");
    strcpy(version->hardwareVersion, "sim-hw-1");
    return STATUS_OK;
}

int valrodorGetSupportStreamFrameMode(void *device, uint32_t streamType, const FrameMode **frameModes, int32_t *frameModeCount)
{
    const FrameMode *modes = NULL;
    int count = supportedModes(streamType, &modes);
    if (!openDevice(device) || !frameModes || !frameModeCount || count == 0) return STATUS_ERROR;
    *frameModes = modes;
    *frameModeCount = count;
    return STATUS_OK;
}

/* Only a mode from the supported list is taken. */
int valrodorSetStreamFrameMode(void *device, uint32_t streamType, const FrameMode *frameMode)
{
    Device *dev = openDevice(device);
    const FrameMode *modes = NULL;
    int count = supportedModes(streamType, &modes);
    if (!dev || !frameMode) return STATUS_ERROR;
    for (int i = 0; i < count; ++i) {
        if (memcmp(&modes[i], frameMode, sizeof(FrameMode)) == 0) {
            *streamFrameMode(dev, streamType) = modes[i];
            return STATUS_OK;
        }
    }
    return STATUS_ERROR;
}

const FrameMode *valrodorGetCurrentStramFrameMode(void *device, uint32_t streamType)
{
    Device *dev = openDevice(device);
    return dev ? streamFrameMode(dev, streamType) : NULL;
}

int valrodorSetStreamFlagMode(void *device, int32_t flagMode)
{
    Device *dev = openDevice(device);
    if (!dev || flagMode <= 0 || flagMode > (COLOR_FLAG | DEPTH_FLAG | IR_FLAG | LIGHT_IR_FLAG)) return STATUS_ERROR;
    dev->flagMode = flagMode;
    return STATUS_OK;
}

/* Opening a stream that is already open hands back the same stream. */
int valrodorOpenStream(void *device, uint32_t streamFlag, Stream **stream)
{
    Device *dev = openDevice(device);
    int index = streamIndex(streamFlag);
    if (!dev || index < 0 || !stream) return STATUS_ERROR;
    if (!dev->streams[index]) {
        Stream *s = calloc(1, sizeof(Stream));
        if (!s) return STATUS_ERROR;
        s->flag = (int)streamFlag;
        s->nextFrameUs = clockUs(CLOCK_MONOTONIC);
        pthread_mutex_init(&s->lock, NULL);
        dev->streams[index] = s;
    }
    *stream = dev->streams[index];
    return STATUS_OK;
}

int valrodorCloseStream(Stream *stream)
{
    int index = stream ? streamIndex((uint32_t)stream->flag) : -1;
    if (index < 0 || g_device.streams[index] != stream) return STATUS_ERROR;
    g_device.streams[index] = NULL;
    if (stream->record) {
        stream->record->recording = 0;
        stream->record->stream = NULL;
    }
    pthread_mutex_destroy(&stream->lock);
    free(stream);
    return STATUS_OK;
}

static void fillFrame(const Stream *s, ImageFrame *frame)
{
    uint8_t *data = frame->pData;
    uint32_t w = frame->width, h = frame->height, n = frame->frameIndex;
    for (uint32_t y = 0; y < h; ++y) {
        for (uint32_t x0 = 0; x0 < w; ++x0) {
            uint32_t x = g_device.mirror ? w - 1 - x0 : x0;
            size_t i = (size_t)y * w + x0;
            switch (s->flag) {
            case COLOR_FLAG:
                data[i * 3 + 0] = (uint8_t)(x * 255 / (w - 1));
                data[i * 3 + 1] = (uint8_t)(y * 255 / (h - 1));
                data[i * 3 + 2] = (uint8_t)((x + y + n * 8) & 0xff);
                break;
            case DEPTH_FLAG:
                ((uint16_t *)data)[i] = (uint16_t)(500 + x + y + (n % 100) * 5);
                break;
            case IR_FLAG:
                data[i] = (uint8_t)((x ^ y) + n);
                break;
            default:
                data[i] = (uint8_t)(x + n * 4);
                break;
            }
        }
    }
}

/* A frame is one block: the header, then its pixels. valrodorReleaseFrame frees it. */
int valrodorReadFrame(Stream *stream, ImageFrame **frame, int32_t timeout)
{
    if (!stream || !frame || !openDevice(&g_device)) return STATUS_ERROR;
    uint64_t now = clockUs(CLOCK_MONOTONIC);
    if (stream->nextFrameUs > now) {
        uint64_t wait = stream->nextFrameUs - now;
        if (timeout < 0 || wait > (uint64_t)timeout * 1000u) {
            struct timespec ts = { timeout / 1000, (long)(timeout % 1000) * 1000000L };
            if (timeout > 0) nanosleep(&ts, NULL);
            return STATUS_ERROR;
        }
        struct timespec ts = { (time_t)(wait / 1000000u), (long)(wait % 1000000u) * 1000L };
        nanosleep(&ts, NULL);
    }
    pthread_mutex_lock(&stream->lock);
    FrameMode mode = stream->flag == COLOR_FLAG ? g_device.colorMode : g_device.depthMode;
    int32_t pixelType = stream->flag == COLOR_FLAG ? PIXEL_RGB888
                      : stream->flag == DEPTH_FLAG ? PIXEL_DEPTH_16BIT : PIXEL_GRAY_8BIT;
    uint32_t bytesPerPixel = pixelType == PIXEL_RGB888 ? 3 : pixelType == PIXEL_DEPTH_16BIT ? 2 : 1;
    uint32_t dataSize = (uint32_t)mode.resolutionX * (uint32_t)mode.resolutionY * bytesPerPixel;
    ImageFrame *f = malloc(sizeof(ImageFrame) + dataSize);
    if (!f) {
        pthread_mutex_unlock(&stream->lock);
        return STATUS_ERROR;
    }
    f->type = stream->flag;
    f->pixelType = pixelType;
    f->width = (uint32_t)mode.resolutionX;
    f->height = (uint32_t)mode.resolutionY;
    f->fps = (uint32_t)mode.fps;
    f->dataSize = dataSize;
    f->frameIndex = stream->frameIndex++;
    f->timeStamp = (uint64_t)((int64_t)clockUs(CLOCK_REALTIME) + g_device.clockOffsetUs);
    f->pData = f + 1;
    fillFrame(stream, f);
    now = clockUs(CLOCK_MONOTONIC);
    stream->nextFrameUs = (stream->nextFrameUs > now ? stream->nextFrameUs : now) + 1000000u / (uint32_t)mode.fps;
    if (stream->record && stream->record->recording) {
        RecordDataHeadInfo head = { (uint32_t)f->type, f->width, f->height, (uint32_t)f->pixelType,
                                    f->frameIndex, f->dataSize, f->timeStamp };
        fwrite(&head, sizeof(head), 1, stream->record->file);
        fwrite(f->pData, 1, dataSize, stream->record->file);
    }
    pthread_mutex_unlock(&stream->lock);
    *frame = f;
    return STATUS_OK;
}

int valrodorReleaseFrame(ImageFrame **frame)
{
    if (!frame || !*frame) return STATUS_ERROR;
    free(*frame);
    *frame = NULL;
    return STATUS_OK;
}

int valrodorOpenRecord(Stream *stream, const char *recordFileName, Record **record)
{
    if (!stream || !recordFileName || !record || stream->record) return STATUS_ERROR;
    FILE *file = fopen(recordFileName, "wb");
    if (!file) return STATUS_ERROR;
    Record *r = calloc(1, sizeof(Record));
    if (!r) {
        fclose(file);
        return STATUS_ERROR;
    }
    r->file = file;
    r->stream = stream;
    pthread_mutex_lock(&stream->lock);
    stream->record = r;
    pthread_mutex_unlock(&stream->lock);
    *record = r;
    return STATUS_OK;
}

int valrodorStartRecord(Record *record)
{
    if (!record || !record->stream) return STATUS_ERROR;
    record->recording = 1;
    return STATUS_OK;
}

int valrodorStopRecord(Record *record)
{
    if (!record) return STATUS_ERROR;
    if (record->stream) pthread_mutex_lock(&record->stream->lock);
    record->recording = 0;
    fflush(record->file);
    if (record->stream) pthread_mutex_unlock(&record->stream->lock);
    return STATUS_OK;
}

int valrodorDestroyRecord(Record *record)
{
    if (!record) return STATUS_ERROR;
    Stream *stream = record->stream;
    if (stream) {
        pthread_mutex_lock(&stream->lock);
        stream->record = NULL;
        pthread_mutex_unlock(&stream->lock);
    }
    fclose(record->file);
    free(record);
    return STATUS_OK;
}

/* z = depth x factor, x = (u - cx) z / fx, y = (v - cy) z / fy, for each pixel (u, v). */
int valrodorConvertDepthToPointCloud(const uint16_t *depthData, uint32_t width, uint32_t height, float factor,
                                     float fx, float fy, float cx, float cy, Point3D *pointCloud, uint32_t pixelType)
{
    if (!depthData || !pointCloud || pixelType != PIXEL_DEPTH_16BIT || fx == 0.0f || fy == 0.0f) return STATUS_ERROR;
    for (uint32_t v = 0; v < height; ++v) {
        for (uint32_t u = 0; u < width; ++u) {
            Point3D *p = &pointCloud[(size_t)v * width + u];
            p->z = depthData[(size_t)v * width + u] * factor;
            p->x = ((float)u - cx) * p->z / fx;
            p->y = ((float)v - cy) * p->z / fy;
        }
    }
    return STATUS_OK;
}

#define SETTING(name, field)                              \
    int name(void *device, uint32_t value)                \
    {                                                     \
        Device *dev = openDevice(device);                 \
        if (!dev) return STATUS_ERROR;                    \
        dev->field = value;                               \
        return STATUS_OK;                                 \
    }
SETTING(valrodorSetStreamMirror, mirror)
SETTING(valrodorEnableRegistration, registration)
SETTING(valrodorSetDenoise, denoise)
SETTING(valrodorSetFilleHole, fillHole)
SETTING(valrodorEnableTemperarureCompensation, temperatureCompensation)
SETTING(valrodorSetDepthAE, depthAE)
SETTING(valrodorEnableSlaveMode, slaveMode)
SETTING(valrodorSetDepthExposure, depthExposure)
SETTING(valrodorSetDepthGain, depthGain)
SETTING(valrodorSetDepthElectricCurrent, depthElectricCurrent)
SETTING(valrodorSetFrameSync, frameSync)

int valrodorRecoveryColorAE(void *device)
{
    Device *dev = openDevice(device);
    if (!dev) return STATUS_ERROR;
    dev->colorAE = 1;
    return STATUS_OK;
}

int valrodorSetColorExposureGain(void *device, uint32_t exposureTime, uint32_t gain)
{
    Device *dev = openDevice(device);
    if (!dev) return STATUS_ERROR;
    dev->colorAE = 0;
    dev->colorExposure = exposureTime;
    dev->colorGain = gain;
    return STATUS_OK;
}

int valrodorGetMasterSlaveMode(void *device, uint32_t *mode)
{
    Device *dev = openDevice(device);
    if (!dev || !mode) return STATUS_ERROR;
    *mode = dev->slaveMode;
    return STATUS_OK;
}

/* The close-range defaults of the depth sensor. */
int valrodorSetDepthDefaultGainExposure(void *device)
{
    Device *dev = openDevice(device);
    if (!dev) return STATUS_ERROR;
    dev->depthAE = 0;
    dev->depthGain = 1;
    dev->depthExposure = 500;
    return STATUS_OK;
}

/* From now on frame time stamps follow the host's clock instead of counting from the open. */
int valrodorSetSystemClock(void *device)
{
    Device *dev = openDevice(device);
    if (!dev) return STATUS_ERROR;
    dev->clockOffsetUs = 0;
    return STATUS_OK;
}
