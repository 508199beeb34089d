/*
 * Gives each test a fresh session: a new document made active in a UI application, console output
 * captured in a StringWriter, empty console input, and a new temporary folder set as profile and
 * config home.
 */
using System;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ZallaNix.Tests
{
    // A Revit session in the stand-in: dialogs print to output and read Answer's lines; home is the profile and application data.
    public abstract class Session
    {
        protected readonly StringWriter output = new StringWriter();
        protected readonly Document doc = new Document();
        protected readonly UIApplication app = new UIApplication();
        protected readonly string home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        protected Session()
        {
            app.ActiveUIDocument = new UIDocument { Document = doc };
            Console.SetOut(output);
            // Empty input means any prompt reads end of input unless a test calls Answer.
            Answer("");
            Environment.SetEnvironmentVariable("USERPROFILE", home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        }

        protected void Answer(string lines) => Console.SetIn(new StringReader(lines));

        protected Result Run(IExternalCommand command)
        {
            string message = "";
            // The command gets an empty message and a null element set.
            return command.Execute(new ExternalCommandData { Application = app }, ref message, null);
        }
    }
}
