/*
 * Holds a photo stage's short and full description as public strings.
 */
namespace RalvoTo.Types
{
    public class StageDesc
    {
        public string shortDesc;
        public string fullDesc;
    }
}
