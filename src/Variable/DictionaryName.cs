namespace RapidDict.Variable
{
    /// <summary>
    /// 辞書名。(int)DicEnum で引く。
    /// </summary>
    public struct DictionaryName
    {
        public static readonly string[] DictName = { "EJDict", "英辞郎", "和英辞郎", "例辞郎", "略語郎", "類辞郎" };
    }
}
