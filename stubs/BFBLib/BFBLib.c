/*
 * BFBLib.c - STAND-IN for the native engine library BFBLib (the biofeedback engine and its
 * device), which cannot be had here. A plain engine with real state: one simulated heart-rate
 * device (plus a second simulated person for the "_D2" measurement ids), users kept on disk, the
 * feedback-class and measurement registries, the breath pacer, sessions recorded while they run,
 * and the summaries, sub-sessions and statistics computed from the recorded sessions.
 * Build: gcc -shared -fPIC -O1 -o libBFBLib.so BFBLib.c -lm
 *
 * Every call returns 0 Ok, 1 GenericError or 2 InvalidArgument; a failing call sets the last error
 * (one per process, so GetLastError works with any handle, even 0).
 *
 * Data directory: Create's dataDirectory when not empty, else $BFBLIB_DATA_DIR, else ./bfblib-data.
 *   <root>/<user>/Settings.xml      the user's record:
 *     <User OptimalSecondsPerBreath="7.000" Flags="" LastGraphingScreen="" FeedbackType="" DifficultyLevel=""/>
 *   <root>/<user>/SessionNNNN.xml   one file a recorded session, written when it stops:
 *     <?xml version="1.0" encoding="UTF-8"?>
 *     <Session Number="3" Type="Techniques" Subtype="Graph Training" Category="GraphTraining"
 *              SubCategory="GraphTraining" Start="2024-05-01T10:20:30.123" FeedbackType="SimpleHRV"
 *              FeedbackClasses="SimpleHRV,HRV" DifficultyLevels="Standard,Hard" Duration="62.500"
 *              BreathTime="7.000">
 *     <Measurement Id="WDHR" Name="Heart Rate" Units="beats per minute" ShortUnits="bpm" Low="40"
 *                  High="140">0.000,71.2000 1.000,73.9000 ...</Measurement>
 *     <Comment Time="12.000">text the user entered</Comment>
 *     </Session>
 *   One Measurement element per recorded scalar measurement (every registered id without "_D2"
 *   and not spectral); its text is space-separated "time,value" pairs, one a second from time 0,
 *   time = seconds of recording (pauses excluded). Start is local time with milliseconds; Duration
 *   is the recorded seconds; BreathTime the mean pacer breath time (s); FeedbackType the primary
 *   loaded feedback class, FeedbackClasses all loaded ones; DifficultyLevels each level in use, in
 *   order. Attribute values and texts are XML-escaped; numbers use '.'.
 *   Sub-sessions: a session is cut at each comment: sub-session 0 "Start" runs from 0 to the first
 *   comment, sub-session k from comment k to comment k+1 (or the end) and is named by its text.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdbool.h>
#include <stddef.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdarg.h>
#include <math.h>
#include <time.h>
#include <locale.h>
#include <dirent.h>
#include <errno.h>
#include <unistd.h>
#include <sys/stat.h>

#define API __attribute__((visibility("default")))
enum { OK = 0, GENERIC = 1, INVALID = 2 };
typedef int32_t SVResult;
typedef void *SVApp;

/* interop structs, 64-bit layouts of src/SVClient.NativeTypes.cs and TeldeTix/BFBLibInterop */
typedef struct { int32_t length; const char *data; } SVString;
typedef struct { const SVString *codeString, *message, *context, *trace; } SVLastError;
typedef struct { int32_t size; void *entries; } SVList;
typedef struct { const SVString *name, *userFriendlyName, *characteristic, *longCharacteristic, *primaryMeasurementId, *description; } SVFeedbackClass;
typedef struct { const SVString *id, *name, *shortName, *units, *shortUnits, *description; bool isRanged; double low, high; bool isSpectral; } SVMeasurement;
typedef struct { const SVString *measurementId; int32_t status; double value; } SVScalarReading;
typedef struct { double frequency, value; } SVSpectrumBin;
typedef struct { const SVString *measurementId; int32_t numBins; SVSpectrumBin *spectrum; } SVSpectralReading;
typedef struct { double timeStamp, value; } SVBufferSample;
typedef struct { const SVString *name; double optimalSecondsPerBreath; const SVString *lastGraphingScreen, *flags, *difficultyLevel, *feedbackType; } SVUser;
typedef struct { int32_t statusCode; const SVString *descriptionShort, *descriptionLong; } SVDeviceStatus;
typedef struct { int32_t status; const SVString *type, *subtype; double length; const SVString *startIsoDateTime; int32_t number; } SVSessionAttributes;
typedef struct { SVString displayName, sessionFeedbackClassName, statisticFeedbackClassName; } SVFilterBasic;
typedef struct { SVString trainingCategoryName, trainingCategoryItemName; } SVFilterCategory;
typedef struct { SVString sessionType, sessionSubtype; } SVFilterTypeSubtype;
typedef struct { SVString orderModifier; bool isPercent; int32_t value; } SVStatLimit;
typedef struct { bool isSet; int32_t sampleCount; double value; } SVStatData;
typedef struct { const SVString *name, *value; } SVSummaryAttribute;
typedef struct { int32_t numAttributes; SVSummaryAttribute *attributes; } SVSessionSummary;
typedef struct { SVString statisticType; double statisticValue; } SVMeasStatData;
typedef struct { SVString measurementId; int32_t size; SVMeasStatData *entries; } SVMeasStatList;
typedef struct { const SVString *name; double startTime, endTime; int32_t indexWithinSession; SVList statisticTable; } SVSubsession;
_Static_assert(sizeof(SVMeasurement) == 80 && offsetof(SVMeasurement, low) == 56 && sizeof(SVUser) == 48, "layout");
_Static_assert(sizeof(SVSessionAttributes) == 48 && sizeof(SVStatLimit) == 24 && offsetof(SVStatLimit, value) == 20, "layout");
_Static_assert(sizeof(SVSubsession) == 48 && sizeof(SVMeasStatList) == 32 && sizeof(SVFilterBasic) == 48, "layout");

/* ---- results: every returned object is a chain of blocks freed by one Release ---- */
typedef struct Node { struct Node *next; max_align_t data[]; } Node;
#define NODE(p) ((Node *)((char *)(p) - offsetof(Node, data)))
static void *bag_new(size_t n) { return ((Node *)calloc(1, sizeof(Node) + n))->data; }
static void *bag_alloc(void *root, size_t n)
{
	Node *r = NODE(root), *b = calloc(1, sizeof(Node) + n);
	b->next = r->next;
	r->next = b;
	return b->data;
}
static void bag_free(void *root)
{
	for (Node *b = root ? NODE(root) : NULL, *nx; b; b = nx) { nx = b->next; free(b); }
}
static SVString bag_inline(void *root, const char *s)
{
	size_t n = strlen(s);
	char *d = bag_alloc(root, n + 1);
	memcpy(d, s, n + 1);
	return (SVString){ (int32_t)n, d };
}
static const SVString *bag_str(void *root, const char *s)
{
	SVString *v = bag_alloc(root, sizeof *v);
	*v = bag_inline(root, s ? s : "");
	return v;
}

/* ---- last error ---- */
static char g_code[32], g_msg[512], g_ctx[96];
static bool g_hasErr;
static SVResult fail(int code, const char *fn, const char *fmt, ...)
{
	va_list ap;
	va_start(ap, fmt);
	vsnprintf(g_msg, sizeof g_msg, fmt, ap);
	va_end(ap);
	snprintf(g_code, sizeof g_code, "%s", code == INVALID ? "InvalidArgument" : "GenericError");
	snprintf(g_ctx, sizeof g_ctx, "%s", fn);
	g_hasErr = true;
	return code;
}
#define FAIL(code, ...) fail(code, __func__, __VA_ARGS__)
static SVLastError *make_err(void)
{
	SVLastError *e = bag_new(sizeof *e);
	e->codeString = bag_str(e, g_code);
	e->message = bag_str(e, g_msg);
	e->context = bag_str(e, g_ctx);
	return e;
}

/* ---- small helpers ---- */
#define TAU 6.283185307179586
static double sq(double x) { return x * x; }
static double clampd(double v, double lo, double hi) { return v < lo ? lo : v > hi ? hi : v; }
static double mono(void) { struct timespec t; clock_gettime(CLOCK_MONOTONIC, &t); return t.tv_sec + t.tv_nsec * 1e-9; }
static int svlen(SVString s) { return s.data && s.length > 0 ? s.length : 0; }
static bool sveq(SVString s, const char *c) { int n = svlen(s); return (int)strlen(c) == n && !memcmp(s.data, c, n); }
static const char *S(SVString s) /* NUL-terminated copy, from a ring of buffers */
{
	static char *ring[32];
	static size_t cap[32];
	static int k;
	int n = svlen(s);
	k = (k + 1) & 31;
	if (cap[k] < (size_t)n + 1) { ring[k] = realloc(ring[k], n + 1); cap[k] = n + 1; }
	if (n) memcpy(ring[k], s.data, n);
	ring[k][n] = 0;
	return ring[k];
}
static char *pathf(const char *fmt, ...)
{
	char *r;
	va_list ap;
	va_start(ap, fmt);
	if (vasprintf(&r, fmt, ap) < 0) r = NULL;
	va_end(ap);
	return r;
}
static char *slurp(const char *path)
{
	FILE *f = fopen(path, "rb");
	if (!f) return NULL;
	fseek(f, 0, SEEK_END);
	long n = ftell(f);
	fseek(f, 0, SEEK_SET);
	char *b = malloc(n + 1);
	b[fread(b, 1, n, f)] = 0;
	fclose(f);
	return b;
}
static void esc(FILE *f, const char *s)
{
	for (; *s; s++) {
		unsigned char c = *s;
		if (c == '&') fputs("&amp;", f);
		else if (c == '<') fputs("&lt;", f);
		else if (c == '>') fputs("&gt;", f);
		else if (c == '"') fputs("&quot;", f);
		else if (c < 32) fprintf(f, "&#%d;", c);
		else fputc(c, f);
	}
}
static char *unesc(const char *s, size_t n)
{
	char *r = malloc(n + 1), *o = r;
	const char *e = s + n, *sc;
	static const char *ent[][2] = { { "&amp;", "&" }, { "&lt;", "<" }, { "&gt;", ">" }, { "&quot;", "\"" }, { "&apos;", "'" } };
	while (s < e) {
		int i = 0;
		if (*s != '&' || !(sc = memchr(s, ';', e - s))) { *o++ = *s++; continue; }
		while (i < 5 && strncmp(s, ent[i][0], strlen(ent[i][0]))) i++;
		if (i < 5) *o++ = ent[i][1][0];
		else if (s[1] == '#') *o++ = (char)strtol(s + 2, NULL, 10);
		else { *o++ = *s++; continue; }
		s = sc + 1;
	}
	*o = 0;
	return r;
}
static char *xattr(const char *tag, const char *name) /* attribute of the element starting at tag */
{
	const char *end = strchr(tag, '>'), *p = tag;
	size_t n = strlen(name);
	for (; end && (p = strstr(p + 1, name)) && p < end; )
		if (p[-1] == ' ' && p[n] == '=' && p[n + 1] == '"') {
			const char *v = p + n + 2, *q = strchr(v, '"');
			return q ? unesc(v, q - v) : NULL;
		}
	return NULL;
}
static locale_t g_c_locale; /* numbers in files and summaries always use '.' */
#define C_LOCALE_BEGIN locale_t old_loc = uselocale(g_c_locale)
#define C_LOCALE_END uselocale(old_loc)

