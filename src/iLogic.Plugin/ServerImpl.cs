/*
 * Hosts the iLogic engine as an Inventor add-in server that runs without a user interface.
 * PluginServer.Activate builds an iLogicCentral from the site's InventorServer, then assigns
 * do-nothing implementations for the add-in, user input and UI builder, plus a PluginSettings
 * instance. Most of the Null types answer with no action, a fixed value or a Trace message, so
 * rules that would show dialogs or forms run unattended. Deactivate relies on the engine and
 * server reference that Activate sets, so Activate must come first; Automation then exposes the
 * engine's external API.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Autodesk.iLogic.Core;
using Autodesk.iLogic.Core.RuleProcessing;
using Autodesk.iLogic.Core.Security;
using Autodesk.iLogic.Core.UiBuilderStorage;
using Autodesk.iLogic.Interfaces;
using Autodesk.iLogic.Runtime;
using Autodesk.iLogic.UiBuilderCore.Storage;
using Inventor;

namespace Autodesk.iLogic.Plugin
{
    class NullAddin : iLogicAddin
    {
        internal NullAddin()
        {
            // Command state starts out invalid with a counter of -1; nothing in this class changes
            // either afterwards, though the public setters let callers do so.
            ActiveCommandIsValid = false;
            ActiveCommandValidCounter = -1;
        }

        /// <summary>
        /// Always reads true, and the setter discards the value, so turning silent mode off has no
        /// effect here.
        /// </summary>
        public bool iLogicSilentOperation { get { return true; } set { } }

        public void SaveSilentOperation()
        {
        }

        public void UpdateCommandStates()
        {
        }
        public bool ActiveCommandIsValid { get; set; }
        public int ActiveCommandValidCounter { get; set; }

        /// <summary>
        /// The line info is dropped; only the title and the exception message reach the trace
        /// output, not the stack trace.
        /// </summary>
        public void ShowException(Exception ex, RuntimeExceptionLineInfo lineInfo, string title)
        {
            ShowException(ex, title);
        }

        public void ShowException(Exception ex, string title)
        {
            Trace.WriteLine("Exception in iLogic: " + title);
            Trace.WriteLine(ex.Message);
        }

        public void ShowCompileErrors(string errors, string warnings, string title)
        {
            Trace.WriteLine(title);
            Trace.WriteLine(errors);
            Trace.WriteLine(warnings);
        }

        public void RulesBrowserUpdate(Document doc, bool outOfProcess)
        {
        }

        public void UiLauncherUpdate(Document doc, bool outOfProcess)
        {
        }

        /// <summary>
        /// Every rule with unsafe items is refused, and no prompt is shown.
        /// </summary>
        public bool ApproveUnsafeRuleItems(RuleWithUnsafeItems rule)
        {
            return false;
        }

        public void EntityNameBrowserUpdate(bool activateGeomTab = false, bool rebuild = false)
        {
        }

        /// <summary>
        /// No document migrator is provided, so callers receive null.
        /// </summary>
        public DocumentMigrator DocumentMigrator => null;
    }

    class NullUiBuilder : UiBuilderGlue
    {
        public void RenameParameter(Document doc, string oldName, string newName)
        {
        }

        /// <summary>
        /// The returned form object can list a document's form names but never opens a form.
        /// </summary>
        public IiLogicForm CreateFormObjectForRuleCode(Document doc, Application app)
        {
            return new NulliLogicForm(doc);
        }
    }

    class NulliLogicForm : IiLogicForm
    {
        Document document;

        internal NulliLogicForm(Document doc)
        {
            document = doc;
        }


        /// <summary>
        /// Form names are read from the document's attribute storage on each access, while global
        /// form names are always an empty list.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> FormNames => ((UiStorage)new UiAttributeStorage(document)).FormNames;

        public System.Collections.Generic.IEnumerable<string> GlobalFormNames => new System.Collections.Generic.List<string>();

        public bool EnablePositionAndSizeSaving { get; set; }

        public void Close(string formName)
        {
        }

        public void CloseAllForms()
        {
        }

        public void CloseGlobal(string formName)
        {
        }

        /// <summary>
        /// Both Show and ShowGlobal ignore Mode and report iFormNoRulesRun without opening
        /// anything.
        /// </summary>
        public FormReturnValue Show(string formName, FormMode Mode = FormMode.iFormModeless)
        {
            return new NullFormReturn(FormResult.iFormNoRulesRun);
        }

        public FormReturnValue ShowGlobal(string formName, FormMode Mode = FormMode.iFormModeless)
        {
            return new NullFormReturn(FormResult.iFormNoRulesRun);
        }
    }

    class NullFormReturn : FormReturnValue
    {
        public NullFormReturn(FormResult result)
        {
            Result = result;
        }

        public FormResult Result { get; }

        /// <summary>
        /// No rule is ever run from a form, so the rule name is always empty.
        /// </summary>
        public string RuleName => string.Empty;
    }


    /// <summary>
    /// Rule counting and command activation are ignored, and WithinUpdateDuringOpen is always
    /// false.
    /// </summary>
    class NullUserInput : UserInput
    {
        public void IncrementRulesRun()
        {
        }

        public void ActivateCommand()
        {
        }

        public void TerminateCommand()
        {
        }

        public bool WithinUpdateDuringOpen => false;
    }

    /// <summary>
    /// The fixed Guid gives this add-in server a stable COM class identity.
    /// </summary>
    [Guid("0D2B023E-E375-4bd0-9871-8D25465B7F3F")]
    public class PluginServer : ApplicationAddInServer
    {
        InventorServer m_inventorServer;
        internal iLogicCentral iLogicCentral { get; private set; }

        public PluginServer()
        {
        }

        public void Activate(ApplicationAddInSite addInSiteObject, bool firstTime)
        {
            Trace.WriteLine("iLogic Plugin: initializing...");
            // The server reference is kept so that Deactivate can release it.
            m_inventorServer = addInSiteObject.InventorServer;

            var addin = new NullAddin();
            iLogicCentral = new iLogicCentral(addin, m_inventorServer);
            iLogicCentral.UserInput = new NullUserInput();
            iLogicCentral.CommonSettings = new PluginSettings();
            iLogicCentral.UiBuilderGlue = new NullUiBuilder();

            EscKeyDetector.Enabled = false;
        }

        public void Deactivate()
        {
            // The engine shuts down before its COM server reference is released and cleared. The
            // full collection that follows, plus the wait for finalizers, lets wrappers that are
            // no longer reachable release their COM objects before the method returns.
            iLogicCentral.Deactivate();
            Marshal.ReleaseComObject(m_inventorServer);
            m_inventorServer = null;

            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        public void ExecuteCommand(int commandID)
        {
        }

        public object Automation
        {
            // Reading this before Activate throws, because iLogicCentral is still null then.
            get { return iLogicCentral.ExternalApi; }
        }
    }

    class PluginSettings : CommonSettings
    {
        internal PluginSettings()
        {
            // Rules on events start enabled, and the default rule extension comes from
            // ExternalRuleFinder.
            RulesOnEventsEnabled = true;
            ExternalRuleDefaultExtension = global::iLogic.ExternalRuleFinder.DefaultExtension;
        }

        public string AddinPath { get; set; }
        /// <summary>
        /// Excel is the default engine until a caller changes it.
        /// </summary>
        public ExcelEngine ExcelEngine { get; set; } = ExcelEngine.Excel;
        readonly System.Collections.Generic.List<string> externalRuleDirs = new System.Collections.Generic.List<string>();
        public System.Collections.Generic.IList<string> ExternalRuleDirs
        {
            get { return externalRuleDirs; }
            set
            {
                // The input is copied before Clear, so assigning the list its own getter result
                // keeps the entries; without the copy it would empty itself. A null value leaves
                // the list empty. The change event fires in every case, including null.
                value = value == null ? null : new System.Collections.Generic.List<string>(value);
                externalRuleDirs.Clear();
                if (value != null)
                {
                    foreach (string path in value)
                    {
                        externalRuleDirs.Add(path);
                    }
                }
                OnExternalRuleDirsChanged();
            }
        }

        public event EventHandler ExternalRuleDirsChanged;

        public void OnExternalRuleDirsChanged()
        {
            // Handlers run synchronously with this settings object as sender, and having no
            // handlers is allowed.
            ExternalRuleDirsChanged?.Invoke(this, EventArgs.Empty);
        }

        readonly System.Collections.Generic.List<string> externalRuleFilenames = new System.Collections.Generic.List<string>();
        public System.Collections.Generic.IList<string> ExternalRuleFilenames
        {
            get { return externalRuleFilenames; }
            set
            {
                // This uses the same copy-then-clear order as ExternalRuleDirs, but no change
                // event is raised, and null returns early with the list already emptied.
                value = value == null ? null : new System.Collections.Generic.List<string>(value);
                externalRuleFilenames.Clear();
                if (value == null) return;
                foreach (string filename in value)
                {
                    externalRuleFilenames.Add(filename);
                }
            }
        }

        public string ExternalRuleCurrentDir { get; set; }
        public string ExternalRuleDefaultExtension { get; set; }
        public bool RulesOnEventsEnabled { get; set; }
        public RulesOnEventsFilter RulesOnEventsFilter { get; set; }
        public bool RuleInspectionEnabled { get; set; }
    }
}
