namespace RapidDict.Variable
{
    /// <summary>
    /// ライセンスサーバーとやり取りする文字列
    /// </summary>
    public struct Slm
    {
        public const string CHECK = "slm_check";
        public const string ACTIVATE = "slm_activate";
        public const string DEACTIVATE = "slm_deactivate";
        public const string C_RESULT = "\"result\"";
        public const string C_STATUS = "\"status\"";
        public const string C_DOMAIN = "\"registered_domain\"";
        public const string R_SUCCESS = "success";
        public const string R_ERROR = "error";
        public const string R_ACTIVE = "active";
        public const string R_BLOCKED = "blocked";
        public const string R_EXPIRED = "expired";
        public const string R_PENDING = "pending";
    }
}
