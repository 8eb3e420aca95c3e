using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using LotSpec.Common.Models;
using Xunit;
using ZENRERO.Revit.DeltaComparison.Models;
using ZENRERO.Revit.External_Event_Handlers;
using ZENRERO.Revit.PipelineAPI;
using RevitApplication = Autodesk.Revit.ApplicationServices.Application;

namespace ZENRERO.Revit.Tests
{
    /// <summary>
    /// The start: OnStartup's ribbon and pane, the buttons' availability, and what the multi-house
    /// and comparison-group commands store in the model.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void OnStartupRegistersButtonsRevitCanResolve()
        {
            UIControlledApplication uic = new UIControlledApplication();
            TestEnvironment.App.IsActive = false;
            Result result = TestEnvironment.App.OnStartup(uic);

            List<PushButton> buttons = uic.GetRibbonPanels().SelectMany(p => p.GetItems()).OfType<PushButton>().ToList();
            Assert.Equal(11, buttons.Count);
            foreach (PushButton button in buttons)
            {
                // As Revit does: load the assembly by path, find both classes by full name.
                Assembly assembly = Assembly.LoadFrom(button.AssemblyName);
                Type command = assembly.GetType(button.ClassName);
                Type availability = assembly.GetType(button.AvailabilityClassName);
                Assert.True(command != null && typeof(IExternalCommand).IsAssignableFrom(command), button.ClassName);
                Assert.True(availability != null && typeof(IExternalCommandAvailability).IsAssignableFrom(availability), button.AvailabilityClassName);
            }
            // Every command class of the add-in has a button (the window classes do not load here).
            Type[] types;
            try { types = typeof(App).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
            IEnumerable<string> commands = types.Where(t => typeof(IExternalCommand).IsAssignableFrom(t)).Select(t => t.FullName);
            Assert.Equal(commands.OrderBy(c => c), buttons.Select(b => b.ClassName).OrderBy(c => c));

            // WPF is missing here, so the Condition Browser page cannot be built: start-up fails
            // after the ribbon, no pane is registered and the add-in stays inactive.
            Assert.Equal(Result.Failed, result);
            Assert.False(TestEnvironment.App.IsActive);
            Assert.False(DockablePane.PaneExists(new DockablePaneId(new Guid("{23170DBA-ED61-4192-81DD-37BF9F3B30CE}"))));
        }
    }
}
