/* Stand-in for the accounting program's data service admin library (sg50AdminDll.dll, _v22, _v23): answers from a plain text data file. */
#define _GNU_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <dlfcn.h>
#include <fcntl.h>
#include <ftw.h>
#include <pthread.h>
#include <pwd.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <sys/syscall.h>
#include <time.h>
#include <unistd.h>

#ifndef ADMIN_VERSION
#define ADMIN_VERSION 23
#endif

/* The result codes AdminClient.ToServiceCallResult maps. */
enum { OK = 1, CONNECTION_ERROR, ACCESS_DENIED, DATABASE_ERROR, NOT_CONNECTED, NOT_FOUND, SETTINGS_ERROR, SERVICE_ERROR, UNKNOWN_VERSION, DRIVE_ERROR };
#define NEED_CONNECTION if (!connected) return NOT_CONNECTED
#define S(text) ((text) ? (text) : "")

#define MAXROWS 256
#define MAXKEYS 32
#define LEN 256

/* One line of the data file: Kind|key=value|key=value... */
typedef struct { char kind[32]; int n; char key[MAXKEYS][32]; char val[MAXKEYS][LEN]; } Row;

static Row rows[MAXROWS], spare;
static int nrows;
static char datafile[LEN], host_name[LEN];
static int held, connected, silent, client_type;
static int64_t connection_id;
static time_t connected_at, loaded_at;
static char connected_host[LEN];
static void (*closed_cb)(int64_t *);

/* Calls received, by request type: the order in which each export was first called. */
static struct { const char *name; uint32_t count; } calls[96];
static int ncalls;

static void hit(const char *name)
{
  int i = 0;
  while (i < ncalls && strcmp(calls[i].name, name)) i++;
  if (i == 96) return;
  if (i == ncalls) calls[ncalls++].name = name;
  calls[i].count++;
}

/* Sort and filter columns, numbered as the client's QueryColumn. */
static const char *cols[] = { "id", "companyid", "username", "machinename", "time", "company", "backupenabled", "filename", "path", "backupstatus", "sizebytes",
  "errors", "warnings", "comments", "version", "splitcount", "overdriveenabled", "onedrivebackupenabled", "onedrivebackupstatus", "prioritylevel" };
#define NCOLS (sizeof cols / sizeof *cols)
static struct { uint32_t col; int desc; } sorts[16];
static struct { uint32_t col, op; char val[LEN]; } filters[16];
static int nsorts, nfilters;
static uint32_t ids[MAXROWS];
static int id_flags[MAXROWS], nids;
static uint32_t mail_ids[64];
static char mails[64][LEN];
static int nmails;

static const char *get(Row *r, const char *k)
{
  for (int i = 0; i < r->n; i++)
    if (!strcmp(r->key[i], k)) return r->val[i];
  return "";
}

static long long num(Row *r, const char *k) { return atoll(get(r, k)); }

static int flag(const char *s, int i) { return (int)strlen(s) > i && s[i] == '1'; }

static void set(Row *r, const char *k, const char *v)
{
  int i = 0;
  while (i < r->n && strcmp(r->key[i], k)) i++;
  if (i == MAXKEYS) return;
  if (i == r->n) snprintf(r->key[r->n++], sizeof r->key[0], "%s", k);
  snprintf(r->val[i], LEN, "%s", v ? v : "");
}

static void setnum(Row *r, const char *k, long long v)
{
  char b[32];
  snprintf(b, sizeof b, "%lld", v);
  set(r, k, b);
}

static Row *add(const char *kind)
{
  Row *r = nrows < MAXROWS ? &rows[nrows++] : &spare;
  memset(r, 0, sizeof *r);
  snprintf(r->kind, sizeof r->kind, "%s", kind);
  return r;
}

/* The first row of a kind whose key holds the value (any row of the kind when key is NULL). */
static Row *find(const char *kind, const char *k, const char *v)
{
  for (int i = 0; i < nrows; i++)
    if (!strcmp(rows[i].kind, kind) && (!k || !strcmp(get(&rows[i], k), v ? v : ""))) return &rows[i];
  return NULL;
}

static Row *one(const char *kind)
{
  Row *r = find(kind, NULL, NULL);
  return r ? r : add(kind);
}

static int listed(uint32_t id)
{
  for (int i = 0; i < nids; i++)
    if (ids[i] == id) return i;
  return -1;
}

/* Drops the rows of a kind: mode 0 all, 1 those in the id list, 2 those not in it. */
static void drop(const char *kind, int mode)
{
  int k = 0;
  for (int i = 0; i < nrows; i++)
  {
    int in = listed((uint32_t)num(&rows[i], "id")) >= 0;
    if (strcmp(rows[i].kind, kind) || (mode == 1 && !in) || (mode == 2 && in)) rows[k++] = rows[i];
  }
  nrows = k;
}

