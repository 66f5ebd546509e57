/* Stand-in for CameraRemoteCtrl.dll, the engraver's remote control (a device, so a plain
   stand-in, not a rebuilt machine). It serves the job in the INI file that the setting
   CRG_JOB_FILE names, section [JOB]:
     JobIndex, Light, FidType, FidSize=x,y, Marks (up to 4), Mark1..Mark4=x,y,
     CameraOffset=x,y, PixDimension=x,y, Carriage=x,y, State, Interlock, AbortCode
   It keeps the machine's state, carriage and marks and answers UCPCom's calls from them. Events
   wait in a queue that GetEvent empties; PipeConnected also goes through the registered
   callback. Each command that reaches the machine is printed on stderr with its values. */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

int GetPrivateProfileInt(const char *sec, const char *key, int def, const char *file);
int GetPrivateProfileString(const char *sec, const char *key, const char *def, char *buf, int size, const char *file);

enum { IDLE = 0, PAUSED = 1, ENGRAVING = 5 };
enum { JobComplete = 1, PipeConnected = 5, FastMatch = 8, Find = 10, FidLocated = 11, CameraCal = 12 };

typedef void (*remote_callback)(int event);
static remote_callback callback;
static int pipe_up, state, interlock, abort_code, job_index, light, fid_type, count;
static int fid_dim[2], camera_offset[2], pix_dim[2], carriage[2];
static int reference[8], found[8], system_offset[2];
static int undo_reference[8], undo_found[8], undo_system_offset[2], undo_count, undo_light, undo_type;
static int events[64], event_count;
static pthread_mutex_t event_lock = PTHREAD_MUTEX_INITIALIZER; /* UCPCom calls from its poll and its callers */
static int walk_mark = -1, walk_event;

#define LOG(...) (fprintf(stderr, "engraver: " __VA_ARGS__), fputc('\n', stderr))

static void read_pair(const char *file, const char *key, int *pair)
{
    char value[64];
    if (GetPrivateProfileString("JOB", key, "", value, sizeof value, file))
        sscanf(value, "%d,%d", &pair[0], &pair[1]);
}

static void load_job(void)
{
    const char *file = getenv("CRG_JOB_FILE");
    char key[8];
    memset(reference, 0, sizeof reference);
    memset(found, 0, sizeof found);
    job_index = GetPrivateProfileInt("JOB", "JobIndex", 0, file);
    light = GetPrivateProfileInt("JOB", "Light", 0, file);
    fid_type = GetPrivateProfileInt("JOB", "FidType", 0, file);
    count = GetPrivateProfileInt("JOB", "Marks", 0, file);
    count = count < 0 ? 0 : count > 4 ? 4 : count;
    for (int n = 0; n < count; n++) {
        snprintf(key, sizeof key, "Mark%d", n + 1);
        read_pair(file, key, &reference[2 * n]);
        found[2 * n] = reference[2 * n];
        found[2 * n + 1] = reference[2 * n + 1];
    }
    fid_dim[0] = fid_dim[1] = 100;
    read_pair(file, "FidSize", fid_dim);
    camera_offset[0] = camera_offset[1] = 0;
    read_pair(file, "CameraOffset", camera_offset);
    pix_dim[0] = pix_dim[1] = 0;
    read_pair(file, "PixDimension", pix_dim);
    carriage[0] = carriage[1] = 0;
    read_pair(file, "Carriage", carriage);
    state = GetPrivateProfileInt("JOB", "State", IDLE, file);
    interlock = GetPrivateProfileInt("JOB", "Interlock", 0, file);
    abort_code = GetPrivateProfileInt("JOB", "AbortCode", 0, file);
    system_offset[0] = system_offset[1] = 0;
    undo_count = -1;
    event_count = 0;
    walk_mark = -1;
    LOG("job %s: index %d, %d marks, state %d, abort code %d", file ? file : "(none)", job_index, count, state, abort_code);
}

static void raise_event(int event)
{
    static const char *names[] = { "", "JobComplete", "", "", "", "PipeConnected", "", "", "FastMatch", "", "Find", "FidLocated", "CameraCal" };
    LOG("event %s", names[event]);
    pthread_mutex_lock(&event_lock);
    if (event_count < 64)
        events[event_count++] = event;
    pthread_mutex_unlock(&event_lock);
}

/* Moves the carriage so that the camera is over mark n. */
static int move_to_mark(int n)
{
    if (n < 0 || n >= count)
        return 0;
    carriage[0] = reference[2 * n] - camera_offset[0];
    carriage[1] = reference[2 * n + 1] - camera_offset[1];
    return 1;
}

/* A job walks the marks: at each, the event asks for the offset; SendFiducialOffset goes on. */
static void walk_marks(int event)
{
    state = ENGRAVING;
    walk_mark = 0;
    walk_event = event;
    if (move_to_mark(0))
        raise_event(event);
    else {
        walk_mark = -1;
        state = IDLE;
        raise_event(JobComplete);
    }
}

void SetRemoteEventsCallback(remote_callback cb)
{
    load_job();
    callback = cb;
    pipe_up = 1;
    LOG("SetRemoteEventsCallback");
    if (callback)
        callback(PipeConnected);
}

