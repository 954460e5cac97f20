/*
 * STAND-IN for hidapi (libhidapi-libusb) together with the USB units attached to it.
 * There is no USB hardware on the build and test machines, so this small library plays the
 * hidapi entry points that Selnovik.HidApi declares (NativeLinuxMethods) and simulates the
 * units behind them:
 *   - two shaker units (vendor 0x34CE, product 0x3702) that answer the command set of
 *     CommandDefinitions.json from a small state (supply, heater, shaker, clamps, errors, files),
 *   - one STC/MTC module (vendor 0x03EB, product 0x2023) that echoes every message.
 * Memory layouts follow Selnovik.HidApi.Native.HidApiTypes; strings marked LPWStr are UTF-16.
 * hid_error and hid_open take and give wchar_t strings, and feature reports are numbered by their
 * first byte, as hidapi declares them.
 * The hidstub_* functions are control functions for tests: plug and unplug a unit, set its supply
 * voltage, raise an error code, read back an uploaded file and count restarts.
 * It is not the real hidapi and talks to no device.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <wchar.h>

unsigned char *SHA1(const unsigned char *data, size_t length, unsigned char *digest); /* libcrypto */

#define REQUEST_LENGTH 65
#define REPLY_LENGTH 64
#define STC_PACKET_LENGTH 8
#define QUEUE_LENGTH 64
#define MAX_ERRORS 8
#define MAX_HISTORY 32

/* HidApiTypes.HID_DEVICE_INFO */
struct hid_device_info {
    char *path;
    unsigned short vendor_id;
    unsigned short product_id;
    uint16_t *serial_number;
    unsigned short release_number;
    uint16_t *manufacturer_string;
    uint16_t *product_string;
    unsigned short usage_page;
    unsigned short usage;
    int interface_number;
    struct hid_device_info *next;
};

/* HidApiTypes.HID_API_VERSION */
struct hid_api_version {
    int major;
    int minor;
    int patch;
};

enum unit_kind { SHAKER, STC_MTC };
enum clamps { CLAMPS_OPEN = 1, CLAMPS_CLOSED = 2 };

struct unit {
    const char *path;
    unsigned short vendor_id;
    unsigned short product_id;
    const char *serial;
    const char *product;
    enum unit_kind kind;
    int plugged;
    /* the state of a shaker unit */
    uint32_t article;
    float voltage;
    int heater_on;
    float target_temperature;
    int shaker_on;
    int16_t target_speed;
    int clockwise;
    int clamps;
    int positioner_on;
    unsigned char active[MAX_ERRORS];
    int active_count;
    unsigned char fresh[MAX_ERRORS];
    int fresh_count;
    struct { unsigned char code; uint32_t seconds; } history[MAX_HISTORY];
    int history_count;
    uint32_t counters[4]; /* commands handled, shaker starts, heater starts, clamp movements */
    time_t started;
    int restarts;
    int file_open;
    char file_name[52];
    unsigned char file[65536];
    int file_length;
};

static struct unit units[] = {
    { "hidstub:shaker:1", 0x34CE, 0x3702, "00012345", "Teleshake AC USB", SHAKER, 1, 7100182, 24.0f, .target_temperature = 37.0f, .clockwise = 1, .clamps = CLAMPS_OPEN },
    { "hidstub:shaker:2", 0x34CE, 0x3702, "00067890", "Teleshake AC USB", SHAKER, 1, 7100183, 24.0f, .target_temperature = 37.0f, .clockwise = 1, .clamps = CLAMPS_OPEN },
    { "hidstub:stcmtc:1", 0x03EB, 0x2023, "00000001", "STC/MTC Module", STC_MTC, 1 },
};
#define UNIT_COUNT ((int)(sizeof(units) / sizeof(units[0])))

/* An open handle. It starts with a zeroed block larger than HidApiTypes.HID_DEVICE, which the
 * managed side copies with Marshal.PtrToStructure. */
