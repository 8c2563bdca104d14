/*
 * Fixed status labels for three activation states, written with spaces between their characters.
 */
namespace RapidDict.Variable
{
    public struct ActivateString
    {
        public const string ACK = "認 証 済";
        public const string DEACK = "未 認 証";
        public const string IGNORE = "無  効";
    }
}