/* ---- measurement registry ---- */
enum { M_HBM, M_HR, M_HRS, M_HRA, M_HRR, M_HRAR, M_HRPA, M_HRVLFP, M_HRVLFPABS, M_HRVLFPRANGED, M_SIMPLEHRV,
	M_HRSPECTRAL, M_Z41, M_Z42, M_BVP, M_BVPERROR, M_Z17, M_Z28, M_SCL, M_SCLST, M_Z25, M_Z27, M_Z29, M_Z18,
	M_Z19, M_Z20, M_Z39, M_Z36, M_AROUSALEXC, M_RELAX, M_Z23, M_Z26, M_Z31, M_Z32, M_Z33, M_Z34, M_Z35,
	M_PACER, M_REALPACER, M_BREATHTIME, M_GP8TEMP, M_GP8TEMPR, M_GP8EMGS, M_GP8EMGSR, M_COUNT };
typedef struct { const char *id, *name, *units, *shortUnits; double lo, hi; int d2; } MDef;
static const MDef MD[M_COUNT] = {
	[M_HBM] = { "HEARTBEATMARKERS", "Heart Beat Markers", "seconds", "s", 0.25, 2, 0 },
	[M_HR] = { "WDHR", "Heart Rate", "beats per minute", "bpm", 40, 140, 0 },
	[M_HRS] = { "WDHRS", "Smooth Heart Rate", "beats per minute", "bpm", 40, 140, 1 },
	[M_HRA] = { "WDHRA", "Average Heart Rate", "beats per minute", "bpm", 40, 140, 1 },
	[M_HRR] = { "WDHRR", "Heart Rate Range", "beats per minute", "bpm", 0, 30, 1 },
	[M_HRAR] = { "WDHRAR", "Average Heart Rate Ranged", "fraction", "", 0, 1, 1 },
	[M_HRPA] = { "WDHRPA", "Heart Rate Peak Amplitude", "beats per minute", "bpm", 0, 15, 0 },
	[M_HRVLFP] = { "WDHRVLFP", "Heart Rhythm Smoothness", "fraction", "", 0, 1, 1 },
	[M_HRVLFPABS] = { "WDHRVLFPABS", "Raw Heart Rhythm Smoothness", "fraction", "", 0, 1, 1 },
	[M_HRVLFPRANGED] = { "WDHRVLFPRANGED", "Heart Rhythm Smoothness Ranged", "fraction", "", 0, 1, 1 },
	[M_SIMPLEHRV] = { "WDSIMPLEHRV", "Simple Heart Rhythm Smoothness", "fraction", "", 0, 1, 1 },
	[M_HRSPECTRAL] = { "WDHRSPECTRAL", "Heart Rate Spectrum", "relative power", "", 0, 1, 0 },
	[M_Z41] = { "WDZ41", "Heart Rate Error", "flag", "", 0, 1, 1 },
	[M_Z42] = { "WDZ42", "Coherence Ratio", "ratio", "", 0, 25, 0 },
	[M_BVP] = { "WDBVP", "Blood Volume Pulse", "raw units", "", 347000, 348000, 1 },
	[M_BVPERROR] = { "WDBVPERROR", "Blood Volume Pulse Error", "flag", "", 0, 1, 1 },
	[M_Z17] = { "WDZ17", "BVP Amplitude", "raw units", "", 200, 500, 1 },
	[M_Z28] = { "WDZ28", "BVP Amplitude Ranged", "fraction", "", 0, 1, 1 },
	[M_SCL] = { "WDSCL", "Skin Conductance Level", "microsiemens", "uS", 1, 5, 1 },
	[M_SCLST] = { "WDSCLST", "SCL Stability", "fraction", "", 0, 1, 1 },
	[M_Z25] = { "WDZ25", "SCL Above Average Ranged", "fraction", "", 0, 1, 0 },
	[M_Z27] = { "WDZ27", "SCL Stability Ranged", "fraction", "", 0, 1, 1 },
	[M_Z29] = { "WDZ29", "SCL Ranged", "fraction", "", 0, 1, 1 },
	[M_Z18] = { "WDZ18", "Valence", "fraction", "", 0, 1, 1 },
	[M_Z19] = { "WDZ19", "Arousal", "fraction", "", 0, 1, 1 },
	[M_Z20] = { "WDZ20", "Activity", "fraction", "", 0, 1, 0 },
	[M_Z39] = { "WDZ39", "Valence Adjusted", "fraction", "", 0, 1, 1 },
	[M_Z36] = { "WDZ36", "Emotion Strength", "fraction", "", 0, 1, 0 },
	[M_AROUSALEXC] = { "WDAROUSALEXCITEMENT", "Arousal Excitement", "fraction", "", 0, 1, 1 },
	[M_RELAX] = { "RELAXATION", "Relaxation", "fraction", "", 0, 1, 1 },
	[M_Z23] = { "WDZ23", "Heart Rate Mirrored Ranged", "fraction", "", 0, 1, 0 },
	[M_Z26] = { "WDZ26", "HRV Ranged", "fraction", "", 0, 1, 0 },
	[M_Z31] = { "WDZ31", "Heart Rate Smooth", "beats per minute", "bpm", 40, 140, 0 },
	[M_Z32] = { "WDZ32", "Heart Rate Range Ranged", "fraction", "", 0, 1, 1 },
	[M_Z33] = { "WDZ33", "Heart Rate LF Power", "fraction", "", 0, 1, 0 },
	[M_Z34] = { "WDZ34", "Heart Rate HF Power", "fraction", "", 0, 1, 0 },
	[M_Z35] = { "WDZ35", "LF Dominant", "flag", "", 0, 1, 0 },
	[M_PACER] = { "BREATHPACER", "Breath Pacer", "fraction", "", 0, 1, 0 },
	[M_REALPACER] = { "REALBREATHPACER", "Real Breath Pacer", "fraction", "", 0, 1, 0 },
	[M_BREATHTIME] = { "BREATHTIME", "Breath Time", "seconds per breath", "s", 2, 30, 0 },
	[M_GP8TEMP] = { "GP8TEMP", "Skin Temperature", "degrees Fahrenheit", "F", 60, 100, 0 },
	[M_GP8TEMPR] = { "GP8TEMPR", "Skin Temperature Ranged", "fraction", "", 0, 1, 0 },
	[M_GP8EMGS] = { "GP8EMGS", "Muscle Tension", "microvolts", "uV", 100, 300, 0 },
	[M_GP8EMGSR] = { "GP8EMGSR", "Muscle Tension Ranged", "fraction", "", 0, 1, 0 },
};
static struct { char id[40]; int base, who; SVString sid; } REG[2 * M_COUNT];
static int NREG, REGOF[M_COUNT];
static int reg_find(const char *id) { for (int r = 0; r < NREG; r++) if (!strcmp(REG[r].id, id)) return r; return -1; }
#define NBINS 64

/* feedback classes: name, friendly name, characteristic, long characteristic, description, primary */
static const struct { const char *name, *friendly, *ch, *longCh, *desc; int primary; } FB[] = {
	{ "SimpleHRV", "Simple HRV", "smoothness", "heart rhythm smoothness", "Smoothness of the heart rhythm, simple measure", M_SIMPLEHRV },
	{ "HRV", "HRV", "smoothness", "heart rhythm smoothness", "Smoothness of the heart rhythm", M_HRVLFP },
	{ "SCL", "Skin Conductance", "level", "skin conductance level", "Skin conductance level", M_Z29 },
	{ "Valence", "Valence", "positivity", "emotional positivity", "Positivity of the emotional state", M_Z18 },
	{ "HRRange", "Heart Rate Range", "range", "heart rate range", "Swing of the heart rate in a breath", M_Z32 },
	{ "HRVRaw", "Raw HRV", "raw smoothness", "raw heart rhythm smoothness", "Unscaled smoothness of the heart rhythm", M_HRVLFPABS },
	{ "SCLStability", "SCL Stability", "stability", "skin conductance stability", "Stability of the skin conductance level", M_Z27 },
};
#define NFB ((int)(sizeof FB / sizeof FB[0]))
static int fb_find(const char *n) { for (int i = 0; i < NFB; i++) if (!strcmp(FB[i].name, n)) return i; return -1; }

/* training categories: session type, subtype -> category, item */
static const char *TC[][4] = {
	{ "Techniques", "Graph Training", "GraphTraining", "GraphTraining" }, { "Mobile Games", "Infinite Runner", "MobileGames", "InfiniteRunner" },
	{ "Mobile Games", "Match3", "MobileGames", "Match3" }, { "Particle Play", "", "ParticlePlay", "ParticlePlay" },
	{ "Particle Editor", "Particle Editor", "ParticleEditor", "ParticleEditor" }, { "Mobile Games", "Mobile Overlay", "MobileOverlay", "MobileOverlay" },
	{ "Simple Slider", "", "SimpleSlider", "SimpleSlider" }, { "Inclusion Check", "", "InclusionCheck", "InclusionCheck" },
	{ "Mobile Games", "Touch", "Touch", "Touch" },
	{ "Environments", "Breath Spirals", "Environments", "BreathSpirals" }, { "Environments", "Shape Shifter", "Environments", "ShapeShifter" },
	{ "Environments", "Streaming Water", "Environments", "StreamingWater" }, { "Environments", "Floral Pattern", "Environments", "FloralPattern" },
	{ "Environments", "Rowboat Sunset", "Environments", "RowboatSunset" }, { "Environments", "Red Plasma", "Environments", "RedPlasma" },
	{ "Environments", "DNA Metal", "Environments", "DNAMetal" }, { "Environments", "Clouds", "Environments", "Clouds" },
	{ "Environments", "Tropical Ocean", "Environments", "TropicalOcean" }, { "Environments", "Audio 1", "Environments", "Audio1" },
	{ "Environments", "Audio 2", "Environments", "Audio2" }, { "Environments", "Audio 3", "Environments", "Audio3" },
	{ "Environments", "Audio 4", "Environments", "Audio4" }, { "Environments", "Clicks", "Environments", "Clicks" },
	{ "Mini Games", "Hyacinth Flower", "MiniGames", "HyacinthFlower" }, { "Mini Games", "Sunrise", "MiniGames", "Sunrise" },
	{ "Mini Games", "City at Night", "MiniGames", "CityAtNight" }, { "Mini Games", "Home Building", "MiniGames", "HomeBuilding" },
	{ "Mini Games", "Tree Seasons", "MiniGames", "TreeSeasons" }, { "Mini Games", "Space Shuttle", "MiniGames", "SpaceShuttle" },
};