struct hid_device_ {
    unsigned char native_block[128];
    struct unit *unit;
    int nonblocking;
    int closed;
    int readers;
    const wchar_t *error;
    unsigned char queue[QUEUE_LENGTH][REPLY_LENGTH];
    int queue_lengths[QUEUE_LENGTH];
    int queue_head;
    int queue_count;
    unsigned char stc_message[1024];
    int stc_length;
    unsigned char feature[REPLY_LENGTH];
    int feature_length;
};
typedef struct hid_device_ hid_device;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t arrived = PTHREAD_COND_INITIALIZER;
static const wchar_t *global_error = L"";

static struct unit *find_unit(const char *path)
{
    for (int i = 0; path && i < UNIT_COUNT; i++)
        if (strcmp(units[i].path, path) == 0)
            return &units[i];
    return NULL;
}

static uint16_t *to_utf16(const char *text)
{
    size_t n = strlen(text);
    uint16_t *wide = calloc(n + 1, sizeof(uint16_t));
    for (size_t i = 0; i < n; i++)
        wide[i] = (unsigned char)text[i];
    return wide;
}

static void enqueue(hid_device *dev, const unsigned char *data, int length)
{
    if (dev->queue_count == QUEUE_LENGTH)
        return;
    int slot = (dev->queue_head + dev->queue_count) % QUEUE_LENGTH;
    memset(dev->queue[slot], 0, REPLY_LENGTH);
    memcpy(dev->queue[slot], data, length);
    dev->queue_lengths[slot] = length;
    dev->queue_count++;
    pthread_cond_broadcast(&arrived);
}

/* ---- the units ---- */

/* A shaker unit answers each 65-byte request (report id, command bytes, status, parameters) with
 * a 64-byte reply (command bytes, status, values), following the command set of
 * 006_SelnovikTeleshakeAcUsb/src/CommandDefinitions.json. */
enum status { OK = 0, NOT_EXECUTABLE = 3, UNKNOWN = 4, WRONG_PARAMETER = 5, WRONG_KEY = 8 };
#define READ 0x52
#define SET 0x53
#define ACTIVATE 0x41
#define ROOM_TEMPERATURE 22.5f

static uint32_t operating_seconds(struct unit *u)
{
    return (uint32_t)(time(NULL) - u->started);
}

static void add_code(unsigned char *list, int *count, unsigned char code)
{
    if (*count < MAX_ERRORS)
        list[(*count)++] = code;
}

static void raise_error(struct unit *u, unsigned char code)
{
    add_code(u->active, &u->active_count, code);
    add_code(u->fresh, &u->fresh_count, code);
    if (u->history_count < MAX_HISTORY) {
        u->history[u->history_count].code = code;
        u->history[u->history_count++].seconds = operating_seconds(u);
    }
}

static int list_errors(unsigned char *values, unsigned char *list, int *count)
{
    values[0] = (unsigned char)*count;
    memcpy(values + 1, list, *count);
    return 1 + *count;
}

/* The key of PasswordServiceDummy.GetDevKey: the first eight bytes of the SHA-1 of the serial
 * number's four bytes (little-endian). */
static int key_matches(struct unit *u, const unsigned char *key)
{
    uint32_t serial = (uint32_t)strtoul(u->serial, NULL, 10);
    unsigned char bytes[4] = { serial & 0xFF, (serial >> 8) & 0xFF, (serial >> 16) & 0xFF, serial >> 24 };
    unsigned char digest[20];
    SHA1(bytes, sizeof(bytes), digest);
    return memcmp(digest, key, 8) == 0;
}

/* SZZ: sub-command, 8-byte key, then the sub-command's data. */
static int file_command(struct unit *u, const unsigned char *p, unsigned char *values)
{
    values[0] = p[0];
    if (!key_matches(u, p + 1))
        return WRONG_KEY;
    const unsigned char *data = p + 9;
    switch (p[0]) {
    case 2: /* FileOpenWrite: storage location, path */
        if (data[0] > 1)
            return WRONG_PARAMETER;
        memset(u->file_name, 0, sizeof(u->file_name));
        memcpy(u->file_name, data + 1, 51);
        u->file_length = 0;
        u->file_open = 1;
        return OK;
    case 4: /* FileWrite: length, up to 51 bytes */
        if (!u->file_open)
            return NOT_EXECUTABLE;
        if (data[0] > 51 || u->file_length + data[0] > (int)sizeof(u->file))
            return WRONG_PARAMETER;
        memcpy(u->file + u->file_length, data + 1, data[0]);
        u->file_length += data[0];
        return OK;
    case 5: /* FileClose */
        if (!u->file_open)
            return NOT_EXECUTABLE;
        u->file_open = 0;
        return OK;
    default:
        return UNKNOWN;
    }
}

