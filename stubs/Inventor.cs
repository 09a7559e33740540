// Stand-in for Inventor Server and its interop assembly: only what the iLogic plug-in and its host use, no Inventor.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Inventor
{
    public interface ApplicationAddInServer
    {
        void Activate(ApplicationAddInSite addInSiteObject, bool firstTime);
        void Deactivate();
        void ExecuteCommand(int commandID);
        object Automation { get; }
    }

    public interface ApplicationAddInSite
    {
        InventorServer InventorServer { get; }
    }

    [ComImport, Guid("79B50551-034D-44DB-B2FD-B79F3FA49410")]
    public interface InventorServer
    {
    }

    public interface Application
    {
    }

    public class Document
    {
        /// <summary>
        /// Inventor's AttributeSets is a collection of AttributeSet objects; here it is a plain
        /// dictionary of named string maps.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> AttributeSets { get; } = new Dictionary<string, Dictionary<string, string>>();
    }

    public class AddInSite : ApplicationAddInSite
    {
        public InventorServer InventorServer { get; } = (InventorServer)Marshal.GetTypedObjectForIUnknown(Marshal.GetIUnknownForObject(new Server()), typeof(ServerObject));

        class Server : InventorServer
        {
        }

        [ComImport, Guid("09B65C12-3F00-40C0-ABEE-77FE51EE6D18")]
        class ServerObject
        {
        }
    }
}