/* statistics: enum names of src/TeldeTix/SessionStatistics/StatisticMethod.cs and StatisticType.cs */
static const char *METHOD[] = { "Total", "Average", "AverageWeightedByDuration", "Max", "Min", "Change", "PercentChange" };
enum { OP_AVG, OP_MAX, OP_MIN, OP_CHG, OP_PCT, OP_START, OP_END, OP_F15, OP_L15, OP_T1, OP_T2, OP_T3, OP_DUR, OP_BREATH };
#define PTT (-1) /* percent to target: the statistic feedback class's primary measurement, scaled to 0..1 */
static const struct { const char *name; int meas, op; } ST[] = {
	{ "HRMax", M_HR, OP_MAX }, { "HRMin", M_HR, OP_MIN }, { "HRAverage", M_HR, OP_AVG }, { "HRChange", M_HR, OP_CHG },
	{ "HRPercentChange", M_HR, OP_PCT }, { "HRAverageMax", M_HRA, OP_MAX }, { "HRAverageMin", M_HRA, OP_MIN },
	{ "HRAverageChange", M_HRA, OP_CHG }, { "HRAveragePercentChange", M_HRA, OP_PCT }, { "SCLChange", M_SCL, OP_CHG },
	{ "SCLPercentChange", M_SCL, OP_PCT }, { "SCLSTAverage", M_SCLST, OP_AVG }, { "BVPAmplitudeAverage", M_Z17, OP_AVG },
	{ "BVPAmplitudeChange", M_Z17, OP_CHG }, { "BVPAmplitudePercentChange", M_Z17, OP_PCT },
	{ "RawSimpleHRVAverage", M_SIMPLEHRV, OP_AVG }, { "BreathTime", 0, OP_BREATH }, { "Duration", 0, OP_DUR },
	{ "PercentToTargetMax", PTT, OP_MAX }, { "PercentToTargetMin", PTT, OP_MIN }, { "PercentToTargetAverage", PTT, OP_AVG },
	{ "PercentToTargetChange", PTT, OP_CHG }, { "PercentToTargetAverageFirst15", PTT, OP_F15 },
	{ "PercentToTargetAverageLast15", PTT, OP_L15 }, { "PercentToTargetAverageFirstThird", PTT, OP_T1 },
	{ "PercentToTargetAverageMiddleThird", PTT, OP_T2 }, { "PercentToTargetAverageLastThird", PTT, OP_T3 },
};
#define NST ((int)(sizeof ST / sizeof ST[0]))

/* ---- engine state ---- */
typedef struct { int n, cap; double *t, *v; } Series;
typedef struct { double t; char *text; } Comment;
enum { A_TYPE, A_SUBTYPE, A_CAT, A_ITEM, A_START, A_FEEDBACK, A_CLASSES, A_DIFF, A_N };
static const char *SATTR[A_N] = { "Type", "Subtype", "Category", "SubCategory", "Start", "FeedbackType", "FeedbackClasses", "DifficultyLevels" };
typedef struct { int number; char *file, *a[A_N]; double length, breath; Series ser[M_COUNT]; Comment *com; int ncom; } Sess;

typedef struct { double base, hr, hrs, hra, hrr, lo, hi, smooth, smoothSlow, breath, bphase, beat, lastBeat, ibi, scl, sclEma; int beats; } Person;
#define BUFCAP 2048
typedef struct Buf { struct Buf *next; int r, head, n; SVBufferSample s[BUFCAP]; } Buf;
typedef struct Pause { struct Pause *next; } Pause;
typedef struct App {
	struct App *next;
	char *root, *user, *devErr, *difficulty;
	double clock, last, smoothMul, step; /* step: BFBLIB_CLOCK_STEP, seconds the clock advances each update (0: real time) */
	int sim, berrymed;
	Person p[2];
	double breathTime, holdIn, holdOut, phase, pacer; /* breath pacer */
	int useTotal, adaptive;
	int loaded[16], nloaded, primary;
	Buf *bufs;
	Pause *pauses;
	Sess *live; /* the recording session */
	double nextSample, breathSum;
	char *ctype, *csub, *cstart; /* the current (or last) session's attributes */
	int cnum;
	double clength;
	char *cacheUser; /* sessions of cacheUser, loaded from disk, by number */
	Sess **cache;
	int ncache;
} App;
static App *g_apps;
static App *getapp(SVApp h, const char *fn)
{
	for (App *a = g_apps; a; a = a->next) if (a == h) return a;
	fail(INVALID, fn, "invalid application handle");
	return NULL;
}
#define APP App *a = getapp(app, __func__); if (!a) return INVALID
#define OUT(p) if (!(p)) return FAIL(INVALID, "null pointer argument")

/* ---- simulation ---- */
#define RESONANT 10.0 /* breath time (s) at which the simulated heart rhythm is smoothest */
static void pacer_step(App *a, double dt)
{
	double T = a->breathTime, hin = a->holdIn * T, hout = a->holdOut * T, br = a->useTotal ? T - hin - hout : T;
	if (br < 0.5) br = 0.5;
	double cyc = br + hin + hout, in = br / 2, x;
	a->phase += dt / cyc;
	if (a->phase >= 1) {
		a->phase -= floor(a->phase);
		if (a->adaptive) a->breathTime += clampd(RESONANT - a->breathTime, -0.1, 0.1);
	}
	x = a->phase * cyc;
	a->pacer = x < in ? (1 - cos(M_PI * x / in)) / 2 : x < in + hin ? 1 : x < 2 * in + hin ? (1 + cos(M_PI * (x - in - hin) / in)) / 2 : 0;
}
static void push(Buf *b, double t, double v)
{
	b->s[(b->head + b->n) % BUFCAP] = (SVBufferSample){ t, v };
	if (b->n < BUFCAP) b->n++;
	else b->head = (b->head + 1) % BUFCAP;
}
static void person_step(App *a, Person *p, int who, double dt)
{
	double t = a->clock, T = who ? 9.0 : a->breathTime, prev = p->bphase;
	if (who) { p->bphase = fmod(p->bphase + dt / T, 1); p->breath = (1 - cos(TAU * p->bphase)) / 2; }
	else { p->breath += (a->pacer - p->breath) * fmin(1, dt / 0.8); p->bphase = a->phase; }
	double target = a->sim ? clampd(0.1 + 0.8 * exp(-sq((T - RESONANT) / 3.5)) + 0.08 * sin(TAU * t / 97 + who), 0, 1) : 0.05;
	p->smooth += (target - p->smooth) * dt / 15;
	p->smoothSlow += (p->smooth - p->smoothSlow) * dt / 5;
	double amp = a->sim ? 1.5 + 8 * p->smooth : 0, drift = a->sim ? 1.5 * sin(TAU * t / 61 + who) : 0;
	p->hr = clampd(p->base + amp * (2 * p->breath - 1) + drift, 40, 140);
	p->hrs += (p->hr - p->hrs) * dt / 2;
	p->hra += (p->hr - p->hra) * dt / 30;
	p->lo = fmin(p->lo, p->hr);
	p->hi = fmax(p->hi, p->hr);
	if (p->bphase < prev) { p->hrr = p->hi - p->lo; p->lo = p->hi = p->hr; }
	p->scl = 3 + 0.6 * sin(TAU * t / 180 + who) + 0.3 * (0.5 - p->smooth);
	p->sclEma += (p->scl - p->sclEma) * dt / 20;
	p->beat += dt * p->hr / 60;
	if (p->beat >= 1) {
		p->beat -= 1;
		double bt = t - p->beat * 60 / p->hr;
		if (p->beats++) p->ibi = bt - p->lastBeat;
		p->lastBeat = bt;
		for (Buf *b = a->bufs; b && !who && p->ibi > 0; b = b->next)
			if (REG[b->r].base == M_HBM) push(b, bt, p->ibi);
	}
}
static double mval(App *a, int r)
{
	int k = REG[r].base, w = REG[r].who;
	Person *p = &a->p[w];
	double t = a->clock, smooth = p->smooth, v = 0, val = 0.2 + 0.7 * smooth, aro = clampd((p->hra - 55) / 35, 0, 1);
	double stab = clampd(1 - 2 * fabs(p->scl - p->sclEma), 0, 1), amp = 250 + 150 * smooth + 50 * sin(TAU * t / 75 + w);
	switch (k) {
	case M_HBM: v = p->ibi; break;
	case M_HR: v = p->hr; break;
	case M_HRS: case M_Z31: v = p->hrs; break;
	case M_HRA: v = p->hra; break;
	case M_HRR: v = p->hrr; break;
	case M_HRAR: v = (p->hra - 50) / 50; break;
	case M_HRPA: v = p->hrr / 2; break;
	case M_HRVLFP: case M_HRVLFPRANGED: case M_Z26: case M_Z33: v = smooth; break;
	case M_HRVLFPABS: v = 0.1 + 0.8 * smooth; break;
	case M_SIMPLEHRV: v = p->smoothSlow * a->smoothMul; break;
	case M_Z41: case M_BVPERROR: v = a->devErr != NULL; break;
	case M_Z42: v = (0.05 + smooth) / (0.05 + 0.3 * (1 - smooth)); break;
	case M_BVP: v = 347500 + 350 * (exp(-sq((p->beat - 0.25) / 0.08)) + 0.35 * exp(-sq((p->beat - 0.55) / 0.1)) - 0.3); break;
	case M_Z17: v = amp; break;
	case M_Z28: v = (amp - 200) / 300; break;
	case M_SCL: v = p->scl; break;
	case M_SCLST: case M_Z27: v = stab; break;
	case M_Z25: v = 0.5 + p->scl - p->sclEma; break;
	case M_Z29: v = (p->scl - 2) / 2; break;
	case M_Z18: v = val; break;
	case M_Z39: v = 0.1 + 0.8 * val; break;
	case M_Z19: v = aro; break;
	case M_RELAX: v = 1 - aro; break;
	case M_Z20: v = 0.4 + 0.3 * sin(TAU * t / 53 + w); break;
	case M_Z36: v = (val + aro) / 2; break;
	case M_AROUSALEXC: v = 0.5 * aro + 0.5 * (1 - stab); break;
	case M_Z23: v = 1 - (p->hr - 40) / 100; break;
	case M_Z32: v = p->hrr / 15; break;
	case M_Z34: v = 0.05 + 0.3 * (1 - smooth); break;
	case M_Z35: v = smooth > 0.5; break;
	case M_PACER: v = a->pacer; break;
	case M_REALPACER: v = p->breath; break;
	case M_BREATHTIME: v = a->breathTime; break;
	case M_GP8TEMP: v = 80 + 3 * sin(TAU * t / 300 + w); break;
	case M_GP8TEMPR: v = 0.5 + 0.5 * sin(TAU * t / 300 + w); break;
	case M_GP8EMGS: v = 200 + 30 * sin(TAU * t / 23 + w); break;
	case M_GP8EMGSR: v = 0.5 + 0.5 * sin(TAU * t / 23 + w); break;
	}
	return clampd(v, MD[k].lo, MD[k].hi);
}
static int rstatus(App *a, int r) { return a->devErr ? 2 : REG[r].base == M_HBM && a->p[0].ibi <= 0 ? 1 : 0; }
static void spectrum(App *a, SVSpectrumBin *b)
{
	double fp = 1 / a->breathTime, smooth = a->p[0].smooth;
	for (int k = 0; k < NBINS; k++) {
		double f = k * 0.5 / (NBINS - 1);
		b[k] = (SVSpectrumBin){ f, clampd(smooth * exp(-sq((f - fp) / 0.012)) + 0.3 * (1 - smooth) * exp(-sq((f - 0.25) / 0.05)) + 0.02, 0, 1) };
	}
}
static void ser_push(Series *sr, double t, double v)
{
	if (sr->n == sr->cap) {
		sr->cap = sr->cap ? 2 * sr->cap : 64;
		sr->t = realloc(sr->t, sr->cap * sizeof *sr->t);
		sr->v = realloc(sr->v, sr->cap * sizeof *sr->v);
	}
	sr->t[sr->n] = t;
	sr->v[sr->n++] = v;
}
static void record(App *a)
{
	for (int k = 0; k < M_COUNT; k++)
		if (k != M_HRSPECTRAL && (k != M_HBM || a->p[0].ibi > 0)) ser_push(&a->live->ser[k], a->live->length, mval(a, REGOF[k]));
}
static void step(App *a, double dt)
{
	a->clock += dt;
	if (a->devErr) return; /* a device error freezes the readings and pauses the session */
	pacer_step(a, dt);
	person_step(a, &a->p[0], 0, dt);
	person_step(a, &a->p[1], 1, dt);
	for (Buf *b = a->bufs; b; b = b->next)
		if (REG[b->r].base != M_HBM) push(b, a->clock, mval(a, b->r));
	if (a->live && !a->pauses) {
		a->live->length += dt;
		a->breathSum += a->breathTime * dt;
		if (a->live->length >= a->nextSample - 1e-9) { record(a); a->nextSample += 1; }
	}
}