/* The data file named by SG50ADMIN_DATA, else sg50admin_data.txt beside this library. */
static int load(void)
{
  const char *env = getenv("SG50ADMIN_DATA");
  Dl_info info;
  if (env && *env)
    snprintf(datafile, LEN, "%s", env);
  else if (dladdr((void *)load, &info) && strrchr(info.dli_fname, '/'))
    snprintf(datafile, LEN, "%.*s/sg50admin_data.txt", (int)(strrchr(info.dli_fname, '/') - info.dli_fname), info.dli_fname);
  else
    snprintf(datafile, LEN, "sg50admin_data.txt");
  FILE *f = fopen(datafile, "r");
  if (!f) return 0;
  char line[4096], *save, *tok;
  nrows = 0;
  while (fgets(line, sizeof line, f))
  {
    line[strcspn(line, "\r\n")] = 0;
    if (!*line || *line == '#' || !(tok = strtok_r(line, "|", &save))) continue;
    Row *r = add(tok);
    while ((tok = strtok_r(NULL, "|", &save)))
    {
      char *eq = strchr(tok, '=');
      if (eq) { *eq = 0; set(r, tok, eq + 1); }
    }
  }
  fclose(f);
  loaded_at = time(NULL);
  return 1;
}

/* This machine's name is looked up once and kept until FlushDns. */
static int this_machine(const char *host)
{
  if (!*host_name) gethostname(host_name, LEN - 1);
  return host && (!strcasecmp(host, "localhost") || !strcasecmp(host, host_name));
}

/* The connection's keep-alive thread: it wakes each second to check whether to shut down. */
static pthread_mutex_t keeper_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t keeper_wake = PTHREAD_COND_INITIALIZER;
static pthread_t keeper;
static pid_t keeper_tid;
static int keeper_running, keeper_stop;
static time_t keeper_checked;

static void *keep_alive(void *unused)
{
  (void)unused;
  pthread_mutex_lock(&keeper_lock);
  keeper_tid = (pid_t)syscall(SYS_gettid);
  while (!keeper_stop)
  {
    struct timespec until;
    keeper_checked = time(NULL);
    pthread_cond_broadcast(&keeper_wake);
    clock_gettime(CLOCK_REALTIME, &until);
    until.tv_sec++;
    pthread_cond_timedwait(&keeper_wake, &keeper_lock, &until);
  }
  pthread_mutex_unlock(&keeper_lock);
  return NULL;
}

static void stop_keeper(void)
{
  if (!keeper_running) return;
  pthread_mutex_lock(&keeper_lock);
  keeper_stop = 1;
  pthread_cond_broadcast(&keeper_wake);
  pthread_mutex_unlock(&keeper_lock);
  pthread_join(keeper, NULL);
  keeper_running = 0;
}

static void start_keeper(void)
{
  pthread_mutex_lock(&keeper_lock);
  keeper_stop = 0;
  keeper_tid = 0;
  keeper_running = !pthread_create(&keeper, NULL, keep_alive, NULL);
  while (keeper_running && !keeper_tid) pthread_cond_wait(&keeper_wake, &keeper_lock);
  pthread_mutex_unlock(&keeper_lock);
}

typedef void (*debug_cb_t)(const char *, uint32_t, const char *, const char *, const char *, const char *, const char *, const char *, const char *,
  uint32_t, uint32_t, uint32_t, uint32_t, uint32_t, uint32_t, uint32_t, int);
typedef void (*hash_cb_t)(uint32_t, const char *, const char *, const char *, const char *);
typedef void (*notify_cb_t)(const char *, int32_t);
static debug_cb_t debug_cb;
static void (*lost_cb)(const char *);
static hash_cb_t hash_cb;
static char debug_host[LEN];
static struct { uint32_t id; notify_cb_t cb; } observers[16];
static int nobservers;
static uint32_t last_observer;

/* Every connect starts the service's state afresh from the data file. */
static int connect_to(const char *host, int type)
{
  held = connected = nobservers = 0;
  stop_keeper();
  if (!this_machine(host))
  {
    if (!silent) fprintf(stderr, "sg50AdminDll v%d: cannot reach the data service on %s\n", ADMIN_VERSION, host ? host : "");
    return CONNECTION_ERROR;
  }
  if (!load()) return SERVICE_ERROR;
  held = connected = 1;
  start_keeper();
  connection_id++;
  connected_at = time(NULL);
  client_type = type;
  snprintf(connected_host, LEN, "%s", host);
  return OK;
}

