/* Stand-in for ole32.dll's CoCreateInstance and the DirectShow objects that src/Capture.cs builds
   its graph from, as COM objects in C that Mono calls through stubs/DirectShowLib (whose
   interfaces, in their order, and GUIDs are this stand-in's own). The filter graph connects pins
   and keeps its run state; its window calls are taken and do nothing. The sample grabber keeps its
   media type and callback and hands each frame to BufferCB. The renderer is not rebuilt: it draws
   nothing, so the live view stays blank. The camera is a device, a plain stand-in: it sees the
   picture file its moniker names (the setting CRG_CAMERA_IMAGE). Triggered on its preview pin
   while the graph runs, it reads the file, crops or pads it to the width and height set on that
   pin, and from its own thread hands it on as 24-bit bottom-up rows, as DirectShow hands RGB24.
   Objects are counted but not freed: a graph is a few hundred bytes. */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <stb/stb_image.h>
#include "winpath.h"

#define S_OK 0
#define S_FALSE 1
#define E_NOINTERFACE ((int)0x80004002)
#define E_POINTER ((int)0x80004003)
#define E_INVALIDARG ((int)0x80070057)
#define CLASS_NOT_REGISTERED ((int)0x80040154)
#define NO_ACCEPTABLE_TYPES ((int)0x80040207)
#define NOT_CONNECTED ((int)0x80040209)

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

/* The stand-in's GUIDs differ only in their first part (see DirectShowLib.cs). */
enum {
    IID_IPin = 1, IID_IEnumPins, IID_IBaseFilter, IID_IFilterGraph2, IID_IMediaControl, IID_IVideoWindow,
    IID_IAMVideoControl, IID_IAMStreamConfig, IID_ISampleGrabber, IID_ISampleGrabberCB, IID_IMediaSample, IID_IKsPropertySet,
    CLSID_FilterGraph = 0x20, CLSID_SampleGrabber, CLSID_SmartTee, CLSID_VideoRendererDefault,
    MEDIATYPE_Video = 0x30, MEDIASUBTYPE_RGB24, FORMAT_VideoInfo, CATEGORY_VideoInputDevice,
    PIN_CATEGORY_Capture, PIN_CATEGORY_Preview, PIN_CATEGORY_Still, PROPSETID_Pin
};
static const GUID standin = { 0x6d5f0000, 0x2f1c, 0x4b7e, { 0x9a, 0x3d, 0x51, 0x0c, 0x8e, 0x47, 0x26, 0xb1 } };
static const GUID IID_IUnknown = { 0, 0, 0, { 0xc0, 0, 0, 0, 0, 0, 0, 0x46 } };

static GUID guid(int n)
{
    GUID g = standin;
    g.d1 += n;
    return g;
}

static int is_guid(const GUID *g, int n)
{
    GUID want = guid(n);
    return g && memcmp(g, &want, sizeof want) == 0;
}

/* AM_MEDIA_TYPE and VIDEOINFOHEADER as DirectShowLib.cs lays them out. */
typedef struct { GUID major, sub, format; void *format_ptr; } MediaType;
typedef struct { int32_t width, height; int16_t bits; } Format;

/* Each interface of an object is a Face: its vtable and the object. */
typedef void (*Method)(void);
typedef struct Face { const Method *vtbl; void *owner; } Face;
typedef struct { int refs, count; const int *iids; Face face[3]; } Header;

static void init(Header *h, const int *iids, int count, const Method *const *vtbls)
{
    h->refs = 1;
    h->count = count;
    h->iids = iids;
    for (int i = 0; i < count; i++) {
        h->face[i].vtbl = vtbls[i];
        h->face[i].owner = h;
    }
}

static int AddRef(Face *self) { return ++((Header *)self->owner)->refs; }
static int Release(Face *self) { return --((Header *)self->owner)->refs; }

static int QueryInterface(Face *self, const GUID *iid, Face **out)
{
    Header *h = self->owner;
    for (int i = 0; i < h->count; i++)
        if (is_guid(iid, h->iids[i]) || (i == 0 && iid && memcmp(iid, &IID_IUnknown, sizeof *iid) == 0)) {
            *out = &h->face[i];
            h->refs++;
            return S_OK;
        }
    *out = NULL;
    return E_NOINTERFACE;
}

