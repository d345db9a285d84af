using System;
using System.IO;
using System.Reflection;

namespace RevitPlugin.Utility
{
    /// <summary>
    /// Resolves the add-in's dependencies from its own folder, which the host does not search.
    /// </summary>
    internal class AssemblyLoader
    {
        private readonly string _directory;

        public AssemblyLoader(string directory)
        {
            _directory = directory;
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
        }

        private Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            string path = Path.Combine(_directory, new AssemblyName(args.Name).Name + ".dll");
            return File.Exists(path) ? Assembly.LoadFrom(path) : null;
        }
    }
}
