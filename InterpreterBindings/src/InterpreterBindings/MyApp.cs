using System.Windows;
using InterpreterBindings;
using InterpreterControlWithPanels;

namespace SilverLightFSharp
{
    /// <summary>
    /// The application the Silverlight runtime creates. On start-up it shows the page, answers
    /// its Enter key and replays the saved definitions.
    /// </summary>
    public class MyApp : Application
    {
        public MyApp()
        {
            new EventAdapters.StartupEventAdapter(this).AddHandler(Application_Startup);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Page page = new Page();
            new EventAdapters.KeyUpEventAdapter(page).Add(new EventAdapters.EnterKeyHandler(page));
            SilverlightIO.LoadDefinitions();
            RootVisual = page;
        }
    }
}
