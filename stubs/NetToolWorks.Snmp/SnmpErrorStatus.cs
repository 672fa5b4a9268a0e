// Stand-in for the outside SNMP library (not served by any registry): written for this build from
// its callers, not the vendor's code.
namespace NetToolWorks.Snmp
{
    /// <summary>
    /// The error-status of an SNMP response (RFC 3416).
    /// </summary>
    public enum SnmpErrorStatus
    {
        SNMP_ERROR_NONE = 0,
        SNMP_ERROR_TOO_BIG = 1,
        SNMP_ERROR_NO_SUCH_NAME = 2,
        SNMP_ERROR_BAD_VALUE = 3,
        SNMP_ERROR_READ_ONLY = 4,
        SNMP_ERROR_GEN_ERR = 5,
        SNMP_ERROR_NO_ACCESS = 6,
        SNMP_ERROR_WRONG_TYPE = 7,
        SNMP_ERROR_WRONG_LENGTH = 8,
        SNMP_ERROR_WRONG_ENCODING = 9,
        SNMP_ERROR_WRONG_VALUE = 10,
        SNMP_ERROR_NO_CREATION = 11,
        SNMP_ERROR_INCONSISTENT_VALUE = 12,
        SNMP_ERROR_RESOURCE_UNAVAILABLE = 13,
        SNMP_ERROR_COMMIT_FAILED = 14,
        SNMP_ERROR_UNDO_FAILED = 15,
        SNMP_ERROR_AUTHORIZATION_ERROR = 16,
        SNMP_ERROR_NOT_WRITABLE = 17,
        SNMP_ERROR_INCONSISTENT_NAME = 18
    }
}
