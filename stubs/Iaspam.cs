// Stand-in for iaspam.dll: NotifyPhraseList, NotifyHtmlFeatures and NotifyUrlDomainBlackList tell
// the running anti-spam engine that a list changed. That engine is not on this machine, so these
// are plain stand-ins that answer true.
using System;

namespace NativeStubs
{
    public static class Iaspam
    {
        public static int NotifyPhraseList(IntPtr hostName) { return 1; }
        public static int NotifyHtmlFeatures(IntPtr hostName) { return 1; }
        public static int NotifyUrlDomainBlackList(IntPtr hostName) { return 1; }
    }
}
