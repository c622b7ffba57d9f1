using System;
using System.IO;
using System.Xml.Serialization;
using Agilent.B1500.Library.ServiceInterface;

namespace Agilent.B1500.Library
{
    /// <summary>
    /// A module of settings that the host keeps between sessions, saved as XML in <see cref="Folder"/>.
    /// </summary>
    public class FunctionModule
    {
        /// <summary>
        /// The folder the modules are saved in.
        /// </summary>
        public static string Folder { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Agilent", "B1500", "FunctionModules");

        /// <summary>
        /// Loads the saved module of <paramref name="type"/>.
        /// </summary>
        /// <exception cref="ModuleNotFoundException">No module of that type is saved.</exception>
        public static object CreateDefaultModuleInstance(Type type)
        {
            string path = PathOf(type);
            if (!File.Exists(path))
                throw new ModuleNotFoundException(type.FullName);
            using (Stream stream = File.OpenRead(path))
                return new XmlSerializer(type).Deserialize(stream);
        }

        /// <summary>
        /// Saves this module, replacing the one saved before.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(Folder);
            using (Stream stream = File.Create(PathOf(GetType())))
                new XmlSerializer(GetType()).Serialize(stream, this);
        }

        private static string PathOf(Type type)
        {
            return Path.Combine(Folder, type.FullName + ".xml");
        }
    }
}
