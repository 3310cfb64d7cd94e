// Stand-in for the CyveTor client's plug-in contracts: the mark of a plug-in class and what the host tells a plug-in.
using System;

namespace Oblatix.CyveTor.Shared.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }
}

namespace Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager
{
    public class PluginContext
    {
        public string Spec { get; set; }
        public string ContentDir { get; set; }
        public string AssemblyDir { get; set; }
    }
}