static int shaker_command(struct unit *u, unsigned char type, unsigned char sub, const unsigned char *p, unsigned char *values)
{
    float f;
    int16_t speed;
    int32_t rpm;
    uint32_t n;

    if (type == READ) {
        switch (sub) {
        case 0x01: list_errors(values, u->active, &u->active_count); return OK; /* REC */
        case 0x02: list_errors(values, u->fresh, &u->fresh_count); u->fresh_count = 0; return OK; /* RNE */
        case 0x03: values[0] = 0; memcpy(values + 1, &u->voltage, 4); return OK; /* RHV */
        case 0x04: /* RAT */
            if (p[0] > 1)
                return WRONG_PARAMETER;
            f = u->heater_on ? u->target_temperature : ROOM_TEMPERATURE - 0.1f * p[0];
            values[0] = p[0];
            memcpy(values + 1, &f, 4);
            return OK;
        case 0x05: rpm = u->shaker_on ? u->target_speed : 0; memcpy(values, &rpm, 4); return OK; /* RSR */
        case 0x06: values[0] = (unsigned char)u->clamps; return OK; /* RCS */
        case 0x07: values[0] = 1; values[1] = 4; values[2] = 2; return OK; /* RFV */
        case 0x08: n = u->article; memcpy(values, &n, 4); return OK; /* RAN */
        case 0x09: /* RED */
            if (p[0] >= u->history_count)
                return WRONG_PARAMETER;
            values[0] = u->history[p[0]].code;
            memcpy(values + 1, &u->history[p[0]].seconds, 4);
            return OK;
        case 0x0A: case 0x0B: case 0x0C: case 0x0D: /* RDC, RMC, RHC, RCC */
            memcpy(values, &u->counters[sub - 0x0A], 4);
            return OK;
        case 0x0E: values[0] = (unsigned char)u->heater_on; return OK; /* RTE */
        case 0x0F: values[0] = (unsigned char)u->shaker_on; return OK; /* RSE */
        case 0x10: values[0] = (unsigned char)u->positioner_on; return OK; /* RPE */
        }
    } else if (type == SET) {
        switch (sub) {
        case 0x01: u->active_count = 0; return OK; /* SEC */
        case 0x02: /* STT */
            memcpy(&f, p, 4);
            if (!(f >= 20.0f && f <= 95.0f))
                return WRONG_PARAMETER;
            u->target_temperature = f;
            memcpy(values, &f, 4);
            return OK;
        case 0x03: /* SSR */
            memcpy(&speed, p, 2);
            if (speed < 0 || speed > 3000)
                return WRONG_PARAMETER;
            u->target_speed = speed;
            memcpy(values, &speed, 2);
            return OK;
        case 0x04: /* SRD */
            if (p[0] > 1)
                return WRONG_PARAMETER;
            u->clockwise = values[0] = p[0];
            return OK;
        case 0x05: /* SRS: restart */
            u->heater_on = u->shaker_on = u->positioner_on = u->file_open = 0;
            u->restarts++;
            return OK;
        case 0x06: return file_command(u, p, values); /* SZZ */
        }
    } else if (type == ACTIVATE && sub >= 0x01 && sub <= 0x04) {
        if (p[0] > 1)
            return WRONG_PARAMETER;
        switch (sub) {
        case 0x01: /* ATE */
            if (p[0] && !u->heater_on)
                u->counters[2]++;
            u->heater_on = p[0];
            break;
        case 0x02: /* ASE: the shaker starts only with closed clamps */
            if (p[0] && u->clamps != CLAMPS_CLOSED)
                return NOT_EXECUTABLE;
            if (p[0] && !u->shaker_on)
                u->counters[1]++;
            u->shaker_on = p[0];
            break;
        case 0x03: /* ACE: 1 closes, 0 opens */
            if (u->shaker_on)
                return NOT_EXECUTABLE;
            if (u->clamps != (p[0] ? CLAMPS_CLOSED : CLAMPS_OPEN))
                u->counters[3]++;
            u->clamps = p[0] ? CLAMPS_CLOSED : CLAMPS_OPEN;
            break;
        case 0x04: u->positioner_on = p[0]; break; /* APE */
        }
        values[0] = p[0];
        return OK;
    }
    return UNKNOWN;
}

