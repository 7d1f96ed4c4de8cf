using System;
using System.Windows.Input;
using InterpreterControlWithPanels;
using SilverLightFSharp;

namespace SilverlightHost
{
    /// <summary>
    /// Plays the Silverlight runtime for the interpreter widget: starts MyApp, then types each line
    /// of standard input into the page's input box, presses Enter and prints the lines that the
    /// page adds to its output list. --step ticks the step-by-step box first.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Page page = Start();
            page.chbStep.IsChecked = Array.IndexOf(args, "--step") >= 0;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                foreach (object added in Type(page, line))
                    Console.WriteLine(added);
            }
        }

        /// <summary>Creates and starts the application and returns its page.</summary>
        public static Page Start()
        {
            MyApp app = new MyApp();
            app.Start();
            return (Page)app.RootVisual;
        }

        /// <summary>Types a line, presses Enter and returns what the output list gained.</summary>
        public static object[] Type(Page page, string line)
        {
            int before = page.Output.Items.Count;
            page.InputBox.Text = line;
            page.RaiseKeyUp(Key.Enter);
            return page.Output.Items.GetRange(before, page.Output.Items.Count - before).ToArray();
        }
    }
}
