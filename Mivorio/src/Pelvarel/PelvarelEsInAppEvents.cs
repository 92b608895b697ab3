namespace Pelvarel
{
    /// <summary>
    /// In-app event and parameter names sent to AppsFlyer. PURCHASE and the parameter names are
    /// AppsFlyer's predefined ones; the chapter events are this game's own.
    /// </summary>
    public static class PelvarelEsInAppEvents
    {
        public static class EventName
        {
            public const string PURCHASE = "af_purchase";
            public const string CHAPTER_1 = "chapter_1";
            public const string CHAPTER_2 = "chapter_2";
            public const string CHAPTER_3 = "chapter_3";
            public const string CHAPTER_4 = "chapter_4";
            public const string CHAPTER_8 = "chapter_8";
        }

        public static class ParameterName
        {
            public const string REVENUE = "af_revenue";
            public const string CONTENT_ID = "af_content_id";
            public const string CURRENCY = "af_currency";
            public const string QUANTITY = "af_quantity";
            public const string RECEIPT_ID = "af_receipt_id";
        }
    }
}