#if ADMIN_VERSION >= 23
int AdminConnect(const char *host, int32_t clientType) { hit(__func__); return connect_to(host, clientType); }
int AdminConnect_Raw(const char *host, int32_t clientType) { hit(__func__); return connect_to(host, clientType); }
#else
int AdminConnect(const char *host, const char *appName) { hit(__func__); (void)appName; return connect_to(host, 0); }
int AdminConnect_Raw(const char *host, const char *appName) { hit(__func__); (void)appName; return connect_to(host, 0); }
#endif

void AdminDisconnect(void)
{
  hit(__func__);
  if (!held) return;
  held = connected = 0;
  stop_keeper();
  int64_t id = connection_id;
  if (closed_cb) closed_cb(&id);
  if (lost_cb && *debug_host) lost_cb(debug_host);
}

void SelectConnection(int32_t id) { hit(__func__); connected = held && id == connection_id; }
void SetAppType(int32_t clientType) { hit(__func__); client_type = clientType; }
int FlushDns(void) { hit(__func__); host_name[0] = 0; return 1; }

int AdminIsConnected(void) { hit(__func__); return connected; }
int AdminIsConnectedToDataService(void) { hit(__func__); return connected; }
int AdminIsConnectedToControlService(void) { hit(__func__); return connected; }
void AdminSilenceUi(void) { hit(__func__); silent = 1; }
void AdminSetConnectionClosedCallback(void (*cb)(int64_t *)) { hit(__func__); closed_cb = cb; }

int AdminClearSortCriteria(void) { hit(__func__); nsorts = 0; return OK; }
int AdminClearFilterCriteria(void) { hit(__func__); nfilters = 0; return OK; }

int AdminAddSortCriterion(uint32_t column, int descending)
{
  hit(__func__);
  if (column >= NCOLS || nsorts == 16) return NOT_FOUND;
  sorts[nsorts].col = column;
  sorts[nsorts++].desc = descending;
  return OK;
}

int AdminAddFilterCriterion(uint32_t column, uint32_t op, const char *value)
{
  hit(__func__);
  if (column >= NCOLS || nfilters == 16) return NOT_FOUND;
  filters[nfilters].col = column;
  filters[nfilters].op = op;
  snprintf(filters[nfilters++].val, LEN, "%s", value ? value : "");
  return OK;
}

/* Numbers compare as numbers, anything else as text. */
static int compare(const char *a, const char *b)
{
  char *ea, *eb;
  double x = strtod(a, &ea), y = strtod(b, &eb);
  if (*a && *b && !*ea && !*eb) return (x > y) - (x < y);
  return strcmp(a, b);
}

static int matches(Row *r)
{
  for (int i = 0; i < nfilters; i++)
  {
    const char *v = get(r, cols[filters[i].col]);
    int c = compare(v, filters[i].val);
    switch (filters[i].op)
    {
      case 0: if (c) return 0; break;
      case 1: if (!c) return 0; break;
      case 2: if (!strcasestr(v, filters[i].val)) return 0; break;
      case 3: if (c >= 0) return 0; break;
      case 4: if (c <= 0) return 0; break;
      default: return 0;
    }
  }
  return 1;
}

static int by_criteria(const void *pa, const void *pb)
{
  int a = *(const int *)pa, b = *(const int *)pb;
  for (int i = 0; i < nsorts; i++)
  {
    int c = compare(get(&rows[a], cols[sorts[i].col]), get(&rows[b], cols[sorts[i].col]));
    if (c) return sorts[i].desc ? -c : c;
  }
  return a - b;
}

/* The record kinds a query reaches; any other kind has no rows. */
static int queryable(const char *kind)
{
  static const char *kinds[] = { "User", "Company", "Backup", "CheckDataResult", "EmailNotification" };
  for (int i = 0; kind && i < 5; i++)
    if (!strcmp(kind, kinds[i])) return 1;
  return 0;
}

static int select_rows(const char *kind, int *out)
{
  int n = 0;
  for (int i = 0; queryable(kind) && i < nrows; i++)
    if (!strcmp(rows[i].kind, kind) && matches(&rows[i])) out[n++] = i;
  qsort(out, n, sizeof *out, by_criteria);
  return n;
}

typedef void (*query_cb)(const char *, uint32_t, uint32_t, const char *, const char *, const char *, const char *, int, const char *, const char *,
  uint32_t, int64_t, uint32_t, uint32_t, uint32_t, const char *, uint32_t, int, int, uint32_t, int32_t);

