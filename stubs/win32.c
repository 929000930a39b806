/* Stand-in for the two Windows calls LiveAV makes, for Mono off Windows (mapped in src/app.config).
   MoveFileEx with MOVEFILE_DELAY_UNTIL_REBOOT records the path in the file "pending-deletes" and
   ExitWindowsEx records the request in "exit-requests", both in LiveAV's folder under the user's
   application data ($XDG_CONFIG_HOME or ~/.config); nothing is deleted or restarted. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

static int record(const char *name, const char *line)
{
    char path[4096];
    const char *config = getenv("XDG_CONFIG_HOME");
    if (config == NULL || *config == '\0') {
        snprintf(path, sizeof path, "%s/.config", getenv("HOME"));
        mkdir(path, 0700);
    } else
        snprintf(path, sizeof path, "%s", config);
    snprintf(path + strlen(path), sizeof path - strlen(path), "/LiveAV");
    mkdir(path, 0700);
    snprintf(path + strlen(path), sizeof path - strlen(path), "/%s", name);
    FILE *file = fopen(path, "a");
    if (file == NULL)
        return 0;
    fprintf(file, "%s\n", line);
    return fclose(file) == 0;
}

/* Succeeds when the path exists and the deletion is only asked for at the next restart. */
int MoveFileEx(const char *existing, const char *replacement, unsigned flags)
{
    if (replacement != NULL || !(flags & 4) || access(existing, F_OK) != 0)
        return 0;
    return record("pending-deletes", existing);
}

int ExitWindowsEx(unsigned flags, unsigned reason)
{
    char line[64];
    snprintf(line, sizeof line, "flags=%u reason=%u", flags, reason);
    return record("exit-requests", line);
}