static Face *give(Face *face)
{
    AddRef(face);
    return face;
}

static int Accept(Face *self) { return S_OK; }

#define UNKNOWN (Method)QueryInterface, (Method)AddRef, (Method)Release

enum { INPUT, OUTPUT };
enum { STOPPED, PAUSED, RUNNING };
enum { CAMERA, GRABBER, RENDERER };

typedef struct Graph { Header h; int state; struct timespec started; } Graph;
typedef struct Filter Filter;
typedef struct Pin { Header h; Filter *filter; int direction, category; const char *name; struct Pin *peer; Format format; } Pin;
struct Filter {
    Header h;
    int kind, npins;
    Pin *pins[2];
    Graph *graph;
    char picture[4096];           /* the camera's picture file */
    MediaType type;               /* the grabber's media type */
    Format connected;             /* the grabber's format once connected */
    void **callback;              /* the grabber's ISampleGrabberCB */
    int which;
};
typedef struct { Header h; Filter *filter; int next; } EnumPins;

/* IPin, IKsPropertySet, IAMStreamConfig */
static int QueryDirection(Face *self, int *direction)
{
    *direction = ((Pin *)self->owner)->direction;
    return S_OK;
}

static int GetProperty(Face *self, const GUID *set, int id, GUID *data)
{
    if (!is_guid(set, PROPSETID_Pin) || id != 0)
        return E_INVALIDARG;
    *data = guid(((Pin *)self->owner)->category);
    return S_OK;
}

static int GetFormat(Face *self, MediaType **out)
{
    MediaType *media = calloc(1, sizeof *media);
    media->major = guid(MEDIATYPE_Video);
    media->sub = guid(MEDIASUBTYPE_RGB24);
    media->format = guid(FORMAT_VideoInfo);
    media->format_ptr = malloc(sizeof(Format));
    memcpy(media->format_ptr, &((Pin *)self->owner)->format, sizeof(Format));
    *out = media;
    return S_OK;
}

static int SetFormat(Face *self, const MediaType *media)
{
    if (!media || !media->format_ptr || !is_guid(&media->format, FORMAT_VideoInfo))
        return E_INVALIDARG;
    memcpy(&((Pin *)self->owner)->format, media->format_ptr, sizeof(Format));
    return S_OK;
}

static const Method pin_vtbl[] = { UNKNOWN, (Method)QueryDirection };
static const Method property_vtbl[] = { UNKNOWN, (Method)GetProperty };
static const Method config_vtbl[] = { UNKNOWN, (Method)GetFormat, (Method)SetFormat };

static Pin *add_pin(Filter *filter, int direction, int category, const char *name)
{
    static const int iids[] = { IID_IPin, IID_IKsPropertySet, IID_IAMStreamConfig };
    static const Method *const vtbls[] = { pin_vtbl, property_vtbl, config_vtbl };
    Pin *pin = calloc(1, sizeof *pin);
    /* Only the camera's pins have a category and a format to set. */
    init(&pin->h, iids, filter->kind == CAMERA ? 3 : 1, vtbls);
    pin->filter = filter;
    pin->direction = direction;
    pin->category = category;
    pin->name = name;
    pin->format = (Format){ 640, 480, 24 };
    filter->pins[filter->npins++] = pin;
    return pin;
}

/* IEnumPins */
static int Next(Face *self, int count, Face **pin, int *fetched)
{
    EnumPins *e = self->owner;
    int got = count > 0 && e->next < e->filter->npins;
    *pin = got ? give(&e->filter->pins[e->next++]->h.face[0]) : NULL;
    if (fetched)
        *fetched = got;
    return got ? S_OK : S_FALSE;
}

static const Method enum_vtbl[] = { UNKNOWN, (Method)Next };

/* IBaseFilter */
static int EnumPinsOf(Face *self, Face **out)
{
    static const int iids[] = { IID_IEnumPins };
    static const Method *const vtbls[] = { enum_vtbl };
    EnumPins *e = calloc(1, sizeof *e);
    init(&e->h, iids, 1, vtbls);
    e->filter = self->owner;
    *out = &e->h.face[0];
    return S_OK;
}

