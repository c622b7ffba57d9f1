using System;

namespace Agilent.B1500.InterOpModels
{
    /// <summary>
    /// A <see cref="MarshalByRefObject"/> whose lease never ends.
    /// </summary>
    public class AutoMarshalByRefObject : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
