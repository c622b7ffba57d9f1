using System;

namespace Agilent.B1500.Library.ServiceInterface
{
    /// <summary>
    /// The base of a function module's code module.
    /// </summary>
    public class CodeModule
    {
    }

    /// <summary>
    /// The base of a function module's data module.
    /// </summary>
    public class DataModule
    {
    }

    /// <summary>
    /// The private profile of a function module.
    /// </summary>
    public class PrivateProfile
    {
    }

    /// <summary>
    /// Thrown when no module of a type is saved.
    /// </summary>
    public class ModuleNotFoundException : Exception
    {
        public ModuleNotFoundException(string message) : base(message)
        {
        }
    }
}
