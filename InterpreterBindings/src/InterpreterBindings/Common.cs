/*
 * Connects a Silverlight application and page to an F# interpreter through F# event and function
 * types. Adapter classes expose the application's Startup event and the page's KeyUp event as F#
 * IEvent values. Invoker objects wrap F# functions so that their Invoke method matches the .NET
 * handler signature. EnterKeyHandler is meant to be added to KeyUp: it runs the input text through
 * a normal or step evaluator, writes each result line to the output list, then saves all
 * interpreter definitions to isolated storage. LoadDefinitions replays that stored file through
 * the interpreter.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Input;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;

namespace InterpreterBindings
{
    internal static class EventAdapters
    {
        internal sealed class StartupEventAdapter : IEvent<StartupEventHandler, StartupEventArgs>
        {
            public SilverLightFSharp.MyApp eventTarget;

            public StartupEventAdapter(SilverLightFSharp.MyApp eventTarget)
            {
                this.eventTarget = eventTarget;
            }

            public void AddHandler(StartupEventHandler e)
            {
                eventTarget.Startup += e;
            }

            public void RemoveHandler(StartupEventHandler e)
            {
                eventTarget.Startup -= e;
            }

            /// <summary>
            /// Wraps the F# function in a new StartupHandlerInvoker delegate, which is never handed
            /// back to the caller, so a function added this way cannot later be detached through
            /// RemoveHandler.
            /// </summary>
            public void Add(FastFunc<StartupEventArgs, Unit> e)
            {
                eventTarget.Startup += new StartupEventHandler(new StartupHandlerInvoker(e).Invoke);
            }
        }

        internal sealed class StartupHandlerInvoker
        {
            public FastFunc<StartupEventArgs, Unit> eventDelegate;

            public StartupHandlerInvoker(FastFunc<StartupEventArgs, Unit> eventDelegate)
            {
                this.eventDelegate = eventDelegate;
            }

            /// <summary>
            /// The sender is dropped; only the event args reach the F# function.
            /// </summary>
            internal void Invoke(object sender, StartupEventArgs e)
            {
                eventDelegate.Invoke(e);
            }
        }

        internal sealed class KeyUpEventAdapter : IEvent<KeyEventHandler, KeyEventArgs>
        {
            public InterpreterControlWithPanels.Page eventTarget;

            public KeyUpEventAdapter(InterpreterControlWithPanels.Page eventTarget)
            {
                this.eventTarget = eventTarget;
            }

            public void AddHandler(KeyEventHandler e)
            {
                eventTarget.KeyUp += e;
            }

            public void RemoveHandler(KeyEventHandler e)
            {
                eventTarget.KeyUp -= e;
            }

            /// <summary>
            /// Works like the Startup adapter's Add: each call attaches a fresh wrapper delegate
            /// that RemoveHandler cannot reach.
            /// </summary>
            public void Add(FastFunc<KeyEventArgs, Unit> e)
            {
                eventTarget.KeyUp += new KeyEventHandler(new KeyUpHandlerInvoker(e).Invoke);
            }
        }

        internal sealed class KeyUpHandlerInvoker
        {
            public FastFunc<KeyEventArgs, Unit> eventDelegate;

            public KeyUpHandlerInvoker(FastFunc<KeyEventArgs, Unit> eventDelegate)
            {
                this.eventDelegate = eventDelegate;
            }

            internal void Invoke(object sender, KeyEventArgs e)
            {
                eventDelegate.Invoke(e);
            }
        }

        internal class EnterKeyHandler : FastFunc<KeyEventArgs, Unit>
        {
            public InterpreterControlWithPanels.Page editors;

            public EnterKeyHandler(InterpreterControlWithPanels.Page editors)
            {
                this.editors = editors;
            }

            /// <summary>
            /// Returns null, which is how the F# unit value is represented; keys other than Enter
            /// do nothing.
            /// </summary>
            public override Unit Invoke(KeyEventArgs args)
            {
                try
                {
                    if (args.Key == Key.Enter)
                    {
                        // The raw input is echoed to the output before it is evaluated.
                        editors.Output.Items.Add(editors.InputBox.Text);
                        FastFunc<string, string> evaluate;
                        // The evaluator is chosen anew on each Enter. If the checkbox is
                        // indeterminate, IsChecked has no value, so reading Value throws and the
                        // catch below reports the error.
                        if (editors.chbStep.IsChecked.Value)
                        {
                            evaluate = new StepInterpreterEvaluator();
                        }
                        else
                        {
                            evaluate = new InterpreterEvaluator();
                        }
                        // Every '#' is removed and a newline is appended, so the input "f # 1" is
                        // evaluated as "f  1\n".
                        string result = evaluate.Invoke(editors.InputBox.Text.Replace("#", string.Empty) + "\n");
                        // The result is split on "##" and empty pieces are dropped, so "x##y####"
                        // yields the two lines "x" and "y".
                        string[] lines = result.Split(new string[] { "##" }, StringSplitOptions.RemoveEmptyEntries);
                        ArrayModule.iter<string>(new OutputLineWriter(editors), lines);
                        // After each successful evaluation the whole definitions file is
                        // rewritten.
                        SilverLightFSharp.SilverlightIO.SaveDefinitions();
                        editors.InputBox.Text = string.Empty;
                    }
                }
                catch (Exception)
                {
                    // Any exception from evaluation, output or saving produces this one fixed
                    // message. The input box is not cleared in that case, so its text stays for
                    // editing.
                    editors.Output.Items.Add("Синтаксическая ошибка");
                }
                return null;
            }
        }

        internal class OutputLineWriter : FastFunc<string, Unit>
        {
            public InterpreterControlWithPanels.Page editors;

            public OutputLineWriter(InterpreterControlWithPanels.Page editors)
            {
                this.editors = editors;
            }

            public override Unit Invoke(string s)
            {
                editors.Output.Items.Add(s);
                return null;
            }
        }

        internal class InterpreterEvaluator : FastFunc<string, string>
        {
            public override string Invoke(string e)
            {
                return Fp.FpInterperter.exe(e);
            }
        }

        internal class StepInterpreterEvaluator : FastFunc<string, string>
        {
            public override string Invoke(string e)
            {
                return Fp.FpInterperter.exe_step(e);
            }
        }
    }
}

namespace SilverLightFSharp
{
    public static class SilverlightIO
    {
        /// <summary>
        /// FileMode.Create truncates any existing file, so it holds only the current definitions,
        /// one per line.
        /// </summary>
        public static void SaveDefinitions()
        {
            using (IsolatedStorageFile f = IsolatedStorageFile.GetUserStoreForApplication())
            using (IsolatedStorageFileStream os = new IsolatedStorageFileStream("fp.def", FileMode.Create, f))
            using (StreamWriter sw = new StreamWriter(os))
            {
                foreach (var pair in Fp.FpCore.Definitions)
                {
                    // Each line is written as "Def name = text", which is the form LoadDefinitions
                    // passes back to the interpreter.
                    sw.Write(string.Format("Def {0} = {1}\n", pair.Key, Fp.FpCore.string_of_fct(pair.Value)));
                }
                sw.Flush();
                sw.Close();
                os.Close();
            }
        }

        public static void LoadDefinitions()
        {
            using (IsolatedStorageFile f = IsolatedStorageFile.GetUserStoreForApplication())
            using (IsolatedStorageFileStream os = new IsolatedStorageFileStream("fp.def", FileMode.OpenOrCreate, f))
            using (StreamReader sr = new StreamReader(os))
            {
                while (!sr.EndOfStream)
                {
                    // ReadLine strips the line break, so it is restored before each stored line is
                    // evaluated on its own; the interpreter's result text is discarded.
                    Fp.FpInterperter.exe(sr.ReadLine() + "\n");
                }
                sr.Close();
                os.Close();
            }
        }
    }
}
