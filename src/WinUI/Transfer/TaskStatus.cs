/*
 * Defines four task states with fixed values, Waiting = 0 through Failed = 3.
 */
namespace Normetro.Frame.WinUI.Transfer
{
    public enum TaskStatus
    {
        Waiting = 0,
        Running = 1,
        Success = 2,
        Failed = 3
    }
}
