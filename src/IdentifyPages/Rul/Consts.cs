namespace IdentifyPages.Rul
{
    /// <summary>
    /// Constants shared by the ruleset and its settings.
    /// </summary>
    internal static class Consts
    {
        /// <summary>
        /// The setting names of DCO maps 1 to 3, in rule-ID order.
        /// </summary>
        internal static readonly string[] DCOMAP_SETTINGS = { "Adv_DCOMap_Batch_Open", "Adv_DCOMap_Page_Open", "Adv_DCOMap_Batch_Close" };

        /// <summary>
        /// The content classification language keys, in the order of the ccLangCmbOptions resource.
        /// </summary>
        internal static readonly string[] LIST_CONTENT_CLASSIFICATION_LANGUAGES = { "Arabic", "ChineseSimplified", "ChineseTraditional",
            "Cyrillic", "English", "French", "German", "Italian", "Japanese", "Korean", "Portuguese", "Russian", "Spanish" };
    }
}
