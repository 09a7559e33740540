/*
 * Activates the plug-in on a local add-in site with trace output sent to the console, prints its
 * Automation object, then deactivates it and prints what remains, or none.
 */
using System;
using System.Diagnostics;
using Autodesk.iLogic.Plugin;
using Inventor;

namespace Example
{
    class Program
    {
        static void Main()
        {
            Trace.Listeners.Add(new ConsoleTraceListener());
            var plugin = new PluginServer();
            plugin.Activate(new AddInSite(), true);
            Console.WriteLine("Automation: " + plugin.Automation);
            plugin.Deactivate();
            Console.WriteLine("Automation after unloading: " + (plugin.Automation ?? "none"));
        }
    }
}
