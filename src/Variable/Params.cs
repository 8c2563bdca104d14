namespace RapidDict.Variable
{
    public struct Params
    {
        public const string DICTDIR = "dictionary\\";
        public const string TEXTDIR = "RapidTEXT\\";
        public const string HomeURL = "https://rapiddict.example/";
        public const string PurchaseURL = "https://rapiddict.example/purchase/";
        public const string DLURL = "https://rapiddict.example/download/";
        public const string DLUPDATE = "update.txt";
    }
}
