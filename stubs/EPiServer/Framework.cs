// Stand-in for the content platform's API: initialization modules, client resources and logging.
using EPiServer.Framework.Initialization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Compilation;

namespace EPiServer.Framework
{
    [AttributeUsage(AttributeTargets.Class)]
    public class InitializableModuleAttribute : Attribute
    {
    }

    public interface IInitializableModule
    {
        void Initialize(InitializationEngine context);
        void Uninitialize(InitializationEngine context);
    }
}

namespace EPiServer.Framework.Initialization
{
    /// <summary>
    /// Finds the [InitializableModule] types of the loaded assemblies and initializes each.
    /// </summary>
    public class InitializationEngine
    {
        /// <summary>
        /// In this stub, modules are created and initialized in the order their types are found,
        /// and Uninitialize is never called; the platform's engine instead orders modules by their
        /// declared module dependencies.
        /// </summary>
        public void Initialize()
        {
            foreach (var type in TypesWith<InitializableModuleAttribute>())
            {
                ((IInitializableModule)Activator.CreateInstance(type)).Initialize(this);
            }
        }

        public static IEnumerable<Type> TypesWith<TAttribute>() where TAttribute : Attribute
        {
            return LoadedTypes().Where(item => !item.IsAbstract && item.GetCustomAttributes(typeof(TAttribute), false).Any()).ToList();
        }

        private static readonly Lazy<List<Type>> _siteTypes = new Lazy<List<Type>>(
            () => BuildManager.GetReferencedAssemblies().Cast<Assembly>().SelectMany(LoadableTypes).ToList());

        /// <summary>
        /// The types of the site's assemblies in a site, read once as they stay the same for the
        /// application's life; else of the assemblies loaded so far.
        /// </summary>
        public static IEnumerable<Type> LoadedTypes()
        {
            return Data.Dynamic.Hosting.ApplicationPath != null
                ? _siteTypes.Value
                : AppDomain.CurrentDomain.GetAssemblies().Where(item => !item.IsDynamic).SelectMany(LoadableTypes);
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(item => item != null);
            }
        }
    }
}

namespace EPiServer.Framework.Web.Resources
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ClientResourceRegisterAttribute : Attribute
    {
    }

    public interface IClientResourceRegister
    {
        void RegisterResources(IRequiredClientResourceList requiredResources, HttpContextBase context);
    }

    public interface IRequiredClientResourceList
    {
        ClientResource RequireScript(string path, string name);
        ClientResource RequireScriptInline(string inlineContent);
    }

    public class ClientResource
    {
        public string Path { get; set; }
        public string Name { get; set; }
        public string InlineContent { get; set; }
        public bool IsAtHeader { get; private set; }

        public ClientResource AtHeader()
        {
            IsAtHeader = true;
            return this;
        }

        public string ToHtmlString()
        {
            return Path != null
                ? string.Format("<script src=\"{0}\"></script>", HttpUtility.HtmlAttributeEncode(Path))
                : string.Format("<script>{0}</script>", InlineContent);
        }
    }

    /// <summary>
    /// Keeps what was required, so that a page can write it out. A script is required once by its
    /// name: requiring a name again gives the script first required under it.
    /// </summary>
    public class RequiredClientResourceList : IRequiredClientResourceList
    {
        public List<ClientResource> Resources { get; } = new List<ClientResource>();

        public ClientResource RequireScript(string path, string name)
        {
            var resource = Resources.FirstOrDefault(item => item.Name == name);
            if (resource == null)
            {
                resource = new ClientResource { Path = path, Name = name };
                Resources.Add(resource);
            }
            return resource;
        }

        public ClientResource RequireScriptInline(string inlineContent)
        {
            var resource = new ClientResource { InlineContent = inlineContent };
            Resources.Add(resource);
            return resource;
        }

        /// <summary>
        /// The resources that every [ClientResourceRegister] type requires for the request.
        /// </summary>
        public static RequiredClientResourceList ForRequest(HttpContextBase context)
        {
            var list = new RequiredClientResourceList();
            foreach (var type in InitializationEngine.TypesWith<ClientResourceRegisterAttribute>())
            {
                ((IClientResourceRegister)Activator.CreateInstance(type)).RegisterResources(list, context);
            }
            return list;
        }
    }
}

namespace EPiServer.Logging
{
    public interface ILogger
    {
        void Error(string message);
    }

    public static class LogManager
    {
        /// <summary>
        /// In this stub, each call gives a new logger that only writes errors to
        /// System.Diagnostics.Trace, whatever logging the site configures; the platform's
        /// LogManager hands out loggers from its configured log provider.
        /// </summary>
        public static ILogger GetLogger()
        {
            return new TraceLogger();
        }

        private class TraceLogger : ILogger
        {
            public void Error(string message)
            {
                Trace.TraceError(message);
            }
        }
    }
}
