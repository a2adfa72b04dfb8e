/*
 * Integer error codes 1 through 17, held as constants in a struct and passed to IMailAppException,
 * as the anti-spam filters do with OpenDomainRegKeyErr when the domain key is null.
 */
namespace IMailAPI_NET
{
    /// <summary>
    /// Error code class.
    /// </summary>
    public struct ErrorCode
    {
        /// <summary>
        /// No code uses 0.
        /// </summary>
        public const int NoDomainInContext = 1;
        public const int OpenDomainRegKeyErr = 2;
        public const int ABMsgNotCurrentDomain = 3;
        public const int ABMsgPrimaryMsgSave = 4;
        public const int NoTopDir = 5;
        public const int ABMsgUseInvalid = 6;
        public const int NoPrefix = 7;
        public const int NoBase = 8;
        public const int AddFailed = 9;
        public const int OpenGlobalRegKeyErr = 10;
        public const int InvalidIPAddress = 11;
        public const int InvalidMask = 12;
        public const int InvalidSPFResult = 13;
        public const int NoStarEngineConfig = 14;
        public const int StarEngineConfigErr = 15;
        public const int InternalObjectErr = 16;
        public const int BlackListCheckerErr = 17;
    }

}
