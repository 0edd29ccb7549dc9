// Replacement for the CLI-UNO bridge's types that GOpenOffice uses (see Uno.cs).
namespace unoidl.com.sun.star.uno
{
    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }
    }

    public interface XComponentContext
    {
        lang.XMultiComponentFactory getServiceManager();
    }
}

namespace unoidl.com.sun.star.lang
{
    public interface XMultiComponentFactory
    {
        object createInstanceWithContext(string serviceName, uno.XComponentContext context);
    }

    public interface XMultiServiceFactory
    {
        object createInstance(string serviceName);
    }

    /// <summary>
    /// UNO's XComponent also has addEventListener and removeEventListener; this one has only
    /// dispose.
    /// </summary>
    public interface XComponent
    {
        void dispose();
    }
}

namespace unoidl.com.sun.star.connection
{
    public class NoConnectException : uno.Exception
    {
        public NoConnectException(string message) : base(message)
        {
        }
    }
}

namespace unoidl.com.sun.star.bridge
{
    public interface XUnoUrlResolver
    {
        object resolve(string url);
    }
}

namespace unoidl.com.sun.star.beans
{
    public class PropertyValue
    {
        public string Name;
        public global::uno.Any Value;
    }
}

namespace unoidl.com.sun.star.frame
{
    public interface XComponentLoader
    {
        lang.XComponent loadComponentFromURL(string url, string target, int searchFlags, beans.PropertyValue[] arguments);
    }

    public interface XStorable
    {
        void storeToURL(string url, beans.PropertyValue[] arguments);
    }
}
