/*
 * Defines a read-only set of localized interface texts, each exposed as a string property, and the
 * EnumLanguage value naming that set, either English or Swedish. Warning 1591, about missing XML
 * doc comments, is restored before these types.
 */
#pragma warning restore 1591

namespace RevitPlugin.Language
{
    public interface ILanguage
    {
        EnumLanguage Name { get;}
        string xMLFileIsNotValid { get; }
        string xMLFileNotFound { get; }
        string xMLFileError { get; }
        string Language { get; }
        string Browse { get; }
        string Module { get; }
        string Properties { get; }
        string Insert { get; }
        string Cancel { get; }
        string Moduletype { get; }
        string ModuleName { get; }
        string Description { get; }
        string Value { get; }
        string Units { get; }
    }

    public enum EnumLanguage
    {
        English, Swedish
    }
}
