// Stand-in for the host client's plug-in loading types.
namespace Oblatix.CyveTor.Shared.Plugins
{
    /// <summary>Marks a class that the host creates once its plug-in's services are configured.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }
}

namespace Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager
{
    public class PluginContext
    {
        public PluginContext(string assemblyDir, string contentDir, string spec)
        {
            AssemblyDir = assemblyDir;
            ContentDir = contentDir;
            Spec = spec;
        }

        /// <summary>The folder the plug-in's assembly was loaded from.</summary>
        public string AssemblyDir { get; }

        /// <summary>The plug-in's data folder.</summary>
        public string ContentDir { get; }

        /// <summary>The plug-in's name.</summary>
        public string Spec { get; }
    }
}
