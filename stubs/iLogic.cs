// Stand-in for iLogic's assemblies that ship with Inventor: only what the plug-in and its host use, no rule engine.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.iLogic.Core.RuleProcessing;
using Autodesk.iLogic.Core.Security;
using Autodesk.iLogic.Interfaces;
using Autodesk.iLogic.UiBuilderCore.Storage;
using Inventor;

namespace Autodesk.iLogic.Core
{
    public class iLogicCentral
    {
        public iLogicCentral(iLogicAddin addin, InventorServer inventorServer)
        {
            Addin = addin;
            ExternalApi = this;
        }

        public iLogicAddin Addin { get; }
        public UserInput UserInput { get; set; }
        public CommonSettings CommonSettings { get; set; }
        public UiBuilderGlue UiBuilderGlue { get; set; }
        public object ExternalApi { get; private set; }

        public void Deactivate()
        {
            ExternalApi = null;
        }
    }

    public interface iLogicAddin
    {
        bool iLogicSilentOperation { get; set; }
        void SaveSilentOperation();
        void UpdateCommandStates();
        bool ActiveCommandIsValid { get; set; }
        int ActiveCommandValidCounter { get; set; }
        void ShowException(Exception ex, RuntimeExceptionLineInfo lineInfo, string title);
        void ShowException(Exception ex, string title);
        void ShowCompileErrors(string errors, string warnings, string title);
        void RulesBrowserUpdate(Document doc, bool outOfProcess);
        void UiLauncherUpdate(Document doc, bool outOfProcess);
        bool ApproveUnsafeRuleItems(RuleWithUnsafeItems rule);
        void EntityNameBrowserUpdate(bool activateGeomTab = false, bool rebuild = false);
        DocumentMigrator DocumentMigrator { get; }
    }

    public interface UiBuilderGlue
    {
        void RenameParameter(Document doc, string oldName, string newName);
        IiLogicForm CreateFormObjectForRuleCode(Document doc, Application app);
    }

    public interface UserInput
    {
        void IncrementRulesRun();
        void ActivateCommand();
        void TerminateCommand();
        bool WithinUpdateDuringOpen { get; }
    }

    public interface CommonSettings
    {
        string AddinPath { get; set; }
        ExcelEngine ExcelEngine { get; set; }
        IList<string> ExternalRuleDirs { get; set; }
        event EventHandler ExternalRuleDirsChanged;
        void OnExternalRuleDirsChanged();
        IList<string> ExternalRuleFilenames { get; set; }
        string ExternalRuleCurrentDir { get; set; }
        string ExternalRuleDefaultExtension { get; set; }
        bool RulesOnEventsEnabled { get; set; }
        RulesOnEventsFilter RulesOnEventsFilter { get; set; }
        bool RuleInspectionEnabled { get; set; }
    }

    public enum ExcelEngine
    {
        Excel
    }

    public class DocumentMigrator
    {
    }
}

namespace Autodesk.iLogic.Core.RuleProcessing
{
    public class RuntimeExceptionLineInfo
    {
    }

    public class RulesOnEventsFilter
    {
    }
}

namespace Autodesk.iLogic.Core.Security
{
    public class RuleWithUnsafeItems
    {
    }
}

namespace Autodesk.iLogic.Core.UiBuilderStorage
{
    public class UiAttributeStorage : UiStorage
    {
        public const string FormAttribute = "FormSpecification";
        readonly Document document;

        public UiAttributeStorage(Document doc)
        {
            document = doc;
        }

        public IEnumerable<string> FormNames => document.AttributeSets.Where(set => set.Value.ContainsKey(FormAttribute)).Select(set => set.Key);
    }
}

namespace Autodesk.iLogic.UiBuilderCore.Storage
{
    public interface UiStorage
    {
        IEnumerable<string> FormNames { get; }
    }
}

namespace Autodesk.iLogic.Interfaces
{
    public interface IiLogicForm
    {
        IEnumerable<string> FormNames { get; }
        IEnumerable<string> GlobalFormNames { get; }
        bool EnablePositionAndSizeSaving { get; set; }
        void Close(string formName);
        void CloseAllForms();
        void CloseGlobal(string formName);
        FormReturnValue Show(string formName, FormMode Mode = FormMode.iFormModeless);
        FormReturnValue ShowGlobal(string formName, FormMode Mode = FormMode.iFormModeless);
    }

    public interface FormReturnValue
    {
        FormResult Result { get; }
        string RuleName { get; }
    }

    public enum FormMode
    {
        iFormModeless
    }

    public enum FormResult
    {
        iFormNoRulesRun
    }
}

namespace Autodesk.iLogic.Runtime
{
    public static class EscKeyDetector
    {
        public static bool Enabled { get; set; } = true;
    }
}

namespace iLogic
{
    public static class ExternalRuleFinder
    {
        public const string DefaultExtension = ".iLogicVb";
    }
}
