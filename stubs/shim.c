/*
 * Stand-in for the server's native libraries (IMailsec.dll, mailbox.dll, IMailAPI_Helper.dll,
 * iaspam.dll) and for the kernel32 profile-string functions, which this machine does not have.
 * Built once and installed under each name Mono looks for; every function the library
 * DllImports is exported here and forwards its raw arguments to the static method of the same
 * name in NativeStubs.dll (the managed stand-ins beside this file), one class per library.
 * A method that throws, or cannot be found, gives 0.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <libgen.h>
#include <stdio.h>
#include <string.h>

typedef void *(*fn_domain_get)(void);
typedef void *(*fn_assembly_open)(void *, const char *);
typedef void *(*fn_get_image)(void *);
typedef void *(*fn_class_from_name)(void *, const char *, const char *);
typedef void *(*fn_method_from_name)(void *, const char *, int);
typedef void *(*fn_runtime_invoke)(void *, void *, void **, void **);
typedef void *(*fn_unbox)(void *);
typedef void *(*fn_to_string)(void *, void **);
typedef char *(*fn_string_to_utf8)(void *);

static void *image;

static void *sym(const char *name)
{
    void *p = dlsym(RTLD_DEFAULT, name);
    if (!p)
        fprintf(stderr, "shim: %s not found in the runtime\n", name);
    return p;
}

static void *load_image(void)
{
    if (!image) {
        Dl_info info;
        char path[4096];
        if (!dladdr((void *)load_image, &info) || !info.dli_fname)
            return NULL;
        strncpy(path, info.dli_fname, sizeof(path) - 32);
        path[sizeof(path) - 32] = 0;
        strcat(dirname(path), "/NativeStubs.dll");
        void *assembly = ((fn_assembly_open)sym("mono_domain_assembly_open"))(
            ((fn_domain_get)sym("mono_domain_get"))(), path);
        if (!assembly) {
            fprintf(stderr, "shim: cannot open %s\n", path);
            return NULL;
        }
        image = ((fn_get_image)sym("mono_assembly_get_image"))(assembly);
    }
    return image;
}

static int call(const char *cls, const char *name, int n, void **args)
{
    void *img = load_image();
    void *klass = img ? ((fn_class_from_name)sym("mono_class_from_name"))(img, "NativeStubs", cls) : NULL;
    void *method = klass ? ((fn_method_from_name)sym("mono_class_get_method_from_name"))(klass, name, n) : NULL;
    if (!method) {
        fprintf(stderr, "shim: no stand-in for %s.%s\n", cls, name);
        return 0;
    }
    void *exc = NULL;
    void *result = ((fn_runtime_invoke)sym("mono_runtime_invoke"))(method, NULL, args, &exc);
    if (exc) {
        void *text = ((fn_to_string)sym("mono_object_to_string"))(exc, NULL);
        fprintf(stderr, "shim: %s.%s threw %s\n", cls, name,
                text ? ((fn_string_to_utf8)sym("mono_string_to_utf8"))(text) : "");
        return 0;
    }
    return result ? *(int *)((fn_unbox)sym("mono_object_unbox"))(result) : 0;
}

typedef void *P;
typedef int I;
typedef unsigned U;
typedef unsigned char C;

#define DEF(ret, cls, name, n, params, ...) \
    __attribute__((visibility("default"))) ret name params { void *args_[] = { 0, __VA_ARGS__ }; return (ret)call(cls, #name, n, args_ + 1); }
#define DEFV(cls, name, n, params, ...) \
    __attribute__((visibility("default"))) void name params { void *args_[] = { 0, __VA_ARGS__ }; call(cls, #name, n, args_ + 1); }

/* kernel32 */
DEF(long, "Kernel32", WritePrivateProfileString, 4, (P a, P b, P c, P d), &a, &b, &c, &d)
DEF(int, "Kernel32", GetPrivateProfileString, 6, (P a, P b, P c, P d, I e, P f), &a, &b, &c, &d, &e, &f)
DEF(unsigned, "Kernel32", GetPrivateProfileInt, 4, (P a, P b, I c, P d), &a, &b, &c, &d)

