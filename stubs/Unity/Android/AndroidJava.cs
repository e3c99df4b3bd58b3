// Stand-in for UnityEngine's Android Java bridge: without GP_USER_ID there is no Java (constructing throws); with it, a VM whose calls answer default values (0 = Play services available).
using System;

namespace UnityEngine
{
    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message)
        {
        }
    }

    public class AndroidJavaObject
    {
        private readonly string _className;

        public AndroidJavaObject(string className)
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GP_USER_ID")))
            {
                throw new AndroidJavaException("No Java VM here: cannot find " + className);
            }
            _className = className;
        }

        /// <summary>
        /// Ignores its arguments, while Unity passes them to the named Java method and returns that
        /// method's result.
        /// </summary>
        public T Call<T>(string methodName, params object[] args)
        {
            return Answer<T>(methodName);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return Answer<T>(methodName);
        }

        public T GetStatic<T>(string fieldName)
        {
            return Answer<T>(fieldName);
        }

        private T Answer<T>(string member)
        {
            if (typeof(T) == typeof(AndroidJavaObject))
            {
                return (T)(object)new AndroidJavaObject(_className + "." + member);
            }
            return default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }

    public class AndroidJavaProxy
    {
        /// <summary>
        /// Does nothing here, while Unity's proxy implements the named Java interface.
        /// </summary>
        public AndroidJavaProxy(string javaInterface)
        {
        }
    }
}
