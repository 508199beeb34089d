/*
 * Tests startup behaviour: which ribbon panels show for a theme and document state, a command
 * whose work throws, and the thread exception handler, which reports, closes the shown form and
 * logs to analytics in the profile folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using Xunit;

namespace ZallaNix.Tests
{
    public class StartTests : Session
    {
        [Fact]
        public void RibbonShowsThePanelsOfTheThemeThatHoldItemsForTheDocument()
        {
            // Two themes times three marks gives six panels in order: light plain, family and
            // help, then dark plain, family and help.
            Func<RibbonItem, RibbonItem>[] marks = { i => i, DMRibbon.MarkFamily, DMRibbon.MarkHelp };
            RibbonPanel[] panels = new[] { "-light", "-dark" }.SelectMany(theme => marks.Select(mark =>
            {
                RibbonPanel panel = DMRibbon.CreatePanel(new UIControlledApplication(), "Test", theme);
                mark(panel.AddItem(new PushButtonData("", "", "", "")));
                return panel;
            })).ToArray();
            // With the dark theme and false, only the dark plain and help panels show.
            DMRibbon.ApplyVisibility("Test", "-dark", false);
            Assert.Equal(new[] { false, false, false, true, false, true }, panels.Select(p => p.Visible));
            // With the light theme and true, the light family and help panels show, and the plain
            // one is hidden.
            DMRibbon.ApplyVisibility("Test", "-light", true);
            Assert.Equal(new[] { false, true, true, false, false, false }, panels.Select(p => p.Visible));
            UIThemeManager.CurrentTheme = UITheme.Dark; // switched on the start screen, with no document open
            // The private theme handler is called by reflection with no open document and gives
            // the same result as the dark theme with false.
            typeof(Main).GetMethod("application_ThemeChanged", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new Main(), new object[] { new UIApplication(), new Autodesk.Revit.UI.Events.ThemeChangedEventArgs() });
            Assert.Equal(new[] { false, false, false, true, false, true }, panels.Select(p => p.Visible));
        }

        class Failing : DMCommand
        {
            protected override Result Run(UIApplication app) => throw new Exception("the pipe run is open");
        }

        [Fact]
        public void ACommandWhoseWorkThrowsFailsAndShowsTheError()
        {
            // The base command turns the thrown exception into Result.Failed and writes its
            // message to the captured output.
            Assert.Equal(Result.Failed, Run(new Failing()));
            Assert.Contains("the pipe run is open", output.ToString());
        }

        [Fact]
        public void ThreadExceptionReportsItAndClosesTheShownForm()
        {
            (DMThread.currentForm = new Form()).Show();
            DMThread.Exception(null, new ThreadExceptionEventArgs(new Exception("the dialog broke")));
            Assert.Contains("the dialog broke", output.ToString());
            Assert.True(DMThread.currentForm.IsDisposed);

            (DMThread.currentForm = new Form()).Show();
            // Null event arguments are reported as Exception is null, and after Flush the
            // analytics log in the profile folder holds thread_exception_args_null.
            DMThread.Exception(null, null);
            DMThread.currentForm = null;
            Assert.Contains("Exception is null", output.ToString());
            DMAnalytics.Flush();
            Assert.Contains("thread_exception_args_null", File.ReadAllText(Path.Combine(home, "AquaBIM", "analytics.log")));
        }
    }
}