/* IMailsec.dll */
DEF(int, "IMailsec", GetIMailHostEntry, 2, (P a, P b), &a, &b)
DEF(int, "IMailsec", SetIMailHostEntry, 1, (P a), &a)
DEF(int, "IMailsec", DeleteIMailHostEntry, 1, (P a), &a)
DEF(unsigned, "IMailsec", AuthorizedUser, 7, (P a, P b, P c, U d, P e, P f, P g), &a, &b, &c, &d, &e, &f, &g)
DEF(int, "IMailsec", LocateAliasedHost, 2, (P a, P b), &a, &b)
DEF(int, "IMailsec", TestActiveDirectory, 3, (P a, P b, P c), &a, &b, &c)
DEF(int, "IMailsec", ReturnLbxDomainNames, 2, (P a, I b), &a, &b)
DEF(int, "IMailsec", ReturnStrDomainNamesDelim, 3, (P a, P b, C c), &a, &b, &c)
DEF(int, "IMailsec", GetFirstIMailUserEntry, 4, (P a, P b, P c, P d), &a, &b, &c, &d)
DEF(int, "IMailsec", GetNextIMailUserEntry, 5, (P a, P b, I c, P d, P e), &a, &b, &c, &d, &e)
DEF(int, "IMailsec", GetIMailUserEntry, 3, (P a, P b, P c), &a, &b, &c)
DEF(int, "IMailsec", SetIMailUserEntry, 2, (P a, P b), &a, &b)
DEF(int, "IMailsec", DeleteIMailUserEntry, 2, (P a, P b), &a, &b)
DEF(int, "IMailsec", IMailUserExists, 2, (P a, P b), &a, &b)
DEF(int, "IMailsec", SetWebMsgOptions, 2, (P a, P b), &a, &b)
DEFV("IMailsec", SetLastLogin, 1, (P a), &a)
DEF(int, "IMailsec", IMailAliasExists, 2, (P a, P b), &a, &b)
DEF(int, "IMailsec", IMailListExists, 2, (P a, P b), &a, &b)
DEF(int, "IMailsec", SaveIMailRegKeys, 1, (P a), &a)
DEF(int, "IMailsec", RestoreIMailRegKeys, 1, (P a), &a)

/* mailbox.dll */
DEF(int, "Mailbox", Create, 1, (P a), &a)
DEF(int, "Mailbox", GetMailboxInfo, 2, (P a, P b), &a, &b)
DEF(unsigned, "Mailbox", AddMbxMessage, 2, (P a, P b), &a, &b)
DEF(int, "Mailbox", GetMessageInfo, 4, (P a, U b, P c, I d), &a, &b, &c, &d)
DEF(int, "Mailbox", GetMessageData, 5, (P a, U b, P c, I d, I e), &a, &b, &c, &d, &e)
DEF(int, "Mailbox", SetMessageFlags, 3, (P a, U b, U c), &a, &b, &c)
DEF(int, "Mailbox", MbxDeleteMessages, 3, (P a, P b, I c), &a, &b, &c)
DEF(int, "Mailbox", DeleteAllMsgs, 1, (P a), &a)
DEF(int, "Mailbox", MbxMoveMessages, 5, (P a, P b, P c, I d, I e), &a, &b, &c, &d, &e)
DEF(int, "Mailbox", MoveAllMbxMessages, 3, (P a, P b, I c), &a, &b, &c)
DEF(int, "Mailbox", MbxRename, 2, (P a, P b), &a, &b)
DEF(unsigned, "Mailbox", SearchStart, 1, (P a), &a)

/* IMailAPI_Helper.dll */
DEFV("IMailAPI_Helper", blcInit, 1, (P a), &a)
DEFV("IMailAPI_Helper", blcTerm, 1, (U a), &a)
DEFV("IMailAPI_Helper", blcInitDomain, 2, (U a, P b), &a, &b)
DEF(int, "IMailAPI_Helper", blcGetNextEntry, 3, (U a, P b, P c), &a, &b, &c)
DEFV("IMailAPI_Helper", blcAppend, 2, (U a, U b), &a, &b)
DEFV("IMailAPI_Helper", blcSave, 1, (U a), &a)
DEFV("IMailAPI_Helper", bleInit, 1, (P a), &a)
DEFV("IMailAPI_Helper", bleToggleDeleted, 1, (U a), &a)
DEFV("IMailAPI_Helper", bleSetIsMaster, 2, (U a, C b), &a, &b)
DEFV("IMailAPI_Helper", bleSetName, 2, (U a, P b), &a, &b)
DEFV("IMailAPI_Helper", bleSetDomainName, 2, (U a, P b), &a, &b)
DEFV("IMailAPI_Helper", bleSetCheckZone, 2, (U a, P b), &a, &b)
DEFV("IMailAPI_Helper", bleSetIsRejectImmediate, 2, (U a, C b), &a, &b)
DEFV("IMailAPI_Helper", bleSetIsEnabled, 2, (U a, C b), &a, &b)
DEFV("IMailAPI_Helper", bleSetIsTCPFirst, 2, (U a, C b), &a, &b)
DEFV("IMailAPI_Helper", bleSetType, 2, (U a, U b), &a, &b)
DEFV("IMailAPI_Helper", StartQueueRun, 0, (void))
DEFV("IMailAPI_Helper", ResetFromRegistry, 0, (void))
DEFV("IMailAPI_Helper", ClearCache, 0, (void))
DEFV("IMailAPI_Helper", ClearSkip, 0, (void))
DEFV("IMailAPI_Helper", SendNow, 1, (P a), &a)
DEFV("IMailAPI_Helper", InitLDAP3, 1, (P a), &a)
DEFV("IMailAPI_Helper", SyncLDAP3, 1, (P a), &a)

/* iaspam.dll */
DEF(int, "Iaspam", NotifyPhraseList, 1, (P a), &a)
DEF(int, "Iaspam", NotifyHtmlFeatures, 1, (P a), &a)
DEF(int, "Iaspam", NotifyUrlDomainBlackList, 1, (P a), &a)
