/*
 * Stand-in for Windows' advapi32.dll under Mono: the registry and service-manager functions that
 * GAGInstaller imports, and only those. Keys are kept in Mono's own registry store, so that
 * Microsoft.Win32.Registry and these functions see the same keys:
 *   HKEY_LOCAL_MACHINE, HKEY_CLASSES_ROOT  $MONO_REGISTRY_PATH (else /etc/mono/registry) in
 *                                          LocalMachine/ and ClassesRoot/
 *   HKEY_CURRENT_USER                      $HOME/.mono/registry/CurrentUser/
 * A key is a folder named in lower case, its values are in values.xml in Mono's format. A key
 * created here also keeps its name as given in the file .keyname, which Mono ignores, and
 * RegEnumKeyEx returns that name. Strings arrive and leave as UTF-16; key handles are 32 bits.
 * A service exists when HKLM\System\CurrentControlSet\Services\<name> does.
 */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259

#define HKEY_CLASSES_ROOT 0x80000000u
#define HKEY_CURRENT_USER 0x80000001u
#define HKEY_LOCAL_MACHINE 0x80000002u
#define REG_SZ 1
#define REG_DWORD 4

typedef uint16_t wchar16;

/* Open keys: handle n is the folder at g_tabKeys[n - 1]; freed slots are reused. */
static char **g_tabKeys = NULL;
static uint32_t g_nKeys = 0;

static char *Concat(const char *strA, const char *strB, const char *strC)
{
    char *str = malloc(strlen(strA) + strlen(strB) + strlen(strC) + 1);
    strcpy(str, strA);
    strcat(str, strB);
    strcat(str, strC);
    return str;
}

