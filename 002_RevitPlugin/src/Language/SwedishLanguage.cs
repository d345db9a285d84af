namespace RevitPlugin.Language
{
    /// <summary>
    /// Swedish texts of the form's labels, buttons and messages.
    /// </summary>
    class SwedishLanguage : ILanguage
    {
        /// <summary>
        /// Name is the enum value code can compare on. ToString below gives the text a user sees.
        /// </summary>
        public EnumLanguage Name { get { return EnumLanguage.Swedish; } }
        public string xMLFileIsNotValid { get { return "XML-filen är inte giltig."; } }
        public string xMLFileNotFound { get { return "Ingen XML-fil hittades i zip-filen."; } }
        public string xMLFileError { get { return "XML-filen är inte av version 1.1."; } }
        public string Language { get { return "Språk"; } }
        public string Browse { get { return "Bläddra"; } }
        public string Module { get { return "Modul"; } }
        public string Properties { get { return "Egenskaper"; } }
        public string Insert { get { return "Infoga"; } }
        public string Cancel { get { return "Avbryt"; } }
        public string Moduletype { get { return "Modultyp"; } }
        /// <summary>
        /// Same text as Module ("Modul"), but kept as a separate key, as in EnglishLanguage.
        /// </summary>
        public string ModuleName { get { return "Modul"; } }
        public string Description { get { return "Beskrivning"; } }
        public string Value { get { return "Värde"; } }
        public string Units { get { return "Enheter"; } }

        /// <summary>
        /// The language is named in Swedish itself, matching EnglishLanguage's "English". Name
        /// stays the value to compare on.
        /// </summary>
        public override string ToString()
        {
            return "Svenska";
        }
    }
}