/* ---- users ---- */
static const char *SKEY[4] = { "Flags", "LastGraphingScreen", "FeedbackType", "DifficultyLevel" };
typedef struct { double osb; char *v[4]; } Settings;
static bool badname(const char *n) { return !*n || *n == '.' || strchr(n, '/') || strchr(n, '\\') || strlen(n) > 200; }
static bool user_exists(App *a, const char *u)
{
	struct stat st;
	char *p = pathf("%s/%s/Settings.xml", a->root, u);
	bool r = !badname(u) && !stat(p, &st) && S_ISREG(st.st_mode);
	free(p);
	return r;
}
static bool user_load(App *a, const char *u, Settings *st)
{
	char *p = pathf("%s/%s/Settings.xml", a->root, u), *x = slurp(p), *t = x ? strstr(x, "<User ") : NULL, *o;
	free(p);
	if (!t) { free(x); return false; }
	C_LOCALE_BEGIN;
	o = xattr(t, "OptimalSecondsPerBreath");
	st->osb = o ? strtod(o, NULL) : 0;
	C_LOCALE_END;
	free(o);
	for (int i = 0; i < 4; i++) if (!(st->v[i] = xattr(t, SKEY[i]))) st->v[i] = strdup("");
	free(x);
	return true;
}
static bool user_save(App *a, const char *u, const Settings *st)
{
	char *p = pathf("%s/%s/Settings.xml", a->root, u);
	FILE *f = fopen(p, "w");
	free(p);
	if (!f) return false;
	C_LOCALE_BEGIN;
	fprintf(f, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<User OptimalSecondsPerBreath=\"%.3f\"", st->osb);
	C_LOCALE_END;
	for (int i = 0; i < 4; i++) { fprintf(f, " %s=\"", SKEY[i]); esc(f, st->v[i]); fputc('"', f); }
	fputs("/>\n", f);
	return fclose(f) == 0;
}
static void settings_free(Settings *st) { for (int i = 0; i < 4; i++) free(st->v[i]); }
static void fill_user(void *bag, SVUser *u, const char *name, const Settings *st)
{
	*u = (SVUser){ bag_str(bag, name), st->osb, bag_str(bag, st->v[1]), bag_str(bag, st->v[0]), bag_str(bag, st->v[3]), bag_str(bag, st->v[2]) };
}

/* ---- sessions on disk ---- */
static void sess_free(Sess *s)
{
	if (!s) return;
	free(s->file);
	for (int i = 0; i < A_N; i++) free(s->a[i]);
	for (int k = 0; k < M_COUNT; k++) { free(s->ser[k].t); free(s->ser[k].v); }
	for (int i = 0; i < s->ncom; i++) free(s->com[i].text);
	free(s->com);
	free(s);
}
static bool sess_write(App *a, Sess *s, const char *user)
{
	char *p = pathf("%s/%s/%s", a->root, user, s->file);
	FILE *f = fopen(p, "w");
	free(p);
	if (!f) return false;
	C_LOCALE_BEGIN;
	fprintf(f, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<Session Number=\"%d\"", s->number);
	for (int i = 0; i < A_N; i++) { fprintf(f, " %s=\"", SATTR[i]); esc(f, s->a[i]); fputc('"', f); }
	fprintf(f, " Duration=\"%.3f\" BreathTime=\"%.3f\">\n", s->length, s->breath);
	for (int k = 0; k < M_COUNT; k++) {
		if (!s->ser[k].n) continue;
		fprintf(f, "<Measurement Id=\"%s\" Name=\"", MD[k].id);
		esc(f, MD[k].name);
		fprintf(f, "\" Units=\"%s\" ShortUnits=\"%s\" Low=\"%g\" High=\"%g\">", MD[k].units, MD[k].shortUnits, MD[k].lo, MD[k].hi);
		for (int j = 0; j < s->ser[k].n; j++) fprintf(f, "%s%.3f,%.4f", j ? " " : "", s->ser[k].t[j], s->ser[k].v[j]);
		fputs("</Measurement>\n", f);
	}
	for (int i = 0; i < s->ncom; i++) {
		fprintf(f, "<Comment Time=\"%.3f\">", s->com[i].t);
		esc(f, s->com[i].text);
		fputs("</Comment>\n", f);
	}
	fputs("</Session>\n", f);
	C_LOCALE_END;
	return fclose(f) == 0;
}
static Sess *sess_load(const char *path, const char *file)
{
	char *x = slurp(path), *t = x ? strstr(x, "<Session ") : NULL, *v, *m, *e;
	if (!t) { free(x); return NULL; }
	C_LOCALE_BEGIN;
	Sess *s = calloc(1, sizeof *s);
	s->file = strdup(file);
	v = xattr(t, "Number"); s->number = v ? atoi(v) : 0; free(v);
	v = xattr(t, "Duration"); s->length = v ? strtod(v, NULL) : 0; free(v);
	v = xattr(t, "BreathTime"); s->breath = v ? strtod(v, NULL) : 0; free(v);
	for (int i = 0; i < A_N; i++) if (!(s->a[i] = xattr(t, SATTR[i]))) s->a[i] = strdup("");
	for (m = strstr(t, "<Measurement "); m; m = strstr(m + 1, "<Measurement ")) {
		int r;
		v = xattr(m, "Id");
		r = v ? reg_find(v) : -1;
		free(v);
		if (r < 0 || REG[r].who) continue;
		for (char *q = strchr(m, '>') + 1; *q && *q != '<'; ) {
			double tv = strtod(q, &e), vv;
			if (e == q || *e != ',') break;
			vv = strtod(e + 1, &q);
			if (q == e + 1) break;
			ser_push(&s->ser[REG[r].base], tv, vv);
			while (*q == ' ' || *q == '\n') q++;
		}
	}
	for (m = strstr(t, "<Comment "); m; m = strstr(m + 1, "<Comment ")) {
		char *b = strchr(m, '>') + 1, *end = strstr(b, "</Comment>");
		if (!end) break;
		s->com = realloc(s->com, (s->ncom + 1) * sizeof *s->com);
		v = xattr(m, "Time");
		s->com[s->ncom++] = (Comment){ v ? strtod(v, NULL) : 0, unesc(b, end - b) };
		free(v);
	}
	C_LOCALE_END;
	free(x);
	return s;
}
static int sesscmp(const void *x, const void *y) { return (*(Sess *const *)x)->number - (*(Sess *const *)y)->number; }
static void cache_drop(App *a)
{
	for (int i = 0; i < a->ncache; i++) sess_free(a->cache[i]);
	free(a->cache);
	free(a->cacheUser);
	a->cache = NULL;
	a->ncache = 0;
	a->cacheUser = NULL;
}
static void cache_load(App *a, const char *u)
{
	if (a->cacheUser && !strcmp(a->cacheUser, u)) return;
	cache_drop(a);
	a->cacheUser = strdup(u);
	char *dp = pathf("%s/%s", a->root, u), tail[8];
	DIR *d = opendir(dp);
	struct dirent *e;
	int n;
	while (d && (e = readdir(d)))
		if (sscanf(e->d_name, "Session%d%7s", &n, tail) == 2 && !strcmp(tail, ".xml")) {
			char *p = pathf("%s/%s", dp, e->d_name);
			Sess *s = sess_load(p, e->d_name);
			free(p);
			if (!s) continue;
			a->cache = realloc(a->cache, (a->ncache + 1) * sizeof *a->cache);
			a->cache[a->ncache++] = s;
		}
	if (d) closedir(d);
	free(dp);
	if (a->ncache) qsort(a->cache, a->ncache, sizeof *a->cache, sesscmp);
}

