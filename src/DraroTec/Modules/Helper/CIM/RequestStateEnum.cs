/*
 * Byte-sized request states; the zero default value means InProgress.
 */
namespace DraroTec.Modules.Helper.CIM
{
    public enum RequestStateEnum : byte
    {
        InProgress = 0,
        Completed,
        Failed
    }
}