static void shaker_answer(hid_device *dev, const unsigned char *data, size_t length)
{
    unsigned char request[REQUEST_LENGTH] = { 0 };
    unsigned char reply[REPLY_LENGTH] = { 0 };
    struct unit *u = dev->unit;
    memcpy(request, data, length < REQUEST_LENGTH ? length : REQUEST_LENGTH);
    if (!u->started)
        u->started = time(NULL);
    u->counters[0]++;
    reply[0] = request[1];
    reply[1] = request[2];
    reply[2] = (unsigned char)shaker_command(u, request[1], request[2], request + 4, reply + 3);
    enqueue(dev, reply, REPLY_LENGTH);
}

/* The STC/MTC CRC8 as HidMsgCrcService computes it. */
static void crc8(unsigned char data, unsigned char *crc)
{
    for (int i = 0; i < 8; i++) {
        if ((data ^ *crc) & 0x01) {
            *crc ^= 0x18;
            *crc >>= 1;
            *crc |= 0x80;
        } else {
            *crc >>= 1;
        }
        data >>= 1;
    }
}

/* Echoes a whole message: its text plus CRC, in packets of seven bytes, '#' marking that more
 * follow. */
static void stc_answer(hid_device *dev, const unsigned char *text, int length)
{
    unsigned char reply[1100];
    unsigned char crc = 0xa1;
    memcpy(reply, text, length);
    for (int i = 0; i < length; i++)
        crc8(text[i], &crc);
    reply[length++] = (crc == '#' || crc == 0) ? 'w' : crc;

    for (int offset = 0; offset < length; offset += STC_PACKET_LENGTH - 1) {
        unsigned char packet[STC_PACKET_LENGTH] = { 0 };
        int rest = length - offset;
        int chunk = rest > STC_PACKET_LENGTH - 1 ? STC_PACKET_LENGTH - 1 : rest;
        memcpy(packet, reply + offset, chunk);
        if (rest > STC_PACKET_LENGTH - 1)
            packet[STC_PACKET_LENGTH - 1] = '#';
        enqueue(dev, packet, STC_PACKET_LENGTH);
    }
}

/* Collects the packets of one message; the message ends with a packet whose last byte is not
 * '#'. Its last byte is the CRC, the rest is the text. */
static void stc_receive(hid_device *dev, const unsigned char *data, size_t length)
{
    int more = length == STC_PACKET_LENGTH && data[STC_PACKET_LENGTH - 1] == '#';
    size_t usable = more ? STC_PACKET_LENGTH - 1 : length;
    for (size_t i = 0; i < usable && dev->stc_length < (int)sizeof(dev->stc_message); i++)
        if (data[i] != 0)
            dev->stc_message[dev->stc_length++] = data[i];
    if (more)
        return;
    if (dev->stc_length > 1)
        stc_answer(dev, dev->stc_message, dev->stc_length - 1);
    dev->stc_length = 0;
}

/* ---- hidapi ---- */

int hid_init(void)
{
    return 0;
}

const struct hid_api_version *hid_version(void)
{
    static const struct hid_api_version version = { 0, 14, 0 };
    return &version;
}