/* ---- statistics ---- */
/* statistic op of samples [i0,i1) of a series; values scaled to 0..1 of [nlo,nhi] when nhi > nlo */
static bool sstat(const Series *sr, int i0, int i1, int op, double len, double nlo, double nhi, double *out)
{
	double t0 = -INFINITY, t1 = INFINITY, sum = 0, mx = -INFINITY, mn = INFINITY, st = 0, en = 0;
	int n = 0, k = (i1 - i0) / 10 > 1 ? (i1 - i0) / 10 : 1;
#define V(i) (nhi > nlo ? clampd((sr->v[i] - nlo) / (nhi - nlo), 0, 1) : sr->v[i])
	if (op == OP_F15) t1 = 0.15 * len;
	if (op == OP_L15) t0 = 0.85 * len;
	if (op == OP_T1) t1 = len / 3;
	if (op == OP_T2) { t0 = len / 3; t1 = 2 * len / 3; }
	if (op == OP_T3) t0 = 2 * len / 3;
	for (int i = i0; i < i1; i++)
		if (sr->t[i] >= t0 && sr->t[i] < t1) {
			sum += V(i); mx = fmax(mx, V(i)); mn = fmin(mn, V(i)); n++;
		}
	if (!n) return false;
	for (int j = 0; j < k; j++) { st += V(i0 + j) / k; en += V(i1 - 1 - j) / k; }
#undef V
	switch (op) {
	case OP_MAX: *out = mx; break;
	case OP_MIN: *out = mn; break;
	case OP_CHG: *out = en - st; break;
	case OP_PCT: if (st == 0) return false; *out = (en - st) / fabs(st) * 100; break;
	case OP_START: *out = st; break;
	case OP_END: *out = en; break;
	default: *out = sum / n;
	}
	return true;
}
/* value of statistic type ti for one session; sfb = statistic feedback class ("" = the session's own) */
static bool sess_value(const Sess *s, int ti, const char *sfb, double *out)
{
	int m = ST[ti].meas, f;
	if (ST[ti].op == OP_DUR) { *out = s->length; return true; }
	if (ST[ti].op == OP_BREATH) { *out = s->breath; return s->breath > 0; }
	if (m != PTT) return sstat(&s->ser[m], 0, s->ser[m].n, ST[ti].op, s->length, 0, 0, out);
	if ((f = fb_find(*sfb ? sfb : s->a[A_FEEDBACK])) < 0) return false;
	m = FB[f].primary;
	return sstat(&s->ser[m], 0, s->ser[m].n, ST[ti].op, s->length, MD[m].lo, MD[m].hi, out);
}
typedef struct { const SVFilterBasic *b; const SVFilterCategory *c; int nc, complex; const SVFilterTypeSubtype *ts; } Filter;
static bool catmatch(const Sess *s, const SVFilterCategory *c)
{
	return (!svlen(c->trainingCategoryName) || sveq(c->trainingCategoryName, s->a[A_CAT]))
		&& (!svlen(c->trainingCategoryItemName) || sveq(c->trainingCategoryItemName, s->a[A_ITEM]));
}
static bool match(const Sess *s, const Filter *f)
{
	if (f->b && svlen(f->b->sessionFeedbackClassName) && !sveq(f->b->sessionFeedbackClassName, s->a[A_FEEDBACK])) return false;
	if (f->ts && ((f->ts->sessionType.data && !sveq(f->ts->sessionType, s->a[A_TYPE]))
			|| (f->ts->sessionSubtype.data && !sveq(f->ts->sessionSubtype, s->a[A_SUBTYPE])))) return false;
	if (f->complex) {
		for (int i = 0; i < f->nc; i++) if (catmatch(s, &f->c[i])) return true;
		return false;
	}
	return !f->c || catmatch(s, f->c);
}
static SVResult statistic(SVApp app, SVString user, SVString method, SVString type, const SVStatLimit *lim, const Filter *f, SVStatData *out, const char *fn)
{
	App *a = getapp(app, fn);
	int mi = 0, ti = 0, n = 0, from, to;
	if (!a) return INVALID;
	if (!out) return fail(INVALID, fn, "null pointer argument");
	while (mi < 7 && !sveq(method, METHOD[mi])) mi++;
	while (ti < NST && !sveq(type, ST[ti].name)) ti++;
	const char *u = S(user), *sfb = f->b ? S(f->b->statisticFeedbackClassName) : "";
	if (mi == 7) return fail(INVALID, fn, "unknown statistic method '%s'", S(method));
	if (ti == NST) return fail(INVALID, fn, "unknown statistic type '%s'", S(type));
	if (!user_exists(a, u)) return fail(INVALID, fn, "unknown user '%s'", u);
	if (*sfb && fb_find(sfb) < 0) return fail(INVALID, fn, "unknown feedback class '%s'", sfb);
	if (f->complex && (f->nc < 0 || (f->nc && !f->c))) return fail(INVALID, fn, "invalid training category list");
	if (lim && ((!sveq(lim->orderModifier, "First") && !sveq(lim->orderModifier, "Last")) || lim->value < 0))
		return fail(INVALID, fn, "invalid statistic limit '%s' %d", S(lim->orderModifier), lim->value);
	cache_load(a, u);
	double *v = malloc((a->ncache + 1) * sizeof *v), *w = malloc((a->ncache + 1) * sizeof *w), r = 0, ws = 0, x;
	for (int i = 0; i < a->ncache; i++)
		if (match(a->cache[i], f) && sess_value(a->cache[i], ti, sfb, &x)) { v[n] = x; w[n++] = a->cache[i]->length; }
	from = 0;
	to = n;
	if (lim) {
		int k = lim->isPercent ? (int)ceil(n * fmin(lim->value, 100) / 100.0) : lim->value < n ? lim->value : n;
		if (sveq(lim->orderModifier, "Last")) from = n - k;
		else to = k;
	}
	bool set = to > from;
	for (int i = from; i < to; i++) {
		if (mi == 3) r = i == from ? v[i] : fmax(r, v[i]);
		else if (mi == 4) r = i == from ? v[i] : fmin(r, v[i]);
		else { r += mi == 2 ? v[i] * w[i] : v[i]; ws += w[i]; }
	}
	if (set && mi == 1) r /= to - from;
	if (set && mi == 2) { if (ws > 0) r /= ws; else { r = 0; for (int i = from; i < to; i++) r += v[i] / (to - from); } }
	if (set && mi == 5) r = v[to - 1] - v[from];
	if (set && mi == 6) { set = v[from] != 0; r = set ? (v[to - 1] - v[from]) / fabs(v[from]) * 100 : 0; }
	free(v);
	free(w);
	*out = (SVStatData){ set, to - from, set ? r : 0 };
	return OK;
}

/* ==== exports ==== */
static SVResult release(SVApp app, void **p, const char *fn)
{
	App *a = getapp(app, fn);
	if (!a) return INVALID;
	if (!p) return fail(INVALID, fn, "null pointer argument");
	bag_free(*p);
	*p = NULL;
	return OK;
}
#define RELEASE(Name) API SVResult SVPrototypeApplication##Name(SVApp app, void **p) { return release(app, p, __func__); }
RELEASE(ReleaseFeedbackClassRegistry)
RELEASE(ReleaseScalarMeasurementReadingList)
RELEASE(ReleaseSpectralMeasurementReadingList)
RELEASE(ReleaseSpectralMeasurementReading)
RELEASE(ReleaseMeasurementRegistry)
RELEASE(ReleaseUserList)
RELEASE(ReleaseStringList)
RELEASE(ReleaseSubsessionList)
RELEASE(ReleaseSessionSummaryList)
RELEASE(FreeCurrentUserDataDirectory)
RELEASE(ReleaseUser)
RELEASE(FreeRootDataDirectory)
RELEASE(ReleaseDeviceStatus)
RELEASE(ReleaseCurrentSessionAttributes)

API SVResult SVPrototypeApplicationGetLastError(SVApp app, SVLastError **err)
{
	(void)app;
	OUT(err);
	*err = g_hasErr ? make_err() : NULL;
	return OK;
}
API SVResult SVPrototypeApplicationFreeLastError(SVLastError **err, SVApp app)
{
	(void)app;
	OUT(err);
	bag_free(*err);
	*err = NULL;
	return OK;
}

static bool mkdirs(const char *path)
{
	char *p = strdup(path);
	struct stat st;
	for (char *s = p + 1; *s; s++)
		if (*s == '/') { *s = 0; mkdir(p, 0755); *s = '/'; }
	mkdir(p, 0755);
	free(p);
	return !stat(path, &st) && S_ISDIR(st.st_mode);
}
API SVResult SVPrototypeApplicationCreate(SVString dataDirectory, SVApp *app, SVLastError **err)
{
	const char *d = S(dataDirectory);
	char *root;
	if (err) *err = NULL;
	if (!NREG) {
		g_c_locale = newlocale(LC_ALL_MASK, "C", (locale_t)0);
		for (int k = 0; k < M_COUNT; k++)
			for (int w = 0; w <= MD[k].d2; w++, NREG++) {
				snprintf(REG[NREG].id, sizeof REG[NREG].id, "%s%s", MD[k].id, w ? "_D2" : "");
				REG[NREG].base = k;
				REG[NREG].who = w;
				REG[NREG].sid = (SVString){ (int32_t)strlen(REG[NREG].id), REG[NREG].id };
				if (!w) REGOF[k] = NREG;
			}
	}
	if (!*d) d = getenv("BFBLIB_DATA_DIR");
	if (!d || !*d) d = "./bfblib-data";
	if (!app) FAIL(INVALID, "null pointer argument");
	else if (!mkdirs(d) || !(root = realpath(d, NULL))) FAIL(GENERIC, "cannot create the data directory '%s': %s", d, strerror(errno));
	else {
		App *a = calloc(1, sizeof *a);
		a->root = root;
		a->breathTime = 7;
		a->useTotal = 1;
		a->sim = 1;
		a->smoothMul = 1;
		a->last = mono();
		if (getenv("BFBLIB_CLOCK_STEP")) a->step = atof(getenv("BFBLIB_CLOCK_STEP"));
		for (int w = 0; w < 2; w++) {
			Person *p = &a->p[w];
			p->base = p->hr = p->hrs = p->hra = p->lo = p->hi = 70 - 6 * w;
			p->hrr = 6;
			p->smooth = p->smoothSlow = 0.3;
			p->scl = p->sclEma = 3;
		}
		a->next = g_apps;
		g_apps = a;
		*app = a;
		return OK;
	}
	if (app) *app = NULL;
	if (err) *err = make_err();
	return app ? GENERIC : INVALID;
}
static SVResult stop_session(App *a, const char *fn);
API SVResult SVPrototypeApplicationDestroy(SVApp *app, SVLastError **err)
{
	App *a = app ? getapp(*app, __func__) : NULL, **pp;
	if (err) *err = NULL;
	if (!app) FAIL(INVALID, "null pointer argument");
	if (!a) { if (err) *err = make_err(); return INVALID; }
	if (a->live) sess_free(a->live); /* the client stops its own session first: one still recording is dropped */
	for (pp = &g_apps; *pp != a; pp = &(*pp)->next) ;
	*pp = a->next;
	for (Buf *b = a->bufs, *n; b; b = n) { n = b->next; free(b); }
	for (Pause *q = a->pauses, *n; q; q = n) { n = q->next; free(q); }
	cache_drop(a);
	free(a->root); free(a->user); free(a->devErr); free(a->difficulty);
	free(a->ctype); free(a->csub); free(a->cstart);
	free(a);
	*app = NULL;
	return OK;
}
API SVResult SVPrototypeApplicationUpdate(SVApp app)
{
	APP;
	double now = mono(), el = a->step > 0 ? a->step : now - a->last;
	a->last = now;
	if (el > 60) { a->clock += el - 60; el = 60; }
	for (; el > 1e-9; el -= 0.01) step(a, fmin(el, 0.01));
	return OK;
}
API SVResult SVPrototypeApplicationStartHeartRateSimulation(SVApp app) { APP; a->sim = 1; return OK; }
API SVResult SVPrototypeApplicationStopHeartRateSimulation(SVApp app) { APP; a->sim = 0; return OK; }
API SVResult SVPrototypeApplicationSetInstantHeartRate(SVApp app, double bpm)
{
	APP;
	if (!(bpm >= 20 && bpm <= 250)) return FAIL(INVALID, "heart rate %g is out of range", bpm);
	a->p[0].base = bpm;
	a->p[1].base = bpm - 6;
	return OK;
}
API SVResult SVPrototypeApplicationSetDeviceErrorMessage(SVApp app, SVString text)
{
	APP;
	free(a->devErr);
	a->devErr = strdup(svlen(text) ? S(text) : "Device error");
	return OK;
}
API SVResult SVPrototypeApplicationClearDeviceErrorMessage(SVApp app) { APP; free(a->devErr); a->devErr = NULL; return OK; }
API SVResult SVPrototypeApplicationGetDeviceStatus(SVApp app, SVDeviceStatus **out)
{
	APP;
	OUT(out);
	SVDeviceStatus *d = bag_new(sizeof *d);
	d->statusCode = a->devErr ? -1 : 1;
	d->descriptionShort = bag_str(d, a->devErr ? "Error" : "OK");
	d->descriptionLong = bag_str(d, a->devErr ? a->devErr : "Device ready");
	*out = d;
	return OK;
}