static int FindPin(Face *self, const uint16_t *id, Face **out)
{
    Filter *filter = self->owner;
    char name[256];
    wide_path(name, sizeof name, id);
    for (int i = 0; i < filter->npins; i++)
        if (strcmp(filter->pins[i]->name, name) == 0) {
            *out = give(&filter->pins[i]->h.face[0]);
            return S_OK;
        }
    *out = NULL;
    return E_INVALIDARG;
}

static double seconds(const struct timespec *t)
{
    return t->tv_sec + t->tv_nsec / 1e9;
}

/* The camera's thread: one frame of the picture, as it is now, to the grabber on the pin. */
static void *take_frame(void *arg)
{
    Pin *pin = arg;
    Filter *camera = pin->filter, *grabber = pin->peer->filter;
    int width = pin->format.width, height = abs(pin->format.height), pw, ph, channels;
    size_t stride = ((size_t)width * 3 + 3) & ~(size_t)3, length = stride * height; /* rows padded to 4 bytes */
    unsigned char *frame = calloc(length, 1); /* black where the picture does not reach */
    unsigned char *picture = stbi_load(camera->picture, &pw, &ph, &channels, 3);
    if (!picture)
        fprintf(stderr, "camera: cannot read %s\n", camera->picture);
    for (int y = 0; picture && y < height && y < ph; y++)
        for (int x = 0; x < width && x < pw; x++) {
            const unsigned char *rgb = picture + ((size_t)y * pw + x) * 3;
            unsigned char *bgr = frame + (size_t)(height - 1 - y) * stride + (size_t)x * 3;
            bgr[0] = rgb[2];
            bgr[1] = rgb[1];
            bgr[2] = rgb[0];
        }
    stbi_image_free(picture);
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    /* Only BufferCB (1) is served: SampleCB (0) would need media samples. */
    if (grabber->kind == GRABBER && grabber->callback && grabber->which == 1)
        ((int (*)(void **, double, unsigned char *, int))(*(Method **)grabber->callback)[4])(
            grabber->callback, seconds(&now) - seconds(&camera->graph->started), frame, (int)length);
    free(frame);
    return NULL;
}

/* IAMVideoControl (the camera) */
static int SetMode(Face *self, Face *pin_face, int mode)
{
    Filter *camera = self->owner;
    Pin *pin = pin_face ? pin_face->owner : NULL;
    if (!pin || pin->filter != camera)
        return E_INVALIDARG;
    if ((mode & 1) && pin->peer && camera->graph && camera->graph->state == RUNNING) {
        pthread_t thread;
        pthread_create(&thread, NULL, take_frame, pin);
        pthread_detach(thread);
    }
    return S_OK;
}

/* ISampleGrabber */
static int SetMediaType(Face *self, const MediaType *media)
{
    Filter *grabber = self->owner;
    if (!media)
        return E_POINTER;
    grabber->type = *media;
    grabber->type.format_ptr = NULL;
    return S_OK;
}

static int GetConnectedMediaType(Face *self, MediaType *media)
{
    Filter *grabber = self->owner;
    if (!grabber->pins[0]->peer)
        return NOT_CONNECTED;
    *media = grabber->type;
    media->format_ptr = malloc(sizeof(Format));
    memcpy(media->format_ptr, &grabber->connected, sizeof(Format));
    return S_OK;
}

static int SetCallback(Face *self, void **callback, int which)
{
    Filter *grabber = self->owner;
    if (callback)
        ((int (*)(void **))(*(Method **)callback)[1])(callback);
    grabber->callback = callback;
    grabber->which = which;
    return S_OK;
}

static const Method filter_vtbl[] = { UNKNOWN, (Method)EnumPinsOf, (Method)FindPin };
static const Method video_control_vtbl[] = { UNKNOWN, (Method)SetMode };
/* Buffering and one-shot are taken as they come: a frame comes only when the camera is triggered. */
static const Method grabber_vtbl[] = { UNKNOWN, (Method)SetMediaType, (Method)GetConnectedMediaType, (Method)Accept, (Method)Accept, (Method)SetCallback };