struct hid_device_info *hid_enumerate(unsigned short vendor_id, unsigned short product_id)
{
    struct hid_device_info *head = NULL, **tail = &head;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < UNIT_COUNT; i++) {
        struct unit *u = &units[i];
        if (!u->plugged || (vendor_id && vendor_id != u->vendor_id) || (product_id && product_id != u->product_id))
            continue;
        struct hid_device_info *info = calloc(1, sizeof(*info));
        info->path = strdup(u->path);
        info->vendor_id = u->vendor_id;
        info->product_id = u->product_id;
        info->serial_number = to_utf16(u->serial);
        info->release_number = 0x0100;
        info->manufacturer_string = to_utf16("SELNOVIK");
        info->product_string = to_utf16(u->product);
        info->interface_number = 0;
        *tail = info;
        tail = &info->next;
    }
    pthread_mutex_unlock(&lock);
    return head;
}

void hid_free_enumeration(struct hid_device_info *devs)
{
    while (devs) {
        struct hid_device_info *next = devs->next;
        free(devs->path);
        free(devs->serial_number);
        free(devs->manufacturer_string);
        free(devs->product_string);
        free(devs);
        devs = next;
    }
}

hid_device *hid_open_path(const char *path)
{
    pthread_mutex_lock(&lock);
    struct unit *u = find_unit(path);
    hid_device *dev = NULL;
    if (u && u->plugged) {
        dev = calloc(1, sizeof(*dev));
        dev->unit = u;
        dev->error = L"";
        global_error = L"";
    } else {
        global_error = L"Device not found";
    }
    pthread_mutex_unlock(&lock);
    return dev;
}

static int serial_equals(const wchar_t *wide, const char *serial)
{
    while (*serial && *wide == (unsigned char)*serial)
        wide++, serial++;
    return *wide == 0 && *serial == 0;
}

hid_device *hid_open(unsigned short vendor_id, unsigned short product_id, const wchar_t *serial_number)
{
    for (int i = 0; i < UNIT_COUNT; i++)
        if (units[i].vendor_id == vendor_id && units[i].product_id == product_id && units[i].plugged &&
            (!serial_number || serial_equals(serial_number, units[i].serial)))
            return hid_open_path(units[i].path);
    global_error = L"Device not found";
    return NULL;
}

void hid_close(hid_device *dev)
{
    if (!dev)
        return;
    pthread_mutex_lock(&lock);
    dev->closed = 1;
    pthread_cond_broadcast(&arrived);
    int release = dev->readers == 0;
    pthread_mutex_unlock(&lock);
    if (release)
        free(dev);
}

const wchar_t *hid_error(hid_device *dev)
{
    return dev ? dev->error : global_error;
}

int hid_set_nonblocking(hid_device *dev, int nonblock)
{
    pthread_mutex_lock(&lock);
    dev->nonblocking = nonblock;
    pthread_mutex_unlock(&lock);
    return 0;
}

int hid_write(hid_device *dev, const unsigned char *data, size_t length)
{
    pthread_mutex_lock(&lock);
    if (!dev->unit->plugged) {
        dev->error = L"Device unplugged";
        pthread_mutex_unlock(&lock);
        return -1;
    }
    dev->error = L"";
    if (dev->unit->kind == STC_MTC)
        stc_receive(dev, data, length);
    else
        shaker_answer(dev, data, length);
    pthread_mutex_unlock(&lock);
    return (int)length;
}

/* Waits for the next queued report: forever when milliseconds is negative, not at all when it
 * is 0. Returns the bytes copied, 0 when none came, -1 when the unit is gone. */
int hid_read_timeout(hid_device *dev, unsigned char *data, size_t length, int milliseconds)
{
    struct timespec until;
    clock_gettime(CLOCK_REALTIME, &until);
    until.tv_sec += milliseconds / 1000;
    until.tv_nsec += (long)(milliseconds % 1000) * 1000000L;
    if (until.tv_nsec >= 1000000000L) {
        until.tv_sec++;
        until.tv_nsec -= 1000000000L;
    }

    pthread_mutex_lock(&lock);
    dev->readers++;
    int result = 0;
    for (;;) {
        if (dev->closed || !dev->unit->plugged) {
            dev->error = dev->closed ? L"Device closed" : L"Device unplugged";
            result = -1;
            break;
        }
        if (dev->queue_count > 0) {
            int slot = dev->queue_head;
            result = dev->queue_lengths[slot] < (int)length ? dev->queue_lengths[slot] : (int)length;
            memcpy(data, dev->queue[slot], result);
            dev->queue_head = (slot + 1) % QUEUE_LENGTH;
            dev->queue_count--;
            break;
        }
        if (milliseconds == 0)
            break;
        if (milliseconds < 0)
            pthread_cond_wait(&arrived, &lock);
        else if (pthread_cond_timedwait(&arrived, &lock, &until) != 0)
            break;
    }
    dev->readers--;
    int release = dev->closed && dev->readers == 0;
    pthread_mutex_unlock(&lock);
    if (release)
        free(dev);
    return result;
}

