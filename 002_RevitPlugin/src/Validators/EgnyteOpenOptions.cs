/*
 * Keeps one shared set of open flags (detach, audit, create new local), which callers reach
 * through GetOpenOptions.
 */
namespace RevitPlugin.Validators
{
    class EgnyteOpenOptions
    {
        private bool createNewLocal;
        private bool audit;
        private bool detach;
        private static EgnyteOpenOptions openOptions;


        public bool Detach
        {
            get { return detach; }
            set { detach = value; }
        }

        public bool Audit
        {
            get { return audit; }
            set { audit = value; }
        }

        public bool CreateNewLocal
        {
            get { return createNewLocal; }
            set { createNewLocal = value; }
        }

        EgnyteOpenOptions() { }

        /// <summary>
        /// Creates the instance on first request, with all three flags false.
        /// </summary>
        public static EgnyteOpenOptions GetOpenOptions()
        {
            if (openOptions == null)
            {
                openOptions = new EgnyteOpenOptions();
            }
            return openOptions;
        }

        /// <summary>
        /// Drops the shared instance, so the next GetOpenOptions returns a fresh one with every
        /// flag false. References already handed out keep their old values.
        /// </summary>
        public static void Clear()
        {
            openOptions = null;
        }
    }
}
