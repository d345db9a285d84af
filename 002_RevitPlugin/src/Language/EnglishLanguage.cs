namespace RevitPlugin.Language
{
    /// <summary>
    /// English texts of the form's labels, buttons and messages.
    /// </summary>
    class EnglishLanguage : ILanguage
    {
        /// <summary>
        /// Name is the enum value code can compare on. ToString below gives the text a user sees.
        /// </summary>
        public EnumLanguage Name { get { return EnumLanguage.English; } }
        public string xMLFileIsNotValid { get { return "The XML file is not valid."; } }
        public string xMLFileNotFound { get { return "No XML file found in the zip file."; } }
        public string xMLFileError { get { return "The XML file is not of version 1.1."; } }
        public string Language { get { return "Language"; } }
        public string Browse { get { return "Browse"; } }
        public string Module { get { return "Module"; } }
        public string Properties { get { return "Properties"; } }
        public string Insert { get { return "Insert"; } }
        public string Cancel { get { return "Cancel"; } }
        public string Moduletype { get { return "Module type"; } }
        /// <summary>
        /// Same text as Module, but kept as a separate key.
        /// </summary>
        public string ModuleName { get { return "Module"; } }
        public string Description { get { return "Description"; } }
        public string Value { get { return "Value"; } }
        public string Units { get { return "Units"; } }

        /// <summary>
        /// The language is named in its own tongue, just as SwedishLanguage returns "Svenska". Name
        /// stays the value to compare on.
        /// </summary>
        public override string ToString()
        {
            return "English";
        }
    }
}