int hid_read(hid_device *dev, unsigned char *data, size_t length)
{
    return hid_read_timeout(dev, data, length, dev->nonblocking ? 0 : -1);
}

int hid_get_input_report(hid_device *dev, unsigned char *data, size_t length)
{
    return hid_read_timeout(dev, data, length, 0);
}

int hid_send_feature_report(hid_device *dev, const unsigned char *data, size_t length)
{
    pthread_mutex_lock(&lock);
    dev->feature_length = length < REPLY_LENGTH ? (int)length : REPLY_LENGTH;
    memcpy(dev->feature, data, dev->feature_length);
    pthread_mutex_unlock(&lock);
    return (int)length;
}

int hid_get_feature_report(hid_device *dev, unsigned char *data, size_t length)
{
    pthread_mutex_lock(&lock);
    int result = dev->feature_length < (int)length ? dev->feature_length : (int)length;
    if (result == 0 || data[0] != dev->feature[0]) {
        dev->error = L"No feature report with that number";
        result = -1;
    } else {
        memcpy(data, dev->feature, result);
    }
    pthread_mutex_unlock(&lock);
    return result;
}

int hid_get_indexed_string(hid_device *dev, int string_index, char *string, size_t maxlen)
{
    if (!string || maxlen == 0)
        return -1;
    strncpy(string, string_index == 1 ? "SELNOVIK" : dev->unit->product, maxlen - 1);
    string[maxlen - 1] = 0;
    return 0;
}

/* ---- control functions for tests ---- */

/* Plugs (1) or unplugs (0) the unit at path; returns 0, or -1 for an unknown path. */
int hidstub_plug(const char *path, int plugged)
{
    pthread_mutex_lock(&lock);
    struct unit *u = find_unit(path);
    if (u) {
        u->plugged = plugged;
        pthread_cond_broadcast(&arrived);
    }
    pthread_mutex_unlock(&lock);
    return u ? 0 : -1;
}

static struct unit *locked_unit(const char *path)
{
    pthread_mutex_lock(&lock);
    return find_unit(path);
}

/* Sets the supply voltage that RHV reports. */
int hidstub_set_voltage(const char *path, float volts)
{
    struct unit *u = locked_unit(path);
    if (u)
        u->voltage = volts;
    pthread_mutex_unlock(&lock);
    return u ? 0 : -1;
}

/* Raises an error code: it becomes active (REC), new (RNE) and part of the history (RED). */
int hidstub_raise_error(const char *path, int code)
{
    struct unit *u = locked_unit(path);
    if (u)
        raise_error(u, (unsigned char)code);
    pthread_mutex_unlock(&lock);
    return u ? 0 : -1;
}

/* Copies the path of the last uploaded file into name (52 bytes) and up to length of its bytes
 * into data; returns the file's length, or -1 for an unknown path. */
int hidstub_file(const char *path, char *name, unsigned char *data, int length)
{
    struct unit *u = locked_unit(path);
    int result = -1;
    if (u) {
        memcpy(name, u->file_name, sizeof(u->file_name));
        memcpy(data, u->file, u->file_length < length ? u->file_length : length);
        result = u->file_length;
    }
    pthread_mutex_unlock(&lock);
    return result;
}

/* The number of restarts (SRS) of the unit, or -1 for an unknown path. */
int hidstub_restarts(const char *path)
{
    struct unit *u = locked_unit(path);
    int result = u ? u->restarts : -1;
    pthread_mutex_unlock(&lock);
    return result;
}
