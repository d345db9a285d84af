/*
 * Keeps one shared set of Revit save settings: how many backups to keep, whether to compact, and
 * which worksets open by default.
 */
using Autodesk.Revit.DB;

namespace RevitPlugin.Validators
{
    class EgnyteSaveOptions
    {
        static EgnyteSaveOptions options;

        public int MaxBackup { get; set; }

        public bool Compact { get; set; }

        public SimpleWorksetConfiguration OpenWorksetsDefault { get; set; }

        /// <summary>
        /// The defaults are 20 backups, no compaction and all worksets open.
        /// </summary>
        private EgnyteSaveOptions()
        {
            MaxBackup = 20;
            Compact = false;
            OpenWorksetsDefault = SimpleWorksetConfiguration.AllWorksets;
        }

        public static EgnyteSaveOptions GetEgnyteSaveOptions()
        {
            if(options == null)
            {
                options = new EgnyteSaveOptions();
            }
            return options;
        }

        /// <summary>
        /// Although this is an instance method, it clears the shared static, so the next
        /// GetEgnyteSaveOptions rebuilds the defaults.
        /// </summary>
        public void Clear()
        {
            if (options != null)
            {
                options = null;
            }
        }
    }
}