/* feedback classes */
API SVResult SVPrototypeApplicationGetFeedbackClassRegistry(SVApp app, SVList **out)
{
	APP;
	OUT(out);
	SVList *l = bag_new(sizeof *l);
	SVFeedbackClass *e = bag_alloc(l, NFB * sizeof *e);
	for (int i = 0; i < NFB; i++)
		e[i] = (SVFeedbackClass){ bag_str(l, FB[i].name), bag_str(l, FB[i].friendly), bag_str(l, FB[i].ch),
			bag_str(l, FB[i].longCh), bag_str(l, MD[FB[i].primary].id), bag_str(l, FB[i].desc) };
	*l = (SVList){ NFB, e };
	*out = l;
	return OK;
}
static void set_live_feedback(App *a)
{
	char b[256] = "";
	for (int i = 0; i < a->nloaded; i++) { if (i) strcat(b, ","); strcat(b, FB[a->loaded[i]].name); }
	free(a->live->a[A_FEEDBACK]);
	free(a->live->a[A_CLASSES]);
	a->live->a[A_FEEDBACK] = strdup(a->nloaded ? FB[a->loaded[a->primary]].name : "");
	a->live->a[A_CLASSES] = strdup(b);
}
API SVResult SVPrototypeApplicationLoadFeedbackClasses(SVApp app, const SVString *names, int32_t n, int32_t primary)
{
	APP;
	int idx[16];
	if (n < 0 || n > 16 || (n && !names)) return FAIL(INVALID, "invalid feedback class list");
	for (int i = 0; i < n; i++)
		if ((idx[i] = fb_find(S(names[i]))) < 0) return FAIL(INVALID, "unknown feedback class '%s'", S(names[i]));
	if (n && (primary < 0 || primary >= n)) return FAIL(INVALID, "primary feedback class index %d is out of range", primary);
	memcpy(a->loaded, idx, n * sizeof *idx);
	a->nloaded = n;
	a->primary = n ? primary : 0;
	if (a->live && n) set_live_feedback(a);
	return OK;
}
API SVResult SVPrototypeApplicationGetLoadedFeedbackClassList(SVApp app, SVList **out, int32_t *primary)
{
	APP;
	OUT(out);
	OUT(primary);
	SVList *l = bag_new(sizeof *l);
	SVString *e = bag_alloc(l, (a->nloaded + 1) * sizeof *e);
	for (int i = 0; i < a->nloaded; i++) e[i] = bag_inline(l, FB[a->loaded[i]].name);
	*l = (SVList){ a->nloaded, e };
	*out = l;
	*primary = a->primary;
	return OK;
}

/* measurements */
API SVResult SVPrototypeApplicationGetMeasurementRegistry(SVApp app, SVList **out)
{
	APP;
	OUT(out);
	SVList *l = bag_new(sizeof *l);
	SVMeasurement *e = bag_alloc(l, NREG * sizeof *e);
	for (int r = 0; r < NREG; r++) {
		const MDef *d = &MD[REG[r].base];
		char nm[96];
		snprintf(nm, sizeof nm, "%s%s", d->name, REG[r].who ? " (User 2)" : "");
		e[r] = (SVMeasurement){ bag_str(l, REG[r].id), bag_str(l, nm), bag_str(l, nm), bag_str(l, d->units),
			bag_str(l, d->shortUnits), bag_str(l, nm), true, d->lo, d->hi, REG[r].base == M_HRSPECTRAL };
	}
	*l = (SVList){ NREG, e };
	*out = l;
	return OK;
}
API SVResult SVPrototypeApplicationGetScalarMeasurementReadingList(SVApp app, SVList **out)
{
	APP;
	OUT(out);
	SVList *l = bag_new(sizeof *l);
	SVScalarReading *e = bag_alloc(l, NREG * sizeof *e);
	int n = 0;
	for (int r = 0; r < NREG; r++)
		if (REG[r].base != M_HRSPECTRAL) e[n++] = (SVScalarReading){ &REG[r].sid, rstatus(a, r), mval(a, r) };
	*l = (SVList){ n, e };
	*out = l;
	return OK;
}
API SVResult SVPrototypeApplicationGetScalarMeasurementReading(SVApp app, SVString id, SVScalarReading *out)
{
	APP;
	OUT(out);
	int r = reg_find(S(id));
	if (r < 0 || REG[r].base == M_HRSPECTRAL) return FAIL(INVALID, "no scalar measurement '%s'", S(id));
	*out = (SVScalarReading){ &REG[r].sid, rstatus(a, r), mval(a, r) };
	return OK;
}
static SVSpectralReading *spectral(App *a, void *bag, SVSpectralReading *e)
{
	SVSpectrumBin *b = bag_alloc(bag, NBINS * sizeof *b);
	spectrum(a, b);
	*e = (SVSpectralReading){ &REG[REGOF[M_HRSPECTRAL]].sid, NBINS, b };
	return e;
}
API SVResult SVPrototypeApplicationGetSpectralMeasurementReadingList(SVApp app, SVList **out)
{
	APP;
	OUT(out);
	SVList *l = bag_new(sizeof *l);
	*l = (SVList){ 1, spectral(a, l, bag_alloc(l, sizeof(SVSpectralReading))) };
	*out = l;
	return OK;
}
API SVResult SVPrototypeApplicationGetSpectralMeasurementReading(SVApp app, SVString id, SVSpectralReading **out)
{
	APP;
	OUT(out);
	int r = reg_find(S(id));
	if (r < 0 || REG[r].base != M_HRSPECTRAL) return FAIL(INVALID, "no spectral measurement '%s'", S(id));
	SVSpectralReading *e = bag_new(sizeof *e);
	*out = spectral(a, e, e);
	return OK;
}
API SVResult SVPrototypeApplicationAcquireScalarMeasurementReadingBuffer(SVApp app, SVString id, void **out)
{
	APP;
	OUT(out);
	int r = reg_find(S(id));
	if (r < 0 || REG[r].base == M_HRSPECTRAL) return FAIL(INVALID, "no scalar measurement '%s'", S(id));
	Buf *b = calloc(1, sizeof *b);
	b->r = r;
	b->next = a->bufs;
	a->bufs = b;
	*out = b;
	return OK;
}
static Buf **find_buf(App *a, void *b) { Buf **pp = &a->bufs; while (*pp && *pp != b) pp = &(*pp)->next; return *pp ? pp : NULL; }
API SVResult SVPrototypeApplicationReleaseScalarMeasurementReadingBuffer(SVApp app, void **buf)
{
	APP;
	OUT(buf);
	Buf **pp = find_buf(a, *buf), *b;
	if (!pp) return FAIL(INVALID, "unknown reading buffer");
	b = *pp;
	*pp = b->next;
	free(b);
	*buf = NULL;
	return OK;
}
API SVResult SVPrototypeApplicationConsumeScalarMeasurementReadingBufferSamples(SVApp app, void *buf, SVBufferSample *s, int32_t *num, int32_t *left)
{
	APP;
	OUT(num);
	OUT(left);
	Buf **pp = find_buf(a, buf), *b;
	if (!pp) return FAIL(INVALID, "unknown reading buffer");
	if (*num < 0 || (*num && !s)) return FAIL(INVALID, "invalid sample array");
	b = *pp;
	int k = *num < b->n ? *num : b->n;
	for (int i = 0; i < k; i++) s[i] = b->s[(b->head + i) % BUFCAP];
	b->head = (b->head + k) % BUFCAP;
	b->n -= k;
	*num = k;
	*left = b->n;
	return OK;
}

