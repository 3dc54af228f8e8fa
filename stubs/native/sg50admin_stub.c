/* Stand-in for the accounting program's data service admin library (sg50AdminDll.dll, _v22, _v23): answers from a plain text data file. */
#define _GNU_SOURCE
#include <ctype.h>
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#ifndef ADMIN_VERSION
#define ADMIN_VERSION 23
#endif

/* The result codes AdminClient.ToServiceCallResult maps. */
enum { OK = 1, CONNECTION_ERROR, ACCESS_DENIED, DATABASE_ERROR, NOT_CONNECTED, NOT_FOUND, SETTINGS_ERROR, SERVICE_ERROR, UNKNOWN_VERSION, DRIVE_ERROR };
#define NEED_CONNECTION if (!connected) return NOT_CONNECTED

#define MAXROWS 256
#define MAXKEYS 24
#define LEN 256

/* One line of the data file: Kind|key=value|key=value... */
typedef struct { char kind[32]; int n; char key[MAXKEYS][32]; char val[MAXKEYS][LEN]; } Row;

static Row rows[MAXROWS], spare;
static int nrows;
static char datafile[LEN];
static int connected, silent, client_type;
static int64_t connection_id;
static time_t connected_at;
static char connected_host[LEN];
static void (*closed_cb)(int64_t *);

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
  return 1;
}

static int this_machine(const char *host)
{
  char name[LEN] = "";
  gethostname(name, LEN - 1);
  return host && (!strcasecmp(host, "localhost") || !strcasecmp(host, name));
}

/* Every connect starts the service's state afresh from the data file. */
static int connect_to(const char *host, int type)
{
  connected = 0;
  if (!this_machine(host))
  {
    if (!silent) fprintf(stderr, "sg50AdminDll v%d: cannot reach the data service on %s\n", ADMIN_VERSION, host ? host : "");
    return CONNECTION_ERROR;
  }
  if (!load()) return SERVICE_ERROR;
  connected = 1;
  connection_id++;
  connected_at = time(NULL);
  client_type = type;
  snprintf(connected_host, LEN, "%s", host);
  return OK;
}

#if ADMIN_VERSION >= 23
int AdminConnect(const char *host, int32_t clientType) { return connect_to(host, clientType); }
int AdminConnect_Raw(const char *host, int32_t clientType) { return connect_to(host, clientType); }
#else
int AdminConnect(const char *host, const char *appName) { (void)appName; return connect_to(host, 0); }
int AdminConnect_Raw(const char *host, const char *appName) { (void)appName; return connect_to(host, 0); }
#endif

void AdminDisconnect(void)
{
  if (!connected) return;
  connected = 0;
  int64_t id = connection_id;
  if (closed_cb) closed_cb(&id);
}

int AdminIsConnected(void) { return connected; }
int AdminIsConnectedToDataService(void) { return connected; }
int AdminIsConnectedToControlService(void) { return connected; }
void AdminSilenceUi(void) { silent = 1; }
void AdminSetConnectionClosedCallback(void (*cb)(int64_t *)) { closed_cb = cb; }

int AdminClearSortCriteria(void) { nsorts = 0; return OK; }
int AdminClearFilterCriteria(void) { nfilters = 0; return OK; }

int AdminAddSortCriterion(uint32_t column, int descending)
{
  if (column >= NCOLS || nsorts == 16) return NOT_FOUND;
  sorts[nsorts].col = column;
  sorts[nsorts++].desc = descending;
  return OK;
}

int AdminAddFilterCriterion(uint32_t column, uint32_t op, const char *value)
{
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
  NEED_CONNECTION;
  int sel[MAXROWS];
  *count = select_rows(kind, sel);
  return OK;
}

void AdminClearIds(void) { nids = 0; }

void AdminAddId(uint32_t id, int flag)
{
  if (nids == MAXROWS) return;
  ids[nids] = id;
  id_flags[nids++] = flag;
}

int AdminDeleteDataFlush(const char *kind, int idsSelected)
{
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

int AdminFlushBackupEnabled(void) { return flush_company_flag("backupenabled"); }
int AdminFlushOneDriveBackupEnabled(void) { return flush_company_flag("onedrivebackupenabled"); }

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
  NEED_CONNECTION;
  int *f[8] = { f0, f1, f2, f3, f4, f5, f6, f7 };
  const char *s = get(one("BackupTypes"), "flags");
  for (int i = 0; i < 8; i++) *f[i] = flag(s, i);
  return OK;
}

int AdminSetBackupTypeSettings(int f0, int f1, int f2, int f3, int f4, int f5, int f6, int f7)
{
  NEED_CONNECTION;
  int f[8] = { f0, f1, f2, f3, f4, f5, f6, f7 };
  char s[9] = "";
  for (int i = 0; i < 8; i++) s[i] = f[i] ? '1' : '0';
  set(one("BackupTypes"), "flags", s);
  return OK;
}

int AdminGetTotalBackupBytes(int64_t *bytes)
{
  NEED_CONNECTION;
  *bytes = total_backup_bytes();
  return OK;
}

/* One byte per drive letter; the letters come from the data file's Service drives. */
int AdminGetServerDrives(uint8_t *buffer, int32_t length)
{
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
  NEED_CONNECTION;
  for (int i = 0; i < nrows; i++)
    if (!strcmp(rows[i].kind, "BackupLocation") && is_dir(get(&rows[i], "path"))) cb(get(&rows[i], "path"));
  return OK;
}

void AdminClearEmailNotifications(void) { nmails = 0; }

void AdminAddEmailNotification(uint32_t id, const char *email)
{
  if (nmails == 64) return;
  mail_ids[nmails] = id;
  snprintf(mails[nmails++], LEN, "%s", email ? email : "");
}

/* Replaces the notification addresses with the list built since the last clear. */
int AdminFlushEmailNotifications(int configOnly)
{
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
  NEED_CONNECTION;
  Row *p = one("Proxy");
  cb(num(p, "useproxy"), get(p, "address"), get(p, "user"), get(p, "password"), get(p, "domain"));
  return OK;
}

/* The 21 flags are kept in order as one string of 0 and 1, the timeout beside them. */
int SetDataServiceRegSettings(int a0, int a1, int a2, int a3, int a4, int a5, int a6, int a7, int a8, int a9, int a10, int a11, int a12, int a13,
  int a14, int a15, int32_t requestTimeoutMs, int a16, int a17, int a18, int a19, int a20)
{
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
  NEED_CONNECTION;
  Row *r = one("RegSettings");
  const char *s = get(r, "flags");
  cb(flag(s, 0), flag(s, 1), flag(s, 2), flag(s, 3), flag(s, 4), flag(s, 5), flag(s, 6), flag(s, 7), flag(s, 8), flag(s, 9), flag(s, 10),
    flag(s, 11), flag(s, 12), flag(s, 13), flag(s, 14), flag(s, 15), (int32_t)num(r, "timeoutms"), flag(s, 16), flag(s, 17), flag(s, 18),
    flag(s, 19), flag(s, 20));
  return OK;
}
