/*
 * Send modes as int constants. Manual, 0, is the only one.
 */
namespace IxteRex.Types
{
    public static class SendType
    {
        public const int Manual = 0;
    }
}
