/*
 * Chooses the interface language and stores the choice in a file under the user's application
 * data. CurrentLanguage is resolved lazily on first read: ReadFile gets the stored number, and
 * English selects the first entry of AllLanguages while any other value selects the last.
 * setLanguageToFile only writes the enum value as an integer on one line. It does not change an
 * already resolved CurrentLanguage, which must be set separately.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RevitPlugin.Language
{
    class Helper
    {
        private static List<ILanguage> _AllLanguages;
        private static ILanguage _CurrentLanguage;
        internal static ILanguage CurrentLanguage
        {
            get
            {
                if (_CurrentLanguage == null)
                {
                    // This depends on AllLanguages order: English is added first and Swedish last,
                    // so First() and Last() map to them.
                    _CurrentLanguage = GetLanguageFromFile() == EnumLanguage.English ? AllLanguages.First() : AllLanguages.Last();
                }
                return _CurrentLanguage;
            }
            set
            {
                _CurrentLanguage = value;
            }
        }
        private static EnumLanguage GetLanguageFromFile()
        {
            return new Helper().ReadFile();
        }
        internal bool setLanguageToFile(EnumLanguage enumLanguage)
        {
            return WriteFile(enumLanguage);
        }
        internal static List<ILanguage> AllLanguages
        {
            get
            {
                if (_AllLanguages == null)
                {
                    _AllLanguages = new List<ILanguage>();
                    _AllLanguages.Add(new EnglishLanguage());
                    _AllLanguages.Add(new SwedishLanguage());
                }
                return _AllLanguages;
            }
        }
        private string FilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\IVRevitPlugin\lang.bin";
        private bool WriteFile(EnumLanguage enumLanguage)
        {
            TextWriter writer = null;
            try
            {
                if (!System.IO.Directory.Exists(Path.GetDirectoryName(FilePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                }

                // A StreamWriter without an append flag replaces the file, so only the latest
                // choice is stored.
                using (var sw = new StreamWriter(FilePath))
                {
                    writer = sw;
                    writer.WriteLine((int)enumLanguage);
                }
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
        }
        private EnumLanguage ReadFile()
        {
            TextReader tr = null;
            try
            {

                using (var sr = new StreamReader(FilePath))
                {
                    tr = sr;
                    // An empty file reads as null, which Convert.ToInt32 turns into 0. A missing
                    // file or non-numeric text throws and goes to the catch block.
                    return (EnumLanguage)Convert.ToInt32(tr.ReadLine());
                }
            }
            catch
            {
                // Any read failure defaults to Swedish.
                return EnumLanguage.Swedish;
            }
            finally
            {
                if (tr != null)
                    tr.Close();
            }
        }
    }
}
