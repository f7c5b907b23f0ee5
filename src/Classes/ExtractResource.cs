using System.IO;
using System.Reflection;

namespace InstallWizard.Classes
{
    /// <summary>Reads the files embedded in the installer's assembly.</summary>
    public class ExtractResource
    {
        private readonly Assembly _assembly = Assembly.GetExecutingAssembly();

        /// <summary>The manifest resource name that ends with the given name, or null.</summary>
        public string GetResourceFullName(string name)
        {
            foreach (string fullName in _assembly.GetManifestResourceNames())
            {
                if (fullName.EndsWith(name))
                    return fullName;
            }
            return null;
        }

        public void ExtractAndSaveToFile(string name, string path)
        {
            using (Stream resource = _assembly.GetManifestResourceStream(GetResourceFullName(name)))
            using (FileStream file = File.Create(path))
            {
                resource.CopyTo(file);
            }
        }
    }
}