int AdminQueryData(void *cb, const char *kind, uint32_t startId, uint32_t count, uint32_t *totalCount)
{
  hit(__func__);
  NEED_CONNECTION;
  int sel[MAXROWS], n = select_rows(kind, sel);
  *totalCount = n;
  for (uint32_t i = startId; i < (uint32_t)n && i - startId < count; i++)
  {
    Row *r = &rows[sel[i]];
    if (!strcmp(kind, "EmailNotification"))
      ((void (*)(uint32_t, const char *))cb)(num(r, "id"), get(r, "email"));
    else
      ((query_cb)cb)(kind, num(r, "id"), num(r, "companyid"), get(r, "username"), get(r, "machinename"), get(r, "time"), get(r, "company"),
        num(r, "backupenabled"), get(r, "filename"), get(r, "path"), num(r, "backupstatus"), num(r, "sizebytes"), num(r, "errors"),
        num(r, "warnings"), num(r, "comments"), get(r, "version"), num(r, "splitcount"), num(r, "overdriveenabled"),
        num(r, "onedrivebackupenabled"), num(r, "onedrivebackupstatus"), num(r, "prioritylevel"));
  }
  return OK;
}

int AdminGetCount(const char *kind, uint32_t *count)
{
  hit(__func__);
  NEED_CONNECTION;
  int sel[MAXROWS];
  *count = select_rows(kind, sel);
  return OK;
}

void AdminClearIds(void) { hit(__func__); nids = 0; }

void AdminAddId(uint32_t id, int flag)
{
  hit(__func__);
  if (nids == MAXROWS) return;
  ids[nids] = id;
  id_flags[nids++] = flag;
}

int AdminDeleteDataFlush(const char *kind, int idsSelected)
{
  hit(__func__);
  NEED_CONNECTION;
  if (queryable(kind)) drop(kind, idsSelected ? 1 : 2);
  return OK;
}

static int flush_company_flag(const char *key)
{
  NEED_CONNECTION;
  for (int i = 0; i < nrows; i++)
  {
    int at = listed((uint32_t)num(&rows[i], "id"));
    if (!strcmp(rows[i].kind, "Company") && at >= 0) setnum(&rows[i], key, id_flags[at] != 0);
  }
  return OK;
}

int AdminFlushBackupEnabled(void) { hit(__func__); return flush_company_flag("backupenabled"); }
int AdminFlushOneDriveBackupEnabled(void) { hit(__func__); return flush_company_flag("onedrivebackupenabled"); }

static int64_t total_backup_bytes(void)
{
  int64_t total = 0;
  for (int i = 0; i < nrows; i++)
    if (!strcmp(rows[i].kind, "Backup")) total += num(&rows[i], "sizebytes");
  return total;
}

typedef void (*settings_cb)(int, const char *, int, int32_t, const char *, int32_t, int32_t, char, int32_t, int, const char *, const char *, int, uint32_t);

int AdminGetSettings(settings_cb cb)
{
  hit(__func__);
  NEED_CONNECTION;
  Row *s = one("Settings");
  long long limit = num(s, "spacelimitgb") << 30;
  /* The last argument is the office licence entitlement: a licence check's stand-in grants none. */
  cb(num(s, "dailybackupenabled"), get(s, "dailybackuptime"), num(s, "regularbackupenabled"), num(s, "regularbackupintervalhours"),
    get(s, "regularbackupstartingat"), num(s, "deletebackupsolderthandays"), num(s, "deletecheckdataolderthandays"), get(s, "backupdrive")[0],
    num(s, "spacelimitgb"), limit > 0 && total_backup_bytes() >= limit, get(s, "mainbackuplocation"), get(s, "backuplocationsubfolder"),
    num(s, "emailnotificationsenabled"), 0);
  return OK;
}

int AdminSetSettings(int dailyBackupEnabled, const char *dailyBackupTime, int regularBackupEnabled, int32_t regularBackupIntervalHours,
  const char *regularBackupStartingAt, int32_t deleteBackupsOlderThanDays, int32_t deleteCheckDataOlderThanDays, char backupDrive,
  int32_t spaceLimitGB, const char *mainBackupLocation, const char *backupLocationSubfolder, int isEmailNotificationsEnabled)
{
  hit(__func__);
  NEED_CONNECTION;
  Row *s = one("Settings");
  char drive[2] = { backupDrive, 0 };
  setnum(s, "dailybackupenabled", dailyBackupEnabled != 0);
  set(s, "dailybackuptime", dailyBackupTime);
  setnum(s, "regularbackupenabled", regularBackupEnabled != 0);
  setnum(s, "regularbackupintervalhours", regularBackupIntervalHours);
  set(s, "regularbackupstartingat", regularBackupStartingAt);
  setnum(s, "deletebackupsolderthandays", deleteBackupsOlderThanDays);
  setnum(s, "deletecheckdataolderthandays", deleteCheckDataOlderThanDays);
  set(s, "backupdrive", drive);
  setnum(s, "spacelimitgb", spaceLimitGB);
  set(s, "mainbackuplocation", mainBackupLocation);
  set(s, "backuplocationsubfolder", backupLocationSubfolder);
  setnum(s, "emailnotificationsenabled", isEmailNotificationsEnabled != 0);
  return OK;
}