int MachineState(void) { return state; }
int MachineBusy(void) { return abort_code == 0 && state == ENGRAVING; }
int MachineReady(void) { return abort_code == 0 && state != ENGRAVING; }
int InterlockStatus(void) { return interlock; }
int GetAbortCode(void) { return abort_code; }
int RequestJobIndex(void) { return job_index; }
int UpdateDeviceInfo(void) { return pipe_up; }

int GetEvent(void)
{
    int event = 0;
    pthread_mutex_lock(&event_lock);
    if (event_count > 0) {
        event = events[0];
        memmove(events, events + 1, --event_count * sizeof events[0]);
    }
    pthread_mutex_unlock(&event_lock);
    return event;
}

int GetCarriageLocation(int *xy)
{
    xy[0] = carriage[0];
    xy[1] = carriage[1];
    return 1;
}

void KillPipe(void)
{
    LOG("KillPipe");
    pipe_up = 0;
}

int ReconnectPipe(void)
{
    LOG("ReconnectPipe");
    pipe_up = 1;
    if (callback)
        callback(PipeConnected);
    return 1;
}

int ShowUCP(void) { LOG("ShowUCP"); return 1; }
int HideUCP(void) { LOG("HideUCP"); return 1; }
int SaveCameraCalibration(void) { LOG("SaveCameraCalibration"); return 1; }

int Goto(const int *location, int axis)
{
    LOG("Goto %d %d axis %d", location[0], location[1], axis);
    carriage[0] = location[0];
    carriage[1] = location[1];
    return 1;
}

int GotoTarget(int target)
{
    LOG("GotoTarget %d", target);
    return move_to_mark(target);
}

int NextLocation(int fid_order)
{
    LOG("NextLocation %d", fid_order);
    return move_to_mark(fid_order);
}

int CalibrateCamera(int target)
{
    LOG("CalibrateCamera %d", target);
    raise_event(CameraCal);
    return 1;
}

int StartJob(void)
{
    LOG("StartJob");
    if (state != IDLE && state != PAUSED)
        return 0;
    walk_marks(FastMatch);
    return 1;
}

int AutoLocate(int only_fids)
{
    LOG("AutoLocate %d", only_fids);
    if (state != IDLE && state != PAUSED)
        return 0;
    walk_marks(Find);
    return 1;
}

int StopJob(void)
{
    LOG("StopJob");
    if (state != ENGRAVING)
        return 0;
    state = PAUSED;
    return 1;
}

int ResumeJob(void)
{
    LOG("ResumeJob");
    if (state != PAUSED)
        return 0;
    state = ENGRAVING;
    return 1;
}

int SendFiducialOffset(const int *offset, int capture_state, double angle)
{
    LOG("SendFiducialOffset %d %d state %d angle %g", offset[0], offset[1], capture_state, angle);
    if (walk_mark < 0)
        return 1;
    raise_event(FidLocated);
    if (move_to_mark(++walk_mark))
        raise_event(walk_event);
    else {
        walk_mark = -1;
        state = IDLE;
        raise_event(JobComplete);
    }
    return 1;
}

int SetFidInfo(const int *reference_locations, const int *found_locations, const int *offset, int n, int illumination, int type)
{
    LOG("SetFidInfo %d marks, light %d, type %d", n, illumination, type);
    memcpy(undo_reference, reference, sizeof reference);
    memcpy(undo_found, found, sizeof found);
    memcpy(undo_system_offset, system_offset, sizeof system_offset);
    undo_count = count;
    undo_light = light;
    undo_type = fid_type;
    count = n < 0 ? 0 : n > 4 ? 4 : n;
    for (int i = 0; i < 2 * count; i++) {
        reference[i] = reference_locations[i];
        found[i] = found_locations[i];
        LOG("  %s %d: %d", i % 2 ? "Y" : "X", i / 2 + 1, reference[i]);
    }
    system_offset[0] = offset[0];
    system_offset[1] = offset[1];
    light = illumination;
    fid_type = type;
    return 1;
}

void UndoFidAssignment(void)
{
    LOG("UndoFidAssignment");
    if (undo_count < 0)
        return;
    memcpy(reference, undo_reference, sizeof reference);
    memcpy(found, undo_found, sizeof found);
    memcpy(system_offset, undo_system_offset, sizeof system_offset);
    count = undo_count;
    light = undo_light;
    fid_type = undo_type;
    undo_count = -1;
}

int GetRegInfo(int *reference_locations, int *found_locations, int *fid_dimension, int *offset, int *n_light, int *n_job, int *n_type, int *n_count)
{
    memcpy(reference_locations, reference, sizeof reference);
    memcpy(found_locations, found, sizeof found);
    fid_dimension[0] = fid_dim[0];
    fid_dimension[1] = fid_dim[1];
    offset[0] = system_offset[0];
    offset[1] = system_offset[1];
    *n_light = light;
    *n_job = job_index;
    *n_type = fid_type;
    *n_count = count;
    return 1;
}

int GetMachineInfo(int *camera, int *pixel_dimension, int *n_abort)
{
    camera[0] = camera_offset[0];
    camera[1] = camera_offset[1];
    pixel_dimension[0] = pix_dim[0];
    pixel_dimension[1] = pix_dim[1];
    *n_abort = abort_code;
    return 1;
}