/* users */
static int strpcmp(const void *x, const void *y) { return strcmp(*(char *const *)x, *(char *const *)y); }
API SVResult SVPrototypeApplicationGetUserList(SVApp app, SVList **out)
{
	APP;
	OUT(out);
	DIR *d = opendir(a->root);
	struct dirent *e;
	char **names = NULL;
	int n = 0;
	while (d && (e = readdir(d)))
		if (user_exists(a, e->d_name)) { names = realloc(names, (n + 1) * sizeof *names); names[n++] = strdup(e->d_name); }
	if (d) closedir(d);
	if (n) qsort(names, n, sizeof *names, strpcmp);
	SVList *l = bag_new(sizeof *l);
	SVUser *u = bag_alloc(l, (n + 1) * sizeof *u);
	int m = 0;
	for (int i = 0; i < n; i++) {
		Settings st;
		if (user_load(a, names[i], &st)) { fill_user(l, &u[m++], names[i], &st); settings_free(&st); }
		free(names[i]);
	}
	free(names);
	*l = (SVList){ m, u };
	*out = l;
	return OK;
}
API SVResult SVPrototypeApplicationAddUser(SVApp app, SVString name)
{
	APP;
	const char *u = S(name);
	Settings st = { 0, { "", "", "", "" } };
	if (badname(u)) return FAIL(INVALID, "invalid user name '%s'", u);
	if (user_exists(a, u)) return FAIL(INVALID, "user '%s' already exists", u);
	char *p = pathf("%s/%s", a->root, u);
	int r = mkdir(p, 0755);
	free(p);
	if ((r && errno != EEXIST) || !user_save(a, u, &st)) return FAIL(GENERIC, "cannot create user '%s': %s", u, strerror(errno));
	return OK;
}
API SVResult SVPrototypeApplicationRemoveUser(SVApp app, SVString name)
{
	APP;
	const char *u = S(name);
	struct dirent *e;
	if (!user_exists(a, u)) return FAIL(INVALID, "unknown user '%s'", u);
	if (a->live && !strcmp(a->user, u)) return FAIL(GENERIC, "user '%s' is recording a session", u);
	char *dp = pathf("%s/%s", a->root, u);
	DIR *d = opendir(dp);
	while (d && (e = readdir(d)))
		if (strcmp(e->d_name, ".") && strcmp(e->d_name, "..")) { char *p = pathf("%s/%s", dp, e->d_name); unlink(p); free(p); }
	if (d) closedir(d);
	int r = rmdir(dp);
	free(dp);
	if (a->cacheUser && !strcmp(a->cacheUser, u)) cache_drop(a);
	if (a->user && !strcmp(a->user, u)) { free(a->user); a->user = NULL; }
	return r ? FAIL(GENERIC, "cannot remove user '%s': %s", u, strerror(errno)) : OK;
}
API SVResult SVPrototypeApplicationRenameUser(SVApp app, SVString oldName, SVString newName)
{
	APP;
	const char *o = S(oldName), *n = S(newName);
	if (!user_exists(a, o)) return FAIL(INVALID, "unknown user '%s'", o);
	if (badname(n)) return FAIL(INVALID, "invalid user name '%s'", n);
	if (user_exists(a, n)) return FAIL(INVALID, "user '%s' already exists", n);
	if (a->live && !strcmp(a->user, o)) return FAIL(GENERIC, "user '%s' is recording a session", o);
	char *po = pathf("%s/%s", a->root, o), *pn = pathf("%s/%s", a->root, n);
	int r = rename(po, pn);
	free(po);
	free(pn);
	if (r) return FAIL(GENERIC, "cannot rename user '%s': %s", o, strerror(errno));
	if (a->cacheUser && !strcmp(a->cacheUser, o)) cache_drop(a);
	if (a->user && !strcmp(a->user, o)) { free(a->user); a->user = strdup(n); }
	return OK;
}
API SVResult SVPrototypeApplicationSetUser(SVApp app, SVString name)
{
	APP;
	const char *u = S(name);
	Settings st;
	if (!user_exists(a, u) || !user_load(a, u, &st)) return FAIL(INVALID, "unknown user '%s'", u);
	if (a->live && strcmp(a->user, u)) { settings_free(&st); return FAIL(GENERIC, "a session is running for user '%s'", a->user); }
	free(a->user);
	a->user = strdup(u);
	free(a->difficulty);
	a->difficulty = strdup(st.v[3]);
	settings_free(&st);
	return OK;
}
API SVResult SVPrototypeApplicationGetCurrentUser(SVApp app, SVUser **out)
{
	APP;
	OUT(out);
	Settings st;
	*out = NULL;
	if (!a->user) return OK;
	if (!user_load(a, a->user, &st)) return FAIL(GENERIC, "cannot read the settings of user '%s'", a->user);
	SVUser *u = bag_new(sizeof *u);
	fill_user(u, u, a->user, &st);
	settings_free(&st);
	*out = u;
	return OK;
}
static SVResult set_user(SVApp app, SVString user, int field, const char *val, double osb, const char *fn)
{
	App *a = getapp(app, fn);
	const char *u = S(user);
	Settings st;
	if (!a) return INVALID;
	if (!user_exists(a, u) || !user_load(a, u, &st)) return fail(INVALID, fn, "unknown user '%s'", u);
	if (field < 0) st.osb = osb;
	else { free(st.v[field]); st.v[field] = strdup(val); }
	bool ok = user_save(a, u, &st);
	settings_free(&st);
	return ok ? OK : fail(GENERIC, fn, "cannot write the settings of user '%s': %s", u, strerror(errno));
}
API SVResult SVPrototypeApplicationSetUserFlags(SVApp app, SVString user, SVString v) { return set_user(app, user, 0, S(v), 0, __func__); }
API SVResult SVPrototypeApplicationSetUserLastGraphingScreen(SVApp app, SVString user, SVString v) { return set_user(app, user, 1, S(v), 0, __func__); }
API SVResult SVPrototypeApplicationSetUserFeedbackType(SVApp app, SVString user, SVString v)
{
	if (svlen(v) && fb_find(S(v)) < 0) return FAIL(INVALID, "unknown feedback class '%s'", S(v));
	return set_user(app, user, 2, S(v), 0, __func__);
}
API SVResult SVPrototypeApplicationSetUserDifficultyLevel(SVApp app, SVString user, SVString v)
{
	SVResult r = set_user(app, user, 3, S(v), 0, __func__);
	App *a = (App *)app;
	if (!r && a->user && sveq(user, a->user)) { free(a->difficulty); a->difficulty = strdup(S(v)); }
	return r;
}
API SVResult SVPrototypeApplicationSetUserOptimalSecondsPerBreath(SVApp app, SVString user, double s)
{
	if (!(s >= 0 && s <= 60)) return FAIL(INVALID, "breath time %g is out of range", s);
	return set_user(app, user, -1, NULL, s, __func__);
}
static SVResult dir_string(SVApp app, SVString **out, bool user, const char *fn)
{
	App *a = getapp(app, fn);
	if (!a) return INVALID;
	if (!out) return fail(INVALID, fn, "null pointer argument");
	if (user && !a->user) return fail(GENERIC, fn, "no current user");
	char *p = user ? pathf("%s/%s", a->root, a->user) : strdup(a->root);
	SVString *s = bag_new(sizeof *s);
	*s = bag_inline(s, p);
	free(p);
	*out = s;
	return OK;
}
API SVResult SVPrototypeApplicationGetCurrentUserDataDirectory(SVApp app, SVString **out) { return dir_string(app, out, true, __func__); }
API SVResult SVPrototypeApplicationGetRootDataDirectory(SVApp app, SVString **out) { return dir_string(app, out, false, __func__); }

/* breath pacer */
API SVResult SVPrototypeApplicationSetBreathPacerBreathTime(SVApp app, double s)
{
	APP;
	if (!(s >= 2 && s <= 30)) return FAIL(INVALID, "breath time %g s is out of range 2..30", s);
	a->breathTime = s;
	return OK;
}
API SVResult SVPrototypeApplicationGetBreathPacerBreathTime(SVApp app, double *s) { APP; OUT(s); *s = a->breathTime; return OK; }
static SVResult pacer_inc(SVApp app, int32_t bpm, double dir, const char *fn)
{
	App *a = getapp(app, fn);
	if (!a) return INVALID;
	a->breathTime = clampd(bpm ? 60 / fmax(60 / a->breathTime - dir * 0.5, 2) : a->breathTime + dir * 0.5, 2, 30);
	return OK;
}
API SVResult SVPrototypeApplicationBreathPacerIncrementBreathTime(SVApp app, int32_t bpm) { return pacer_inc(app, bpm, 1, __func__); }
API SVResult SVPrototypeApplicationBreathPacerDecrementBreathTime(SVApp app, int32_t bpm) { return pacer_inc(app, bpm, -1, __func__); }
API SVResult SVPrototypeApplicationBreathPacerEnableTotalBreathTimeUseForPercentBreathTimes(SVApp app) { APP; a->useTotal = 1; return OK; }
API SVResult SVPrototypeApplicationBreathPacerDisableTotalBreathTimeUseForPercentBreathTimes(SVApp app) { APP; a->useTotal = 0; return OK; }
API SVResult SVPrototypeApplicationBreathPacerEnableAdaptiveBehaviour(SVApp app) { APP; a->adaptive = 1; return OK; }
API SVResult SVPrototypeApplicationBreathPacerDisableAdaptiveBehaviour(SVApp app) { APP; a->adaptive = 0; return OK; }
static SVResult pacer_fraction(SVApp app, double f, int which, const char *fn)
{
	App *a = getapp(app, fn);
	if (!a) return INVALID;
	if (!(f >= 0 && f <= (which == 2 ? 1 : 0.45))) return fail(INVALID, fn, "fraction %g is out of range", f);
	if (which == 0) a->holdIn = f;
	else if (which == 1) a->holdOut = f;
	else a->phase = fmod(f, 1);
	return OK;
}
API SVResult SVPrototypeApplicationBreathPacerSetHoldInPercent(SVApp app, double f) { return pacer_fraction(app, f, 0, __func__); }
API SVResult SVPrototypeApplicationBreathPacerSetHoldOutPercent(SVApp app, double f) { return pacer_fraction(app, f, 1, __func__); }
API SVResult SVPrototypeApplicationBreathPacerSetBreathTimePercent(SVApp app, double f) { return pacer_fraction(app, f, 2, __func__); }

/* difficulty, Berrymed source (no Berrymed device here: the settings are kept) */
API SVResult SVPrototypeApplicationSetDifficultyLevel(SVApp app, SVString level)
{
	APP;
	const char *l = S(level);
	free(a->difficulty);
	a->difficulty = strdup(l);
	if (a->live && *l) {
		char **d = &a->live->a[A_DIFF], *last = strrchr(*d, ',');
		if (strcmp(last ? last + 1 : *d, l)) {
			char *n = pathf("%s%s%s", *d, **d ? "," : "", l);
			free(*d);
			*d = n;
		}
	}
	return OK;
}
API SVResult SVPrototypeApplicationSetBerrymedHeartRateSourceMode(SVApp app, SVString mode)
{
	static const char *M[] = { "Combined", "OnlyBerrymedReported", "OnlyInternalAlgorithmReported" };
	APP;
	for (int i = 0; i < 3; i++) if (sveq(mode, M[i])) { a->berrymed = i; return OK; }
	return FAIL(INVALID, "unknown heart rate source mode '%s'", S(mode));
}
API SVResult SVPrototypeApplicationSetBerrymedSimpleSmoothnessMultiplier(SVApp app, double m)
{
	APP;
	if (!(m > 0 && m <= 10)) return FAIL(INVALID, "multiplier %g is out of range", m);
	a->smoothMul = m;
	return OK;
}

/* sessions */
static int sstatus(App *a) { return !a->live ? 0 : a->pauses || a->devErr ? 2 : 1; }
static char *iso_now(void)
{
	struct timespec ts;
	struct tm tm;
	char b[48];
	clock_gettime(CLOCK_REALTIME, &ts);
	localtime_r(&ts.tv_sec, &tm);
	size_t n = strftime(b, sizeof b, "%Y-%m-%dT%H:%M:%S", &tm);
	snprintf(b + n, sizeof b - n, ".%03ld", ts.tv_nsec / 1000000);
	return strdup(b);
}
API SVResult SVPrototypeApplicationStartSession(SVApp app, SVString type, SVString subtype)
{
	APP;
	const char *ty = S(type), *st = S(subtype);
	int c = 0, nc = (int)(sizeof TC / sizeof TC[0]);
	if (!a->user) return FAIL(GENERIC, "no current user");
	if (a->live) return FAIL(GENERIC, "a session is already running");
	if (!*ty) return FAIL(INVALID, "the session type is empty");
	cache_load(a, a->user);
	while (c < nc && (strcmp(TC[c][0], ty) || strcmp(TC[c][1], st))) c++;
	Sess *s = a->live = calloc(1, sizeof *s);
	s->number = a->ncache ? a->cache[a->ncache - 1]->number + 1 : 1;
	s->file = pathf("Session%04d.xml", s->number);
	s->a[A_TYPE] = strdup(ty);
	s->a[A_SUBTYPE] = strdup(st);
	s->a[A_CAT] = strdup(c < nc ? TC[c][2] : "");
	s->a[A_ITEM] = strdup(c < nc ? TC[c][3] : "");
	s->a[A_START] = iso_now();
	s->a[A_DIFF] = strdup(a->difficulty ? a->difficulty : "");
	set_live_feedback(a);
	free(a->ctype); free(a->csub); free(a->cstart);
	a->ctype = strdup(ty);
	a->csub = strdup(st);
	a->cstart = strdup(s->a[A_START]);
	a->cnum = s->number;
	a->breathSum = 0;
	a->nextSample = 1;
	record(a);
	return OK;
}
static SVResult stop_session(App *a, const char *fn)
{
	Sess *s = a->live;
	if (!s) return fail(GENERIC, fn, "no session is running");
	s->breath = s->length > 0 ? a->breathSum / s->length : a->breathTime;
	a->live = NULL;
	a->clength = s->length;
	bool ok = sess_write(a, s, a->user);
	int err = errno;
	if (ok && a->cacheUser && !strcmp(a->cacheUser, a->user)) {
		a->cache = realloc(a->cache, (a->ncache + 1) * sizeof *a->cache);
		a->cache[a->ncache++] = s;
	} else sess_free(s);
	return ok ? OK : fail(GENERIC, fn, "cannot write the session file: %s", strerror(err));
}
API SVResult SVPrototypeApplicationStopCurrentSession(SVApp app) { APP; return stop_session(a, __func__); }
API SVResult SVPrototypeApplicationGetCurrentSessionAttributes(SVApp app, SVSessionAttributes **out)
{
	APP;
	OUT(out);
	SVSessionAttributes *s = bag_new(sizeof *s);
	*s = (SVSessionAttributes){ sstatus(a), bag_str(s, a->ctype), bag_str(s, a->csub),
		a->live ? a->live->length : a->clength, bag_str(s, a->cstart), a->cnum };
	*out = s;
	return OK;
}
API SVResult SVPrototypeApplicationAddSessionUserComment(SVApp app, SVString text)
{
	APP;
	Sess *s = a->live;
	if (!s) return FAIL(GENERIC, "no session is running");
	s->com = realloc(s->com, (s->ncom + 1) * sizeof *s->com);
	s->com[s->ncom++] = (Comment){ s->length, strdup(S(text)) };
	return OK;
}
API SVResult SVPrototypeApplicationAcquirePause(SVApp app, void **out)
{
	APP;
	OUT(out);
	Pause *q = calloc(1, sizeof *q);
	q->next = a->pauses;
	a->pauses = q;
	*out = q;
	return OK;
}
API SVResult SVPrototypeApplicationReleasePause(SVApp app, void **p)
{
	APP;
	OUT(p);
	Pause **pp = &a->pauses, *q;
	while (*pp && *pp != *p) pp = &(*pp)->next;
	if (!*pp) return FAIL(INVALID, "unknown pause handle");
	q = *pp;
	*pp = q->next;
	free(q);
	*p = NULL;
	return OK;
}
API SVResult SVPrototypeApplicationGetSecondsTrainedToday(SVApp app, int32_t *secs)
{
	APP;
	OUT(secs);
	double t = a->live ? a->live->length : 0;
	char *today = iso_now();
	if (a->user) {
		cache_load(a, a->user);
		for (int i = 0; i < a->ncache; i++) if (!strncmp(a->cache[i]->a[A_START], today, 10)) t += a->cache[i]->length;
	}
	free(today);
	*secs = (int32_t)t;
	return OK;
}