int AdminGetBackupTypeSettings(int *f0, int *f1, int *f2, int *f3, int *f4, int *f5, int *f6, int *f7)
{
  hit(__func__);
  NEED_CONNECTION;
  int *f[8] = { f0, f1, f2, f3, f4, f5, f6, f7 };
  const char *s = get(one("BackupTypes"), "flags");
  for (int i = 0; i < 8; i++) *f[i] = flag(s, i);
  return OK;
}

int AdminSetBackupTypeSettings(int f0, int f1, int f2, int f3, int f4, int f5, int f6, int f7)
{
  hit(__func__);
  NEED_CONNECTION;
  int f[8] = { f0, f1, f2, f3, f4, f5, f6, f7 };
  char s[9] = "";
  for (int i = 0; i < 8; i++) s[i] = f[i] ? '1' : '0';
  set(one("BackupTypes"), "flags", s);
  return OK;
}

int AdminGetTotalBackupBytes(int64_t *bytes)
{
  hit(__func__);
  NEED_CONNECTION;
  *bytes = total_backup_bytes();
  return OK;
}

/* One byte per drive letter; the letters come from the data file's Service drives. */
int AdminGetServerDrives(uint8_t *buffer, int32_t length)
{
  hit(__func__);
  NEED_CONNECTION;
  memset(buffer, 0, length);
  for (const char *d = get(one("Service"), "drives"); *d; d++)
  {
    int i = toupper((unsigned char)*d) - 'A';
    if (i >= 0 && i < length) buffer[i] = 'A' + i;
  }
  return OK;
}

static int is_dir(const char *path)
{
  struct stat st;
  return !stat(path, &st) && S_ISDIR(st.st_mode);
}

int AdminCreateBackupLocation(const char *path)
{
  hit(__func__);
  NEED_CONNECTION;
  char p[LEN];
  snprintf(p, LEN, "%s", path ? path : "");
  for (char *s = p + 1; *p && *s; s++)
    if (*s == '/') { *s = 0; mkdir(p, 0777); *s = '/'; }
  if (!*p || (mkdir(p, 0777) && !is_dir(p))) return DRIVE_ERROR;
  if (!find("BackupLocation", "path", p)) set(add("BackupLocation"), "path", p);
  return OK;
}

int AdminGetAvailableBackupLocations(void (*cb)(const char *))
{
  hit(__func__);
  NEED_CONNECTION;
  for (int i = 0; i < nrows; i++)
    if (!strcmp(rows[i].kind, "BackupLocation") && is_dir(get(&rows[i], "path"))) cb(get(&rows[i], "path"));
  return OK;
}

void AdminClearEmailNotifications(void) { hit(__func__); nmails = 0; }

void AdminAddEmailNotification(uint32_t id, const char *email)
{
  hit(__func__);
  if (nmails == 64) return;
  mail_ids[nmails] = id;
  snprintf(mails[nmails++], LEN, "%s", email ? email : "");
}

/* Replaces the notification addresses with the list built since the last clear. */
int AdminFlushEmailNotifications(int configOnly)
{
  hit(__func__);
  NEED_CONNECTION;
  (void)configOnly;
  drop("EmailNotification", 0);
  for (int i = 0; i < nmails; i++)
  {
    Row *r = add("EmailNotification");
    setnum(r, "id", mail_ids[i]);
    set(r, "email", mails[i]);
  }
  return OK;
}

int ADMSetProxy(int useProxy, const char *address, const char *domain, const char *user, const char *password)
{
  hit(__func__);
  NEED_CONNECTION;
  Row *p = one("Proxy");
  setnum(p, "useproxy", useProxy != 0);
  set(p, "address", address);
  set(p, "domain", domain);
  set(p, "user", user);
  set(p, "password", password);
  return OK;
}

int AdminGetProxySettings(void (*cb)(int, const char *, const char *, const char *, const char *))
{
  hit(__func__);
  NEED_CONNECTION;
  Row *p = one("Proxy");
  cb(num(p, "useproxy"), get(p, "address"), get(p, "user"), get(p, "password"), get(p, "domain"));
  return OK;
}

/* The 21 flags are kept in order as one string of 0 and 1, the timeout beside them. */
int SetDataServiceRegSettings(int a0, int a1, int a2, int a3, int a4, int a5, int a6, int a7, int a8, int a9, int a10, int a11, int a12, int a13,
  int a14, int a15, int32_t requestTimeoutMs, int a16, int a17, int a18, int a19, int a20)
{
  hit(__func__);
  NEED_CONNECTION;
  int a[21] = { a0, a1, a2, a3, a4, a5, a6, a7, a8, a9, a10, a11, a12, a13, a14, a15, a16, a17, a18, a19, a20 };
  char s[22] = "";
  for (int i = 0; i < 21; i++) s[i] = a[i] ? '1' : '0';
  Row *r = one("RegSettings");
  set(r, "flags", s);
  setnum(r, "timeoutms", requestTimeoutMs);
  return OK;
}

