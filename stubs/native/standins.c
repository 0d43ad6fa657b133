/*
 * Stand-ins for the Windows libraries the installer and BootstrapperCore call through P/Invoke,
 * built with gcc into libshell32.so, libkernel32.so, libmsi.so and libqsllib32.so (Mono loads
 * libNAME.so for NAME.dll). Strings are UTF-16, as Mono marshals them for the W functions.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t wchar16;

#ifdef STANDIN_shell32
/* CommandLineToArgvW: one block holding the pointer array and then the argument strings. */
static int is_space(wchar16 c) { return c == ' ' || c == '\t'; }

wchar16 **CommandLineToArgvW(const wchar16 *line, int *count)
{
    size_t length = 0;
    while (line && line[length]) length++;
    size_t slots = length / 2 + 2;
    wchar16 **argv = malloc(slots * sizeof(wchar16 *) + (length + slots) * sizeof(wchar16));
    wchar16 *out = (wchar16 *)(argv + slots);
    int argc = 0;
    size_t i = 0;
    for (;;) {
        while (i < length && is_space(line[i])) i++;
        if (i >= length) break;
        argv[argc++] = out;
        int quoted = 0;
        while (i < length && (quoted || !is_space(line[i]))) {
            size_t slashes = 0;
            while (i < length && line[i] == '\\') { slashes++; i++; }
            if (i < length && line[i] == '"') {
                for (size_t s = 0; s < slashes / 2; s++) *out++ = '\\';
                if (slashes % 2) { *out++ = '"'; i++; }
                else { quoted = !quoted; i++; }
            } else {
                for (size_t s = 0; s < slashes; s++) *out++ = '\\';
                if (i < length && (quoted || !is_space(line[i]))) *out++ = line[i++];
            }
        }
        *out++ = 0;
    }
    argv[argc] = NULL;
    *count = argc;
    return argv;
}
#endif

#ifdef STANDIN_kernel32
void *LocalFree(void *memory)
{
    free(memory);
    return NULL;
}
#endif

#ifdef STANDIN_msi
/* Windows Installer: no products are installed, and configuring one succeeds. */
#define ERROR_NO_MORE_ITEMS 259
uint32_t MsiEnumProductsExW(const wchar16 *productCode, const wchar16 *userSid, uint32_t context, uint32_t index,
                            wchar16 *installedProductCode, uint32_t *installedContext, wchar16 *sid, uint32_t *sidLength)
{
    return ERROR_NO_MORE_ITEMS;
}
uint32_t MsiEnumProductsEx(const wchar16 *a, const wchar16 *b, uint32_t c, uint32_t d, wchar16 *e, uint32_t *f, wchar16 *g, uint32_t *h)
{
    return ERROR_NO_MORE_ITEMS;
}
uint32_t MsiConfigureProductExW(const wchar16 *productCode, int level, int state, const wchar16 *commandLine) { return 0; }
uint32_t MsiConfigureProductEx(const wchar16 *productCode, int level, int state, const wchar16 *commandLine) { return 0; }
#endif

#ifdef STANDIN_qsllib32
/* The licence library: no active licence and no licences; it always refuses. */
int HasActiveLicense(int productId) { return 0; }
int GetLicenseCount(int productId) { return 0; }
void *GetLicense(int productId, int index) { return NULL; }
#endif
