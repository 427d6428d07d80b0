/*
 * Defines the audit-log category written by the IP redirect API controller's log entries.
 */
namespace Lanravia.PermissionsLogType
{
    public enum IPRedirectListLogType
    {
        IPRedirectListList = 3,
    }
}
