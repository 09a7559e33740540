/*
 * Checks with xUnit that activating PluginServer on a local add-in site gives its iLogicCentral
 * silent parts for the addin, user input, settings and UI builder, and that deactivating clears
 * Automation. Each test loads a fresh plug-in through Load and probes one part: errors sent to
 * Trace, form queries without a UI, and the settings lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Autodesk.iLogic.Core.Security;
using Autodesk.iLogic.Core.UiBuilderStorage;
using Autodesk.iLogic.Interfaces;
using Autodesk.iLogic.Runtime;
using iLogic;
using Inventor;
using Xunit;

namespace Autodesk.iLogic.Plugin.Tests
{
    public class PluginServerTests
    {
        /// <summary>
        /// Each call gives a new plug-in; only static state such as EscKeyDetector.Enabled and
        /// Trace listeners carries between tests.
        /// </summary>
        static PluginServer Load()
        {
            var plugin = new PluginServer();
            plugin.Activate(new AddInSite(), true);
            return plugin;
        }

        [Fact]
        public void LoadJoinsTheSilentPartsToTheCentral()
        {
            var plugin = Load();
            var central = plugin.iLogicCentral;
            Assert.IsType<NullAddin>(central.Addin);
            Assert.IsType<NullUserInput>(central.UserInput);
            Assert.IsType<PluginSettings>(central.CommonSettings);
            Assert.IsType<NullUiBuilder>(central.UiBuilderGlue);
            // EscKeyDetector.Enabled starts true, so false here means activation switched it off.
            Assert.False(EscKeyDetector.Enabled);
            Assert.NotNull(plugin.Automation);
            // Automation hands out the central's own ExternalApi instance.
            Assert.Same(central.ExternalApi, plugin.Automation);
        }

        [Fact]
        public void UnloadLeavesNoAutomation()
        {
            var plugin = Load();
            plugin.Deactivate();
            Assert.Null(plugin.Automation);
        }

        [Fact]
        public void ErrorsGoSilentlyToTheTrace()
        {
            var addin = Load().iLogicCentral.Addin;
            var log = new StringWriter();
            var listener = new TextWriterTraceListener(log);
            // The listener is process-wide, so finally removes it even if a call throws.
            Trace.Listeners.Add(listener);
            try
            {
                addin.ShowException(new Exception("M1"), null, "T1");
                addin.ShowException(new Exception("M2"), "T2");
                addin.ShowCompileErrors("E3", "W3", "T3");
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            // Every title, message, error and warning must reach the trace; order is not checked.
            foreach (var text in new[] { "T1", "M1", "T2", "M2", "T3", "E3", "W3" })
            {
                Assert.Contains(text, log.ToString());
            }
            Assert.False(addin.ApproveUnsafeRuleItems(new RuleWithUnsafeItems()));
            // Setting it false has no effect: silent operation stays on.
            addin.iLogicSilentOperation = false;
            Assert.True(addin.iLogicSilentOperation);
        }

        [Fact]
        public void FormsAnswerWithoutAUi()
        {
            var doc = new Document();
            // Size and Color share one map; only sets holding the FormSpecification key count as
            // forms, so Notes is left out.
            var form = new Dictionary<string, string> { { UiAttributeStorage.FormAttribute, "" } };
            doc.AttributeSets["Size"] = form;
            doc.AttributeSets["Notes"] = new Dictionary<string, string> { { "Text", "" } };
            doc.AttributeSets["Color"] = form;
            var forms = Load().iLogicCentral.UiBuilderGlue.CreateFormObjectForRuleCode(doc, null);
            Assert.Equal(new[] { "Size", "Color" }, forms.FormNames);
            Assert.Empty(forms.GlobalFormNames);
            // A known form and a global name never stored both give the same answer, with no rule
            // run.
            foreach (var answer in new[] { forms.Show("Size"), forms.ShowGlobal("Shared") })
            {
                Assert.Equal(FormResult.iFormNoRulesRun, answer.Result);
                Assert.Equal(string.Empty, answer.RuleName);
            }
        }

        [Fact]
        public void SettingsReplaceTheirListsWhole()
        {
            var settings = Load().iLogicCentral.CommonSettings;
            Assert.True(settings.RulesOnEventsEnabled);
            Assert.Equal(ExternalRuleFinder.DefaultExtension, settings.ExternalRuleDefaultExtension);
            var changes = 0;
            settings.ExternalRuleDirsChanged += (sender, e) => changes++;
            settings.ExternalRuleDirs = new[] { "a", "b" };
            settings.ExternalRuleDirs = new[] { "c" };
            // Assigning the current list back still raises the event, so three sets count three.
            settings.ExternalRuleDirs = settings.ExternalRuleDirs;
            Assert.Equal(new[] { "c" }, settings.ExternalRuleDirs);
            Assert.Equal(3, changes);
            // Null reads back as an empty list and counts as a fourth change.
            settings.ExternalRuleDirs = null;
            Assert.Empty(settings.ExternalRuleDirs);
            Assert.Equal(4, changes);
            settings.ExternalRuleFilenames = new[] { "a", "b" };
            settings.ExternalRuleFilenames = new[] { "c" };
            settings.ExternalRuleFilenames = settings.ExternalRuleFilenames;
            Assert.Equal(new[] { "c" }, settings.ExternalRuleFilenames);
            // Filenames are replaced the same way, and null also reads back empty.
            settings.ExternalRuleFilenames = null;
            Assert.Empty(settings.ExternalRuleFilenames);
        }
    }
}