typedef void (*reg_cb)(int, int, int, int, int, int, int, int, int, int, int, int, int, int, int, int, int32_t, int, int, int, int, int);

int GetDataServiceRegSettings(reg_cb cb)
{
  hit(__func__);
  NEED_CONNECTION;
  Row *r = one("RegSettings");
  const char *s = get(r, "flags");
  cb(flag(s, 0), flag(s, 1), flag(s, 2), flag(s, 3), flag(s, 4), flag(s, 5), flag(s, 6), flag(s, 7), flag(s, 8), flag(s, 9), flag(s, 10),
    flag(s, 11), flag(s, 12), flag(s, 13), flag(s, 14), flag(s, 15), (int32_t)num(r, "timeoutms"), flag(s, 16), flag(s, 17), flag(s, 18),
    flag(s, 19), flag(s, 20));
  return OK;
}

/* Debug hook types, numbered as the client's eDebugHookType. */
enum { DBG_FILE_ERROR = 11, DBG_FILE_OPEN, DBG_FILE_CLOSE, DBG_FILE_WRITE };

void RegisterDebugEventsCallback(debug_cb_t cb, void (*lostCb)(const char *), hash_cb_t hashCb)
{
  hit(__func__);
  debug_cb = cb;
  lost_cb = lostCb;
  hash_cb = hashCb;
}

int32_t RegisterDebugEventsHost(const char *host)
{
  hit(__func__);
  int mine = this_machine(host);
  snprintf(debug_host, LEN, "%s", mine ? host : "");
  return mine;
}

static void debug_event(uint32_t type, const char *file, const char *what, uint32_t position, uint32_t size, uint32_t written, int existed)
{
  if (debug_cb && *debug_host)
    debug_cb(debug_host, type, "", "", file, "", "", "", what, position, size, written, O_WRONLY, 0, O_CREAT | O_TRUNC, 0, existed);
}

/* Copies a file on this machine, reporting each step and then the written file's FNV-1a hash. */
static int copy_file(const char *from, const char *to, const char *what)
{
  NEED_CONNECTION;
  FILE *in = fopen(S(from), "rb"), *out;
  int existed = !access(S(to), F_OK);
  if (!in)
  {
    debug_event(DBG_FILE_ERROR, S(from), what, 0, 0, 0, 0);
    return NOT_FOUND;
  }
  if (!(out = fopen(S(to), "wb")))
  {
    fclose(in);
    debug_event(DBG_FILE_ERROR, S(to), what, 0, 0, 0, existed);
    return DRIVE_ERROR;
  }
  debug_event(DBG_FILE_OPEN, to, what, 0, 0, 0, existed);
  char buffer[16384];
  size_t n;
  uint32_t total = 0;
  uint64_t hash = 14695981039346656037ULL;
  while ((n = fread(buffer, 1, sizeof buffer, in)) > 0 && fwrite(buffer, 1, n, out) == n)
  {
    for (size_t i = 0; i < n; i++) hash = (hash ^ (unsigned char)buffer[i]) * 1099511628211ULL;
    debug_event(DBG_FILE_WRITE, to, what, total, n, n, existed);
    total += n;
  }
  int failed = ferror(in) | ferror(out);
  fclose(in);
  failed |= fclose(out);
  debug_event(DBG_FILE_CLOSE, to, what, 0, total, 0, existed);
  if (failed) return DRIVE_ERROR;
  if (hash_cb && debug_cb && *debug_host)
  {
    char text[17];
    snprintf(text, sizeof text, "%016llx", (unsigned long long)hash);
    hash_cb(DBG_FILE_WRITE, "", debug_host, to, text);
    hash_cb(0, "", "", "", "");
  }
  return OK;
}

int UploadServerFile(const char *localPath, const char *serverPath) { hit(__func__); return copy_file(localPath, serverPath, "upload"); }
int DownloadServerFile(const char *serverPath, const char *localPath) { hit(__func__); return copy_file(serverPath, localPath, "download"); }

int GetServerThreadStatus(void (*cb)(uint32_t, const char *, int, uint32_t))
{
  hit(__func__);
  NEED_CONNECTION;
  pthread_mutex_lock(&keeper_lock);
  pid_t tid = keeper_tid;
  uint32_t since = (uint32_t)(time(NULL) - keeper_checked);
  pthread_mutex_unlock(&keeper_lock);
  if (keeper_running) cb((uint32_t)tid, "connection keep-alive", 1, since);
  return OK;
}

