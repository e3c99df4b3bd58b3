using UnityEngine;

namespace Google.Developers
{
    /// <summary> 
    /// A base class for defining a C# interface implementation for a Java interface.
    /// </summary>
    public abstract class JavaInterfaceProxy : AndroidJavaProxy
    {
        /// <summary>
        /// interfaceName is the fully qualified name of the Java interface that this proxy
        /// implements.
        /// </summary>
        public JavaInterfaceProxy(string interfaceName) : base(interfaceName) { }
    }
}
