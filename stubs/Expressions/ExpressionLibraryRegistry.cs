// Stand-in for the report expression engine's registry of function libraries, kept in a plain text file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;

namespace Sage.Expressions
{
    public class ExpressionLibraryRegistration
    {
        public string Filename { get; set; }
        public Type Type { get; set; }
    }

    public class ExpressionLibraryRegistry
    {
        // Names the registry file; unset, it lies under the user's local application data.
        public const string FileVariable = "EXPRESSION_LIBRARY_REGISTRY";

        private readonly string _file;

        private ExpressionLibraryRegistry(string file)
        {
            _file = file;
        }

        public static ExpressionLibraryRegistry Current
        {
            get
            {
                string file = Environment.GetEnvironmentVariable(FileVariable);
                if (string.IsNullOrEmpty(file))
                {
                    string dir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    if (string.IsNullOrEmpty(dir))
                        dir = Path.GetTempPath();
                    file = Path.Combine(dir, "ExpressionLibraries", "registry.txt");
                }
                return new ExpressionLibraryRegistry(file);
            }
        }

        public IList<ExpressionLibraryRegistration> Registered
        {
            get
            {
                return ReadFilenames().Select(f => new ExpressionLibraryRegistration { Filename = f, Type = LoadLibraryType(f) }).ToList();
            }
        }

        public void Register(string path)
        {
            List<string> names = ReadFilenames();
            string full = Path.GetFullPath(path);
            if (!names.Contains(full))
            {
                names.Add(full);
                WriteFilenames(names);
            }
        }

        public void Unregister(string filename)
        {
            List<string> names = ReadFilenames();
            if (names.RemoveAll(n => n == filename) > 0)
                WriteFilenames(names);
        }

        private List<string> ReadFilenames()
        {
            if (!File.Exists(_file))
                return new List<string>();
            return File.ReadAllLines(_file).Where(l => l.Length > 0).ToList();
        }

        private void WriteFilenames(List<string> names)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_file)));
            File.WriteAllLines(_file, names);
        }

        // The first function library type in the file: from the assembly already loaded from that path,
        // else from the file loaded in a context of its own. Null when the file is gone or won't load.
        private static Type LoadLibraryType(string filename)
        {
            if (!File.Exists(filename))
                return null;
            try
            {
                Assembly assembly = AppDomain.CurrentDomain.GetAssemblies()
                    .FirstOrDefault(a => !a.IsDynamic && a.Location == filename);
                if (assembly == null)
                    assembly = new AssemblyLoadContext(filename).LoadFromAssemblyPath(filename);
                return assembly.GetTypes().FirstOrDefault(t => t.IsDefined(typeof(FunctionLibraryAttribute), false));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
