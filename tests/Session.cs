using System;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZallaNix.Tests
{
    // A Revit session as the stand-in gives it, with a folder of the test's own as the user's profile and application data.
    public abstract class Session
    {
        protected readonly StringWriter output = new StringWriter();
        protected readonly UIApplication app = new UIApplication { ActiveUIDocument = new UIDocument { Document = new Document() } };
        protected readonly string home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        protected Session()
        {
            Console.SetOut(output);
            Answer("");
            Environment.SetEnvironmentVariable("USERPROFILE", home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        }

        // what the person answers the dialogs
        protected void Answer(string lines) { Console.SetIn(new StringReader(lines)); }

        protected Result Run(IExternalCommand command)
        {
            string message = "";
            return command.Execute(new ExternalCommandData { Application = app }, ref message, null);
        }
    }
}