static Filter *new_filter(int kind)
{
    static const int iids[][2] = { { IID_IBaseFilter, IID_IAMVideoControl }, { IID_IBaseFilter, IID_ISampleGrabber }, { IID_IBaseFilter } };
    static const Method *const vtbls[][2] = { { filter_vtbl, video_control_vtbl }, { filter_vtbl, grabber_vtbl }, { filter_vtbl } };
    Filter *filter = calloc(1, sizeof *filter);
    init(&filter->h, iids[kind], kind == RENDERER ? 1 : 2, vtbls[kind]);
    filter->kind = kind;
    if (kind == CAMERA) {
        add_pin(filter, OUTPUT, PIN_CATEGORY_Capture, "Capture");
        add_pin(filter, OUTPUT, PIN_CATEGORY_Preview, "Preview");
    } else
        add_pin(filter, INPUT, 0, "Input");
    return filter;
}

/* IFilterGraph2 */
static int AddFilter(Face *self, Face *filter, const uint16_t *name)
{
    if (!filter)
        return E_POINTER;
    ((Filter *)filter->owner)->graph = self->owner;
    return S_OK;
}

static int Connect(Face *self, Face *from, Face *to)
{
    if (!from || !to)
        return E_POINTER;
    Pin *out = from->owner, *in = to->owner;
    if (out->direction != OUTPUT || in->direction != INPUT)
        return E_INVALIDARG;
    /* The camera gives RGB24 only; a grabber that asks for another type is not connected. */
    if (in->filter->kind == GRABBER) {
        if (!is_guid(&in->filter->type.major, MEDIATYPE_Video) || !is_guid(&in->filter->type.sub, MEDIASUBTYPE_RGB24))
            return NO_ACCEPTABLE_TYPES;
        in->filter->connected = (Format){ out->format.width, out->format.height, 24 };
    }
    out->peer = in;
    in->peer = out;
    return S_OK;
}

static int AddSourceFilterForMoniker(Face *self, const uint16_t *moniker, void *bind_context, const uint16_t *name, Face **out)
{
    if (!moniker || !out)
        return E_POINTER;
    Filter *camera = new_filter(CAMERA);
    wide_path(camera->picture, sizeof camera->picture, moniker);
    camera->graph = self->owner;
    *out = &camera->h.face[0];
    return S_OK;
}

/* IMediaControl */
static int set_state(Face *self, int state)
{
    Graph *graph = self->owner;
    if (state == RUNNING && graph->state != RUNNING)
        clock_gettime(CLOCK_MONOTONIC, &graph->started);
    graph->state = state;
    return S_OK;
}

static int Run(Face *self) { return set_state(self, RUNNING); }
static int Pause(Face *self) { return set_state(self, PAUSED); }
static int Stop(Face *self) { return set_state(self, STOPPED); }

static int GetState(Face *self, int timeout, int *state)
{
    *state = ((Graph *)self->owner)->state;
    return S_OK;
}

static const Method graph_vtbl[] = { UNKNOWN, (Method)AddFilter, (Method)Connect, (Method)AddSourceFilterForMoniker };
static const Method control_vtbl[] = { UNKNOWN, (Method)Run, (Method)Pause, (Method)Stop, (Method)Stop, (Method)GetState };
static const Method window_vtbl[] = { UNKNOWN, (Method)Accept, (Method)Accept, (Method)Accept, (Method)Accept };

int CoCreateInstance(const GUID *clsid, void *outer, int context, const GUID *iid, Face **out)
{
    static const int iids[] = { IID_IFilterGraph2, IID_IMediaControl, IID_IVideoWindow };
    static const Method *const vtbls[] = { graph_vtbl, control_vtbl, window_vtbl };
    Header *object;
    if (is_guid(clsid, CLSID_FilterGraph)) {
        Graph *graph = calloc(1, sizeof *graph);
        init(&graph->h, iids, 3, vtbls);
        object = &graph->h;
    } else if (is_guid(clsid, CLSID_SampleGrabber))
        object = &new_filter(GRABBER)->h;
    else if (is_guid(clsid, CLSID_VideoRendererDefault))
        object = &new_filter(RENDERER)->h;
    else {
        *out = NULL;
        return CLASS_NOT_REGISTERED;
    }
    int hr = QueryInterface(&object->face[0], iid, out);
    Release(&object->face[0]);
    return hr;
}
