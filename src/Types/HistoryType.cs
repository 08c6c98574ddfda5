/*
 * Two history states with fixed numbers: Unsent is 0 and History is 1.
 */
namespace IxteRex.Types
{
    public enum HistoryType
    {
        Unsent = 0,
        History = 1
    }
}
