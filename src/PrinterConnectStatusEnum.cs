/*
 * Declares printer connection settings, link status and display status. Each type's default value
 * is its first member: UNKNOWN, NOCONNECTION and PRINTING.
 */
namespace BrivaVo.Common
{
    public enum PrinterConnectSettingsEnum
    {
        UNKNOWN,
        REGISTERED,
        VIEWONLY,
        IGNORE,
        UNREGISTERED,
        UNSUPPORTED,
        LOADING,
    }

    public enum PrinterConnectStatusEnum
    {
        NOCONNECTION,
        INITIALIZED,
        CONNECTED,
        DISCONNECTED,
    }

    public enum PrinterDisplayStatusEnum
    {
        PRINTING,
        CUTTING,
        MAINTENANCE,
        ERROR,
        STANDBY,
        SUBPOWEROFF,
        UNKNOWN,
    }
}