/* This connection first, then the other clients' connections that the data file lists. */
int GetDataServiceConnections(void (*cb)(uint32_t, const char *, uint32_t, const char *, const char *, uint32_t))
{
  hit(__func__);
  NEED_CONNECTION;
  struct passwd *pw = getpwuid(geteuid());
  time_t now = time(NULL);
  cb((uint32_t)connection_id, connected_host, (uint32_t)(now - connected_at), pw ? pw->pw_name : "", "", client_type);
  for (int i = 0; i < nrows; i++)
    if (!strcmp(rows[i].kind, "Connection"))
      cb(num(&rows[i], "id"), get(&rows[i], "host"), (uint32_t)(now - loaded_at), get(&rows[i], "user"), get(&rows[i], "dataset"), num(&rows[i], "type"));
  return OK;
}

typedef void (*company_ex_cb)(int32_t, const char *, int, const char *, int32_t, int, const char *, int32_t, int32_t, const char *, const char *,
  const char *, const char *, int, int32_t, int32_t, int32_t, int32_t, int32_t, int32_t, int, const char *);

int GetCompaniesExList(company_ex_cb cb)
{
  hit(__func__);
  NEED_CONNECTION;
  for (int i = 0; i < nrows; i++)
  {
    Row *r = &rows[i];
    if (strcmp(r->kind, "Company")) continue;
    cb(num(r, "id"), get(r, "path"), num(r, "backupexclusion"), get(r, "company"), num(r, "datamode"), num(r, "cloudenabled"), get(r, "cloudclientid"),
      num(r, "syncsettings"), num(r, "prioritylevel"), get(r, "lastcloudactivitytime"), get(r, "datasyncstate"), get(r, "filesyncstate"),
      get(r, "verbsyncstate"), num(r, "initialcloudtransfercomplete"), num(r, "lockdown"), num(r, "opinprogress"), num(r, "datamajorversion"),
      num(r, "changesetsnotcomplete"), num(r, "changesetsnotuploaded"), num(r, "changesetsnotcommitted"), num(r, "haslock"), get(r, "lastclashowner"));
  }
  return OK;
}

int QueryFileSessions(void (*cb)(int32_t, const char *, const char *, int))
{
  hit(__func__);
  NEED_CONNECTION;
  for (int i = 0; i < nrows; i++)
    if (!strcmp(rows[i].kind, "FileSession"))
      cb(num(&rows[i], "connectionid"), get(&rows[i], "host"), get(&rows[i], "file"), num(&rows[i], "writable"));
  return OK;
}

/* A size in bytes from this process's /proc status line. */
static uint32_t status_bytes(const char *key)
{
  char line[256];
  unsigned long long kb = 0;
  FILE *f = fopen("/proc/self/status", "r");
  while (f && fgets(line, sizeof line, f))
    if (!strncmp(line, key, strlen(key))) kb = strtoull(line + strlen(key), NULL, 10);
  if (f) fclose(f);
  return kb * 1024 > UINT32_MAX ? UINT32_MAX : (uint32_t)(kb * 1024);
}

int GetMemoryUsage(void (*cb)(uint32_t, uint32_t))
{
  hit(__func__);
  NEED_CONNECTION;
  cb(status_bytes("VmRSS:"), status_bytes("RssAnon:"));
  return OK;
}

int32_t GetServiceCallCount(void (*cb)(uint32_t, uint32_t))
{
  hit(__func__);
  NEED_CONNECTION;
  for (int i = 0; i < ncalls; i++) cb(i, calls[i].count);
  return OK;
}

int GetRequestName(void (*cb)(const char *), uint32_t requestType)
{
  hit(__func__);
  if (requestType >= (uint32_t)ncalls) return 0;
  cb(calls[requestType].name);
  return 1;
}

int QueryDataServiceInfo(void (*cb)(const char *))
{
  hit(__func__);
  if (!connected) return 0;
  char info[1024];
  int companies = 0;
  for (int i = 0; i < nrows; i++) companies += !strcmp(rows[i].kind, "Company");
  snprintf(info, sizeof info, "Data service stand-in, admin library v%d; connected to %s for %ld s; data file %s; %d companies", ADMIN_VERSION,
    connected_host, (long)(time(NULL) - connected_at), datafile, companies);
  cb(info);
  return 1;
}

int AuthenticateCredentials(int32_t authScheme, const char *user, const char *password, const char *domain)
{
  hit(__func__);
  NEED_CONNECTION;
  for (int i = 0; i < nrows; i++)
  {
    Row *r = &rows[i];
    if (!strcmp(r->kind, "Credential") && num(r, "scheme") == authScheme && !strcasecmp(get(r, "user"), S(user))
      && !strcmp(get(r, "password"), S(password)) && !strcasecmp(get(r, "domain"), S(domain)))
      return OK;
  }
  return ACCESS_DENIED;
}

