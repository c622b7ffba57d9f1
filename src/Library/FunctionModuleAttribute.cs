using System;

namespace Agilent.B1500.Library
{
    /// <summary>
    /// Records the code module, data module and private profile of a function module.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class FunctionModuleAttribute : Attribute
    {
        public FunctionModuleAttribute(Type codeModule, Type dataModule, Type privateProfile)
        {
            CodeModule = codeModule;
            DataModule = dataModule;
            PrivateProfile = privateProfile;
        }

        public Type CodeModule { get; private set; }

        public Type DataModule { get; private set; }

        public Type PrivateProfile { get; private set; }

        /// <summary>
        /// Whether the host tracks modifications of the module.
        /// </summary>
        public bool ModificationControl { get; set; }
    }
}