/* reviews */
API SVResult SVPrototypeApplicationGetSessionSummaryList(SVApp app, SVString user, SVFilterBasic basic, SVFilterCategory cat, int32_t start, int32_t count, SVList **out)
{
	APP;
	OUT(out);
	const char *u = S(user), *sfb = S(basic.statisticFeedbackClassName);
	Filter fb = { .b = &basic }, fc = { .c = &cat, .nc = 1 };
	if (!user_exists(a, u)) return FAIL(INVALID, "unknown user '%s'", u);
	if (*sfb && fb_find(sfb) < 0) return FAIL(INVALID, "unknown feedback class '%s'", sfb);
	if (start < 0) return FAIL(INVALID, "negative start index");
	cache_load(a, u);
	SVList *l = bag_new(sizeof *l);
	SVSessionSummary *e = bag_alloc(l, (a->ncache + 1) * sizeof *e);
	int n = 0, idx = 0, skip = start;
	char b[64];
	C_LOCALE_BEGIN;
	for (int i = 0; i < a->ncache && (count <= 0 || n < count); i++) {
		Sess *s = a->cache[i];
		int wc = 0, wi = 0, na = 0;
		if (!match(s, &fb)) continue;
		for (int j = 0; j < i; j++)
			if (match(a->cache[j], &fb) && !strcmp(a->cache[j]->a[A_CAT], s->a[A_CAT])) { wc++; wi += !strcmp(a->cache[j]->a[A_ITEM], s->a[A_ITEM]); }
		idx++;
		if (!match(s, &fc) || skip-- > 0) continue;
		SVSummaryAttribute *at = bag_alloc(l, (16 + NST) * sizeof *at);
#define ADD(k, v) (at[na++] = (SVSummaryAttribute){ bag_str(l, k), bag_str(l, v) })
#define ADDF(k, ...) (snprintf(b, sizeof b, __VA_ARGS__), ADD(k, b))
		if (*sfb) ADD("StatisticFeedback", sfb);
		ADD("Date", s->a[A_START]);
		ADDF("SessionIndex", "%d", idx - 1);
		ADDF("SessionIndexWithinCategory", "%d", wc);
		ADDF("SessionIndexWithinSubCategory", "%d", wi);
		ADD("Q", s->a[A_TYPE]);
		ADD("R", s->a[A_SUBTYPE]);
		ADD("Category", s->a[A_CAT]);
		ADD("SubCategory", s->a[A_ITEM]);
		ADDF("SubSessionCount", "%d", s->ncom + 1);
		ADDF("U", "Session %d", s->number);
		ADD("J", s->file);
		ADD("Label", "");
		ADD("FeedbackType", s->a[A_FEEDBACK]);
		ADDF("Duration", "%.3f", s->length);
		for (int t = 0; t < NST; t++) {
			double v;
			if (sess_value(s, t, sfb, &v)) ADDF(ST[t].name, "%.6f", v);
		}
		e[n++] = (SVSessionSummary){ na, at };
	}
	C_LOCALE_END;
	*l = (SVList){ n, e };
	*out = l;
	return OK;
}
API SVResult SVPrototypeApplicationGetSubsessionList(SVApp app, SVString user, SVString file, SVString subsession, SVString measurementId, int32_t start, int32_t count, SVList **out)
{
	static const char *SN[6] = { "Average", "Max", "Min", "Change", "Start", "End" };
	static const int SO[6] = { OP_AVG, OP_MAX, OP_MIN, OP_CHG, OP_START, OP_END };
	APP;
	OUT(out);
	const char *u = S(user), *fname = S(file), *sname = S(subsession), *mid = S(measurementId);
	int mk = -1, n = 0, skip = start;
	Sess *s = NULL;
	if (!user_exists(a, u)) return FAIL(INVALID, "unknown user '%s'", u);
	if (start < 0) return FAIL(INVALID, "negative start index");
	if (*mid && ((mk = reg_find(mid)) < 0 || REG[mk].who || REG[mk].base == M_HRSPECTRAL)) return FAIL(INVALID, "no recorded measurement '%s'", mid);
	if (mk >= 0) mk = REG[mk].base;
	cache_load(a, u);
	for (int i = 0; i < a->ncache && !s; i++) if (!strcmp(a->cache[i]->file, fname)) s = a->cache[i];
	if (!s) return FAIL(INVALID, "unknown session file '%s'", fname);
	SVList *l = bag_new(sizeof *l);
	SVSubsession *e = bag_alloc(l, (s->ncom + 1) * sizeof *e);
	for (int k = 0; k <= s->ncom && (count <= 0 || n < count); k++) {
		const char *name = k ? s->com[k - 1].text : "Start";
		double t0 = k ? s->com[k - 1].t : 0, t1 = k < s->ncom ? s->com[k].t : s->length;
		int nm = 0;
		if ((*sname && strcmp(sname, name)) || skip-- > 0) continue;
		SVMeasStatList *ml = bag_alloc(l, M_COUNT * sizeof *ml);
		for (int m = 0; m < M_COUNT; m++) {
			const Series *sr = &s->ser[m];
			int i0 = 0, i1;
			if (mk >= 0 && m != mk) continue;
			while (i0 < sr->n && sr->t[i0] < t0) i0++;
			for (i1 = i0; i1 < sr->n && (sr->t[i1] < t1 || k == s->ncom); i1++) ;
			if (i1 == i0) continue;
			SVMeasStatData *d = bag_alloc(l, 6 * sizeof *d);
			for (int j = 0; j < 6; j++) {
				d[j].statisticType = bag_inline(l, SN[j]);
				sstat(sr, i0, i1, SO[j], 0, 0, 0, &d[j].statisticValue);
			}
			ml[nm++] = (SVMeasStatList){ bag_inline(l, MD[m].id), 6, d };
		}
		e[n++] = (SVSubsession){ bag_str(l, name), t0, t1, k, { nm, ml } };
	}
	*l = (SVList){ n, e };
	*out = l;
	return OK;
}

/* GetSessionStatistic*: STAT_QUERY_PARAMS = app, user, method, type */
#define STAT_QUERY_PARAMS SVApp app, SVString user, SVString method, SVString type
#define STAT(lim, ...) Filter f = { __VA_ARGS__ }; return statistic(app, user, method, type, lim, &f, out, __func__)
API SVResult SVPrototypeApplicationGetSessionStatisticNoFilter(STAT_QUERY_PARAMS, SVStatData *out) { STAT(NULL, 0); }
API SVResult SVPrototypeApplicationGetSessionStatisticNoFilterWithLimit(STAT_QUERY_PARAMS, SVStatLimit lim, SVStatData *out) { STAT(&lim, 0); }
API SVResult SVPrototypeApplicationGetSessionStatistic(STAT_QUERY_PARAMS, SVFilterBasic b, SVStatData *out) { STAT(NULL, .b = &b); }
API SVResult SVPrototypeApplicationGetSessionStatisticWithLimit(STAT_QUERY_PARAMS, SVStatLimit lim, SVFilterBasic b, SVStatData *out) { STAT(&lim, .b = &b); }
API SVResult SVPrototypeApplicationGetSessionStatisticByTrainingCategory(STAT_QUERY_PARAMS, SVFilterBasic b, SVFilterCategory c, SVStatData *out) { STAT(NULL, .b = &b, .c = &c, .nc = 1); }
API SVResult SVPrototypeApplicationGetSessionStatisticByTrainingCategoryWithLimit(STAT_QUERY_PARAMS, SVStatLimit lim, SVFilterBasic b, SVFilterCategory c, SVStatData *out) { STAT(&lim, .b = &b, .c = &c, .nc = 1); }
API SVResult SVPrototypeApplicationGetSessionStatisticBySessionTypeSubtype(STAT_QUERY_PARAMS, SVFilterBasic b, SVFilterTypeSubtype ts, SVStatData *out) { STAT(NULL, .b = &b, .ts = &ts); }
API SVResult SVPrototypeApplicationGetSessionStatisticBySessionTypeSubtypeWithLimit(STAT_QUERY_PARAMS, SVStatLimit lim, SVFilterBasic b, SVFilterTypeSubtype ts, SVStatData *out) { STAT(&lim, .b = &b, .ts = &ts); }
API SVResult SVPrototypeApplicationGetSessionStatisticByComplexTrainingCategory(STAT_QUERY_PARAMS, SVFilterBasic b, const SVFilterCategory *c, int32_t n, SVStatData *out) { STAT(NULL, .b = &b, .c = c, .nc = n, .complex = 1); }
API SVResult SVPrototypeApplicationGetSessionStatisticByComplexTrainingCategoryWithLimit(STAT_QUERY_PARAMS, SVStatLimit lim, SVFilterBasic b, const SVFilterCategory *c, int32_t n, SVStatData *out) { STAT(&lim, .b = &b, .c = c, .nc = n, .complex = 1); }