static char *Utf16ToUtf8(const wchar16 *str, size_t nLen)
{
    char *strOut = malloc(nLen * 3 + 1);
    size_t j = 0;
    for (size_t i = 0; i < nLen; i++)
    {
        uint32_t c = str[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < nLen && str[i + 1] >= 0xDC00 && str[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (str[++i] - 0xDC00);
        if (c < 0x80)
            strOut[j++] = (char)c;
        else if (c < 0x800)
        {
            strOut[j++] = (char)(0xC0 | (c >> 6));
            strOut[j++] = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            strOut[j++] = (char)(0xE0 | (c >> 12));
            strOut[j++] = (char)(0x80 | ((c >> 6) & 0x3F));
            strOut[j++] = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            strOut[j++] = (char)(0xF0 | (c >> 18));
            strOut[j++] = (char)(0x80 | ((c >> 12) & 0x3F));
            strOut[j++] = (char)(0x80 | ((c >> 6) & 0x3F));
            strOut[j++] = (char)(0x80 | (c & 0x3F));
        }
    }
    strOut[j] = 0;
    return strOut;
}

static char *WideToUtf8(const wchar16 *str)
{
    size_t nLen = 0;
    if (str == NULL) return strdup("");
    while (str[nLen]) nLen++;
    return Utf16ToUtf8(str, nLen);
}

/* Returns the number of UTF-16 units written to pOut (which may be NULL to count them). */
static size_t Utf8ToUtf16(const char *str, wchar16 *pOut)
{
    size_t n = 0;
    const unsigned char *p = (const unsigned char *)str;
    while (*p)
    {
        uint32_t c = *p++;
        if (c >= 0xF0 && p[0] && p[1] && p[2])
        {
            c = ((c & 0x07) << 18) | ((p[0] & 0x3F) << 12) | ((p[1] & 0x3F) << 6) | (p[2] & 0x3F);
            p += 3;
        }
        else if (c >= 0xE0 && p[0] && p[1])
        {
            c = ((c & 0x0F) << 12) | ((p[0] & 0x3F) << 6) | (p[1] & 0x3F);
            p += 2;
        }
        else if (c >= 0xC0 && p[0])
        {
            c = ((c & 0x1F) << 6) | (p[0] & 0x3F);
            p += 1;
        }
        if (c >= 0x10000)
        {
            if (pOut)
            {
                pOut[n] = (wchar16)(0xD800 + ((c - 0x10000) >> 10));
                pOut[n + 1] = (wchar16)(0xDC00 + ((c - 0x10000) & 0x3FF));
            }
            n += 2;
        }
        else
        {
            if (pOut) pOut[n] = (wchar16)c;
            n++;
        }
    }
    return n;
}

static char *XmlEscape(const char *str)
{
    char *strOut = malloc(strlen(str) * 6 + 1);
    char *q = strOut;
    for (; *str; str++)
    {
        const char *strEntity = NULL;
        switch (*str)
        {
            case '<': strEntity = "&lt;"; break;
            case '>': strEntity = "&gt;"; break;
            case '&': strEntity = "&amp;"; break;
            case '"': strEntity = "&quot;"; break;
            case '\'': strEntity = "&apos;"; break;
        }
        if (strEntity)
        {
            strcpy(q, strEntity);
            q += strlen(strEntity);
        }
        else
            *q++ = *str;
    }
    *q = 0;
    return strOut;
}

static char *XmlUnescape(const char *str, size_t nLen)
{
    static const char *tabEntities[][2] = {
        { "&lt;", "<" }, { "&gt;", ">" }, { "&amp;", "&" }, { "&quot;", "\"" }, { "&apos;", "'" } };
    char *strOut = malloc(nLen + 1);
    size_t j = 0;
    for (size_t i = 0; i < nLen; )
    {
        size_t k;
        for (k = 0; k < 5; k++)
        {
            size_t nEntity = strlen(tabEntities[k][0]);
            if (i + nEntity <= nLen && strncmp(str + i, tabEntities[k][0], nEntity) == 0)
            {
                strOut[j++] = tabEntities[k][1][0];
                i += nEntity;
                break;
            }
        }
        if (k == 5) strOut[j++] = str[i++];
    }
    strOut[j] = 0;
    return strOut;
}

static char *ReadFile(const char *strPath)
{
    FILE *f = fopen(strPath, "rb");
    if (f == NULL) return NULL;
    fseek(f, 0, SEEK_END);
    long nSize = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *str = malloc(nSize + 1);
    str[fread(str, 1, nSize, f)] = 0;
    fclose(f);
    return str;
}

static int WriteFile(const char *strPath, const char *strText)
{
    FILE *f = fopen(strPath, "wb");
    if (f == NULL) return ERROR_ACCESS_DENIED;
    fputs(strText, f);
    fclose(f);
    return ERROR_SUCCESS;
}

static int IsDir(const char *strPath)
{
    struct stat st;
    return stat(strPath, &st) == 0 && S_ISDIR(st.st_mode);
}

/* values.xml, as Mono writes it: names unescaped, texts kept as they stand in the file. */
typedef struct
{
    char *strName;
    char *strType;
    char *strText;
} Value;

typedef struct
{
    Value *tabValues;
    int nValues;
} Values;

static char *Attribute(const char *strTag, size_t nTag, const char *strAttr)
{
    size_t nAttr = strlen(strAttr);
    for (const char *p = strTag; p + nAttr + 2 <= strTag + nTag; p++)
    {
        if ((p == strTag || p[-1] == ' ' || p[-1] == '\n' || p[-1] == '\r' || p[-1] == '\t')
            && strncmp(p, strAttr, nAttr) == 0 && p[nAttr] == '=' && p[nAttr + 1] == '"')
        {
            const char *strStart = p + nAttr + 2;
            const char *strEnd = memchr(strStart, '"', strTag + nTag - strStart);
            if (strEnd == NULL) return NULL;
            return XmlUnescape(strStart, strEnd - strStart);
        }
    }
    return NULL;
}

static void LoadValues(const char *strDir, Values *pValues)
{
    pValues->tabValues = NULL;
    pValues->nValues = 0;
    char *strFile = Concat(strDir, "/values.xml", "");
    char *strXml = ReadFile(strFile);
    free(strFile);
    if (strXml == NULL) return;

    const char *p = strXml;
    while ((p = strstr(p, "<value")) != NULL)
    {
        p += 6;
        if (*p != ' ' && *p != '\n' && *p != '\r' && *p != '\t' && *p != '>' && *p != '/') continue;
        const char *strTagEnd = strchr(p, '>');
        if (strTagEnd == NULL) break;
        Value value;
        value.strName = Attribute(p, strTagEnd - p, "name");
        value.strType = Attribute(p, strTagEnd - p, "type");
        if (strTagEnd[-1] == '/')
        {
            value.strText = strdup("");
            p = strTagEnd + 1;
        }
        else
        {
            const char *strClose = strstr(strTagEnd, "</value>");
            if (strClose == NULL) strClose = strTagEnd + 1 + strlen(strTagEnd + 1);
            value.strText = strndup(strTagEnd + 1, strClose - strTagEnd - 1);
            p = strClose;
        }
        if (value.strName == NULL) value.strName = strdup("");
        if (value.strType == NULL) value.strType = strdup("string");
        pValues->tabValues = realloc(pValues->tabValues, (pValues->nValues + 1) * sizeof(Value));
        pValues->tabValues[pValues->nValues++] = value;
    }
    free(strXml);
}

static int SaveValues(const char *strDir, Values *pValues)
{
    size_t nSize = 32;
    for (int i = 0; i < pValues->nValues; i++)
    {
        Value *pValue = &pValues->tabValues[i];
        nSize += strlen(pValue->strName) * 6 + strlen(pValue->strType) + strlen(pValue->strText) + 40;
    }
    char *strXml = malloc(nSize);
    strcpy(strXml, "<values>\n");
    for (int i = 0; i < pValues->nValues; i++)
    {
        Value *pValue = &pValues->tabValues[i];
        char *strName = XmlEscape(pValue->strName);
        sprintf(strXml + strlen(strXml), "<value name=\"%s\"\ntype=\"%s\">%s</value>\n",
                strName, pValue->strType, pValue->strText);
        free(strName);
    }
    strcat(strXml, "</values>\n");
    char *strFile = Concat(strDir, "/values.xml", "");
    int iResult = WriteFile(strFile, strXml);
    free(strFile);
    free(strXml);
    return iResult;
}

static void FreeValues(Values *pValues)
{
    for (int i = 0; i < pValues->nValues; i++)
    {
        free(pValues->tabValues[i].strName);
        free(pValues->tabValues[i].strType);
        free(pValues->tabValues[i].strText);
    }
    free(pValues->tabValues);
}

static Value *FindValue(Values *pValues, const char *strName)
{
    for (int i = 0; i < pValues->nValues; i++)
    {
        if (strcasecmp(pValues->tabValues[i].strName, strName) == 0)
            return &pValues->tabValues[i];
    }
    return NULL;
}

/* The folder of a predefined hive or of an open handle, or NULL for an invalid handle. */
static char *KeyDir(uint32_t hKey)
{
    const char *strMachine = getenv("MONO_REGISTRY_PATH");
    if (strMachine == NULL) strMachine = "/etc/mono/registry";
    const char *strHome = getenv("HOME");
    if (strHome == NULL) strHome = "";

    switch (hKey)
    {
        case HKEY_LOCAL_MACHINE: return Concat(strMachine, "/LocalMachine", "");
        case HKEY_CLASSES_ROOT: return Concat(strMachine, "/ClassesRoot", "");
        case HKEY_CURRENT_USER: return Concat(strHome, "/.mono/registry/CurrentUser", "");
    }
    if (hKey == 0 || hKey > g_nKeys || g_tabKeys[hKey - 1] == NULL) return NULL;
    return strdup(g_tabKeys[hKey - 1]);
}

static void MakeDirs(const char *strPath)
{
    char *str = strdup(strPath);
    for (char *p = str + 1; *p; p++)
    {
        if (*p == '/')
        {
            *p = 0;
            mkdir(str, 0755);
            *p = '/';
        }
    }
    mkdir(str, 0755);
    free(str);
}

/*
 * Walks strSubKey below hKey, one folder a name, matching names whatever their case. Empty names
 * (leading, trailing or doubled backslashes) are skipped. With bCreate, missing keys are made.
 * Puts the folder in *pstrDir and returns ERROR_SUCCESS, or returns the error.
 */
static int ResolveKey(uint32_t hKey, const wchar16 *strSubKey, int bCreate, char **pstrDir, int *pbCreated)
{
    char *strDir = KeyDir(hKey);
    if (strDir == NULL) return ERROR_INVALID_HANDLE;
    if (bCreate) MakeDirs(strDir);

    char *strPath = WideToUtf8(strSubKey);
    int iResult = ERROR_SUCCESS;
    if (pbCreated) *pbCreated = 0;
    for (char *strName = strtok(strPath, "\\"); strName != NULL; strName = strtok(NULL, "\\"))
    {
        if (strcmp(strName, ".") == 0 || strcmp(strName, "..") == 0) continue;
        char *strLower = strdup(strName);
        for (char *p = strLower; *p; p++)
        {
            if (*p >= 'A' && *p <= 'Z') *p += 'a' - 'A';
        }
        char *strChild = Concat(strDir, "/", strLower);
        free(strLower);
        free(strDir);
        strDir = strChild;
        if (!IsDir(strDir))
        {
            if (!bCreate || mkdir(strDir, 0755) != 0)
            {
                iResult = ERROR_FILE_NOT_FOUND;
                break;
            }
            char *strNameFile = Concat(strDir, "/.keyname", "");
            WriteFile(strNameFile, strName);
            free(strNameFile);
            if (pbCreated) *pbCreated = 1;
        }
    }
    free(strPath);
    if (iResult != ERROR_SUCCESS)
    {
        free(strDir);
        return iResult;
    }
    *pstrDir = strDir;
    return ERROR_SUCCESS;
}

static uint32_t NewHandle(char *strDir)
{
    uint32_t i;
    for (i = 0; i < g_nKeys; i++)
    {
        if (g_tabKeys[i] == NULL) break;
    }
    if (i == g_nKeys)
    {
        g_tabKeys = realloc(g_tabKeys, (g_nKeys + 1) * sizeof(char *));
        g_nKeys++;
    }
    g_tabKeys[i] = strDir;
    return i + 1;
}

static int CompareNames(const void *a, const void *b)
{
    return strcmp(*(char *const *)a, *(char *const *)b);
}

/* The subkey folders of strDir, sorted; returns their count. */
static int ListSubKeys(const char *strDir, char ***ptabNames)
{
    int nNames = 0;
    *ptabNames = NULL;
    DIR *dir = opendir(strDir);
    if (dir == NULL) return 0;
    struct dirent *entry;
    while ((entry = readdir(dir)) != NULL)
    {
        if (strcmp(entry->d_name, ".") == 0 || strcmp(entry->d_name, "..") == 0) continue;
        char *strChild = Concat(strDir, "/", entry->d_name);
        if (IsDir(strChild))
        {
            *ptabNames = realloc(*ptabNames, (nNames + 1) * sizeof(char *));
            (*ptabNames)[nNames++] = strdup(entry->d_name);
        }
        free(strChild);
    }
    closedir(dir);
    qsort(*ptabNames, nNames, sizeof(char *), CompareNames);
    return nNames;
}

static void FreeNames(char **tabNames, int nNames)
{
    for (int i = 0; i < nNames; i++) free(tabNames[i]);
    free(tabNames);
}

int RegOpenKeyEx(uint32_t hKey, const wchar16 *strSubKey, uint32_t uiOptions, uint32_t uiSam, uint32_t *phkResult)
{
    char *strDir = NULL;
    int iResult = ResolveKey(hKey, strSubKey, 0, &strDir, NULL);
    if (iResult != ERROR_SUCCESS) return iResult;
    *phkResult = NewHandle(strDir);
    return ERROR_SUCCESS;
}

int RegCreateKeyEx(uint32_t hKey, const wchar16 *strSubKey, uint32_t uiReserved, const wchar16 *strClass,
                   uint32_t uiOptions, uint32_t uiSam, uint32_t lpSecurityAttributes, uint32_t *phkResult,
                   uint32_t *puiDisposition)
{
    char *strDir = NULL;
    int bCreated = 0;
    int iResult = ResolveKey(hKey, strSubKey, 1, &strDir, &bCreated);
    if (iResult != ERROR_SUCCESS) return iResult;
    *phkResult = NewHandle(strDir);
    if (puiDisposition) *puiDisposition = bCreated ? 1 : 2;
    return ERROR_SUCCESS;
}

int RegCloseKey(uint32_t hKey)
{
    if (hKey == HKEY_CLASSES_ROOT || hKey == HKEY_CURRENT_USER || hKey == HKEY_LOCAL_MACHINE)
        return ERROR_SUCCESS;
    if (hKey == 0 || hKey > g_nKeys || g_tabKeys[hKey - 1] == NULL) return ERROR_INVALID_HANDLE;
    free(g_tabKeys[hKey - 1]);
    g_tabKeys[hKey - 1] = NULL;
    return ERROR_SUCCESS;
}

/* For REG_SZ the size counts a terminator that the data may not hold: size / 2 - 1 characters. */
int RegSetValueEx(uint32_t hKey, const wchar16 *strValueName, uint32_t uiReserved, uint32_t uiType,
                  const uint8_t *lpData, int iSize)
{
    char *strDir = KeyDir(hKey);
    if (strDir == NULL) return ERROR_INVALID_HANDLE;

    char *strText = NULL;
    const char *strType = NULL;
    if (uiType == REG_SZ)
    {
        size_t nChars = iSize >= 2 ? (size_t)iSize / 2 - 1 : 0;
        wchar16 *str = calloc(nChars + 1, sizeof(wchar16));
        if (lpData) memcpy(str, lpData, nChars * sizeof(wchar16));
        char *strUtf8 = WideToUtf8(str);
        free(str);
        strText = XmlEscape(strUtf8);
        free(strUtf8);
        strType = "string";
    }
    else if (uiType == REG_DWORD && iSize >= 4 && lpData)
    {
        int32_t iValue = (int32_t)(lpData[0] | (lpData[1] << 8) | (lpData[2] << 16) | ((uint32_t)lpData[3] << 24));
        strText = malloc(16);
        sprintf(strText, "%d", iValue);
        strType = "int";
    }
    else
    {
        free(strDir);
        return ERROR_INVALID_PARAMETER;
    }

    Values values;
    LoadValues(strDir, &values);
    char *strName = WideToUtf8(strValueName);
    Value *pValue = FindValue(&values, strName);
    if (pValue == NULL)
    {
        values.tabValues = realloc(values.tabValues, (values.nValues + 1) * sizeof(Value));
        pValue = &values.tabValues[values.nValues++];
        pValue->strName = strName;
    }
    else
    {
        free(pValue->strType);
        free(pValue->strText);
        free(strName);
    }
    pValue->strType = strdup(strType);
    pValue->strText = strText;
    int iResult = SaveValues(strDir, &values);
    FreeValues(&values);
    free(strDir);
    return iResult;
}

/* With no buffer, gives the size in bytes; strings come back as UTF-16 with their terminator. */
int RegQueryValueEx(uint32_t hKey, const wchar16 *strValueName, uint32_t lpReserved, uint32_t *puiType,
                    uint8_t *lpData, int *piSize)
{
    char *strDir = KeyDir(hKey);
    if (strDir == NULL) return ERROR_INVALID_HANDLE;

    Values values;
    LoadValues(strDir, &values);
    free(strDir);
    char *strName = WideToUtf8(strValueName);
    Value *pValue = FindValue(&values, strName);
    free(strName);

    int iResult = ERROR_FILE_NOT_FOUND;
    if (pValue && strcmp(pValue->strType, "string") == 0)
    {
        char *strText = XmlUnescape(pValue->strText, strlen(pValue->strText));
        size_t nUnits = Utf8ToUtf16(strText, NULL);
        int iNeeded = (int)((nUnits + 1) * sizeof(wchar16));
        if (puiType) *puiType = REG_SZ;
        iResult = ERROR_SUCCESS;
        if (lpData && *piSize < iNeeded)
            iResult = ERROR_MORE_DATA;
        else if (lpData)
        {
            wchar16 *str = calloc(nUnits + 1, sizeof(wchar16));
            Utf8ToUtf16(strText, str);
            memcpy(lpData, str, iNeeded);
            free(str);
        }
        *piSize = iNeeded;
        free(strText);
    }
    else if (pValue && strcmp(pValue->strType, "int") == 0)
    {
        uint32_t uiValue = (uint32_t)strtol(pValue->strText, NULL, 10);
        if (puiType) *puiType = REG_DWORD;
        iResult = ERROR_SUCCESS;
        if (lpData && *piSize < 4)
            iResult = ERROR_MORE_DATA;
        else if (lpData)
        {
            for (int i = 0; i < 4; i++) lpData[i] = (uint8_t)(uiValue >> (8 * i));
        }
        *piSize = 4;
    }
    FreeValues(&values);
    return iResult;
}

/* The name is the one the key was created with here, else the folder's. */
int RegEnumKeyEx(uint32_t hKey, uint32_t uiIndex, wchar16 *lpstrName, int *piNameLen, uint32_t lpReserved,
                 uint32_t lpClass, uint32_t lpcClass, uint32_t lpftLastWriteTime)
{
    char *strDir = KeyDir(hKey);
    if (strDir == NULL) return ERROR_INVALID_HANDLE;

    char **tabNames = NULL;
    int nNames = ListSubKeys(strDir, &tabNames);
    int iResult = ERROR_NO_MORE_ITEMS;
    if (uiIndex < (uint32_t)nNames)
    {
        char *strNameFile = Concat(strDir, "/", tabNames[uiIndex]);
        char *strPath = Concat(strNameFile, "/.keyname", "");
        char *strName = ReadFile(strPath);
        if (strName == NULL) strName = strdup(tabNames[uiIndex]);
        size_t nUnits = Utf8ToUtf16(strName, NULL);
        if ((size_t)*piNameLen <= nUnits)
            iResult = ERROR_MORE_DATA;
        else
        {
            Utf8ToUtf16(strName, lpstrName);
            lpstrName[nUnits] = 0;
            *piNameLen = (int)nUnits;
            iResult = ERROR_SUCCESS;
        }
        free(strName);
        free(strPath);
        free(strNameFile);
    }
    FreeNames(tabNames, nNames);
    free(strDir);
    return iResult;
}

/* A key that still has subkeys is not deleted: ERROR_ACCESS_DENIED, as on Windows. */
int RegDeleteKey(uint32_t hKey, const wchar16 *strSubKey)
{
    char *strDir = NULL;
    int iResult = ResolveKey(hKey, strSubKey, 0, &strDir, NULL);
    if (iResult != ERROR_SUCCESS) return iResult;

    char **tabNames = NULL;
    int nNames = ListSubKeys(strDir, &tabNames);
    FreeNames(tabNames, nNames);
    if (nNames > 0)
    {
        free(strDir);
        return ERROR_ACCESS_DENIED;
    }

    DIR *dir = opendir(strDir);
    struct dirent *entry;
    while (dir && (entry = readdir(dir)) != NULL)
    {
        if (strcmp(entry->d_name, ".") == 0 || strcmp(entry->d_name, "..") == 0) continue;
        char *strFile = Concat(strDir, "/", entry->d_name);
        unlink(strFile);
        free(strFile);
    }
    if (dir) closedir(dir);
    iResult = rmdir(strDir) == 0 ? ERROR_SUCCESS : ERROR_ACCESS_DENIED;
    free(strDir);
    return iResult;
}

int RegDeleteValue(uint32_t hKey, const wchar16 *strValueName)
{
    char *strDir = KeyDir(hKey);
    if (strDir == NULL) return ERROR_INVALID_HANDLE;

    Values values;
    LoadValues(strDir, &values);
    char *strName = WideToUtf8(strValueName);
    Value *pValue = FindValue(&values, strName);
    free(strName);
    int iResult = ERROR_FILE_NOT_FOUND;
    if (pValue)
    {
        Value removed = *pValue;
        *pValue = values.tabValues[--values.nValues];
        values.tabValues[values.nValues] = removed;
        iResult = SaveValues(strDir, &values);
        values.nValues++;
    }
    FreeValues(&values);
    free(strDir);
    return iResult;
}

int RegDeleteKeyEx(uint32_t hKey, const wchar16 *strSubKey, uint32_t uiSam, uint32_t uiReserved)
{
    return RegDeleteKey(hKey, strSubKey);
}

void *OpenSCManager(const wchar16 *lpMachineName, const wchar16 *lpSCDB, int scParameter)
{
    return (void *)1;
}

void *OpenService(void *hSCManager, const wchar16 *lpSvcName, int dwDesiredAccess)
{
    static const wchar16 strServices[] = { 'S', 'y', 's', 't', 'e', 'm', '\\', 'C', 'u', 'r', 'r', 'e', 'n', 't',
        'C', 'o', 'n', 't', 'r', 'o', 'l', 'S', 'e', 't', '\\', 'S', 'e', 'r', 'v', 'i', 'c', 'e', 's', 0 };
    uint32_t hServices = 0;
    uint32_t hService = 0;
    if (hSCManager == NULL || lpSvcName == NULL) return NULL;
    if (RegOpenKeyEx(HKEY_LOCAL_MACHINE, strServices, 0, 0, &hServices) != ERROR_SUCCESS) return NULL;
    int iResult = RegOpenKeyEx(hServices, lpSvcName, 0, 0, &hService);
    RegCloseKey(hServices);
    if (iResult != ERROR_SUCCESS) return NULL;
    RegCloseKey(hService);
    return (void *)2;
}

void CloseServiceHandle(void *hSCObject)
{
}
