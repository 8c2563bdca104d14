/*
 * Enumerations shared across the app: dictionary identifiers whose numeric values serve as array
 * indexes, plus result codes for answers, connection outcomes and update checks, each using -1 for
 * its error or none value.
 */
namespace RapidDict.Variable
{
    /*
     * 辞書enum宣言
     * 
     */
    public enum DicEnum
    {
        Ejdict = 0,
        Eijiro = 1,
        Waeijiro = 2,
        Reijiro = 3,
        Ryakugoro = 4,
        RuiJiro = 5,
        All = 100,
        None = -1,
        Etc = 99
    }

    public enum Ans
    {
        ERR = -1,
        NAK = 0,
        ACK = 1,
        NON = 2,
    }

    /*
     * 結果ルーチン用enum宣言
     * 
     */
    public enum Con
    {
        ERR = -1,
        NON = 0,
        OK = 1,
        DISCON = 2,
    }

    public enum Require
    {
        Error = -1,
        NoNeed = 0,
        Required = 1,
        MajorVersionUp = 2,
    }
}