/* The files in the data file's dump folder (relative to the data file's own folder), by name. */
int QueryCrashDumps(void (*cb)(const char *))
{
  hit(__func__);
  NEED_CONNECTION;
  static char names[64][LEN];
  char dir[LEN];
  const char *folder = get(one("Service"), "dumpfolder");
  const char *slash = strrchr(datafile, '/');
  if (*folder == '/' || !slash)
    snprintf(dir, LEN, "%s", folder);
  else
    snprintf(dir, LEN, "%.*s/%s", (int)(slash - datafile), datafile, folder);
  DIR *d = *folder ? opendir(dir) : NULL;
  if (!d) return NOT_FOUND;
  int n = 0;
  struct dirent *e;
  while (n < 64 && (e = readdir(d)))
  {
    struct stat st;
    snprintf(names[n], LEN, "%s/%s", dir, e->d_name);
    if (!stat(names[n], &st) && S_ISREG(st.st_mode)) n++;
  }
  closedir(d);
  qsort(names, n, LEN, (int (*)(const void *, const void *))strcmp);
  for (int i = 0; i < n; i++) cb(names[i]);
  return OK;
}

int GetCloudDatasetId(void (*cb)(const char *), const char *dataPath, int checkConfig)
{
  hit(__func__);
  NEED_CONNECTION;
  (void)checkConfig;
  Row *c = find("Company", "path", S(dataPath));
  if (!c || !*get(c, "clouddatasetid")) return NOT_FOUND;
  cb(get(c, "clouddatasetid"));
  return OK;
}

static int unlink_cloud(Row *company)
{
  if (!company || !*get(company, "clouddatasetid")) return NOT_FOUND;
  set(company, "clouddatasetid", "");
  return OK;
}

int DeleteDatasetFromSageDrive(const char *dataPath)
{
  hit(__func__);
  NEED_CONNECTION;
  return unlink_cloud(find("Company", "path", S(dataPath)));
}

int DeleteDatasetFromSageDriveFolder(const char *cloudDataset)
{
  hit(__func__);
  NEED_CONNECTION;
  return unlink_cloud(*S(cloudDataset) ? find("Company", "clouddatasetid", cloudDataset) : NULL);
}

static int remove_entry(const char *path, const struct stat *st, int flag, struct FTW *walk)
{
  (void)st; (void)flag; (void)walk;
  return remove(path);
}

/* Removes the dataset's Collaborate folder; checkConfig also asks that the service knows the dataset. */
int DeleteCollaborateFolder(const char *dataPath, int checkConfig)
{
  hit(__func__);
  NEED_CONNECTION;
  char dir[LEN];
  snprintf(dir, LEN, "%s/Collaborate", S(dataPath));
  if ((checkConfig && !find("Company", "path", S(dataPath))) || !is_dir(dir)) return NOT_FOUND;
  return nftw(dir, remove_entry, 16, FTW_DEPTH | FTW_PHYS) ? DRIVE_ERROR : OK;
}

int BecomeMainSite(const char *dataPath, int32_t priorityLevel)
{
  hit(__func__);
  Row *c = connected ? find("Company", "path", S(dataPath)) : NULL;
  if (c) setnum(c, "prioritylevel", priorityLevel);
  return c != NULL;
}

/* Observers belong to the connection: a connect starts with none. */
int AdminRegisterBackupRestoreNotifications(notify_cb_t cb, uint32_t *observerId)
{
  hit(__func__);
  NEED_CONNECTION;
  if (nobservers == 16) return SERVICE_ERROR;
  observers[nobservers].id = *observerId = ++last_observer;
  observers[nobservers++].cb = cb;
  return OK;
}

int AdminUnregisterBackupRestoreNotifications(uint32_t observerId)
{
  hit(__func__);
  NEED_CONNECTION;
  for (int i = 0; i < nobservers; i++)
    if (observers[i].id == observerId)
    {
      observers[i] = observers[--nobservers];
      return OK;
    }
  return NOT_FOUND;
}

/* Each observer hears (data path, notification), the notification being event type * 3 + event state. */
int FireEvent(int32_t eventScope, int32_t eventZone, int32_t eventType, int32_t eventState, const char *dataPath, const char *param)
{
  hit(__func__);
  NEED_CONNECTION;
  (void)eventScope; (void)eventZone; (void)param;
  for (int i = 0; i < nobservers; i++) observers[i].cb(S(dataPath), eventType * 3 + eventState);
  return OK;
}
