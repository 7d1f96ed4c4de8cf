/*
 * Connects a Silverlight app's Startup event and a page's KeyUp event to F# function values, and
 * runs lines typed into the page through an F# interpreter. Each event source implements IEvent,
 * so F# code can subscribe with a plain delegate or with a FastFunc. A matching adapter turns that
 * FastFunc into a .NET handler that drops the sender. When Enter is pressed, InputSubmitHandler
 * echoes the input, interprets it, splits the result into output lines, saves definitions and
 * clears the box.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

internal static class InterpreterBridge
{
    /// <summary>
    /// Exposes MyApp's Startup event as an F# event; delegates passed to AddHandler and
    /// RemoveHandler are forwarded unchanged.
    /// </summary>
    internal sealed class StartupEventSource : IEvent<StartupEventHandler, StartupEventArgs>
    {
        public SilverLightFSharp.MyApp eventTarget;

        public StartupEventSource(SilverLightFSharp.MyApp eventTarget)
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

        public void Add(FastFunc<StartupEventArgs, Unit> e)
        {
            // Each call wraps the function in a new adapter whose delegate is not stored anywhere.
            eventTarget.Startup += new StartupEventHandler(new StartupHandlerAdapter(e).Invoke);
        }
    }

    /// <summary>
    /// Gives an F# function the (sender, args) handler shape by ignoring the sender.
    /// </summary>
    internal sealed class StartupHandlerAdapter
    {
        public FastFunc<StartupEventArgs, Unit> eventDelegate;

        public StartupHandlerAdapter(FastFunc<StartupEventArgs, Unit> eventDelegate)
        {
            this.eventDelegate = eventDelegate;
        }

        internal void Invoke(object sender, StartupEventArgs e)
        {
            eventDelegate.Invoke(e);
        }
    }

    /// <summary>
    /// Exposes the page's KeyUp event to F# code in the same way that StartupEventSource exposes
    /// Startup.
    /// </summary>
    internal sealed class KeyUpEventSource : IEvent<KeyEventHandler, KeyEventArgs>
    {
        public InterpreterControlWithPanels.Page editors;

        public KeyUpEventSource(InterpreterControlWithPanels.Page editors)
        {
            this.editors = editors;
        }

        public void AddHandler(KeyEventHandler e)
        {
            editors.KeyUp += e;
        }

        public void RemoveHandler(KeyEventHandler e)
        {
            editors.KeyUp -= e;
        }

        public void Add(FastFunc<KeyEventArgs, Unit> e)
        {
            editors.KeyUp += new KeyEventHandler(new KeyUpHandlerAdapter(e).Invoke);
        }
    }

    internal sealed class KeyUpHandlerAdapter
    {
        public FastFunc<KeyEventArgs, Unit> eventDelegate;

        public KeyUpHandlerAdapter(FastFunc<KeyEventArgs, Unit> eventDelegate)
        {
            this.eventDelegate = eventDelegate;
        }

        internal void Invoke(object sender, KeyEventArgs e)
        {
            eventDelegate.Invoke(e);
        }
    }

    /// <summary>
    /// Meant to be subscribed to the page's KeyUp event; keys other than Enter do nothing.
    /// </summary>
    internal class InputSubmitHandler : FastFunc<KeyEventArgs, Unit>
    {
        public InterpreterControlWithPanels.Page editors;

        public InputSubmitHandler(InterpreterControlWithPanels.Page editors)
        {
            this.editors = editors;
        }

        public override Unit Invoke(KeyEventArgs args)
        {
            try
            {
                if (args.Key == Key.Enter)
                {
                    // Echoes the raw input to the output list before it is interpreted.
                    editors.Output.Items.Add(editors.InputBox.Text);
                    FastFunc<string, string> interpret;
                    // IsChecked is a nullable bool, so .Value throws when it is null; that
                    // exception is caught below.
                    if (editors.chbStep.IsChecked.Value)
                        interpret = new ExecuteStepLine();
                    else
                        interpret = new ExecuteLine();
                    // Every "#" is stripped and a newline appended, so "#let x = 1" is sent as
                    // "let x = 1\n".
                    var parse_res = interpret.Invoke(editors.InputBox.Text.Replace("#", string.Empty) + "\n");
                    // Empty segments are dropped, so "a##b##" yields the two lines "a" and "b".
                    var lines = parse_res.Split(new string[]{"##"}, StringSplitOptions.RemoveEmptyEntries);
                    ArrayModule.iter<string>(new OutputAppender(editors), lines);
                    // Reached only when interpretation succeeds; any exception skips saving and
                    // leaves the input text in place.
                    SilverLightFSharp.SilverlightIO.SaveDefinitions();
                    editors.InputBox.Text = string.Empty;
                }
            }
            catch (Exception)
            {
                // Any exception, including one thrown while saving, produces this same fixed
                // message.
                editors.Output.Items.Add("Синтаксическая ошибка");
            }
            // Null stands for F#'s single Unit value.
            return null;
        }
    }

    /// <summary>
    /// Adds each string it receives as a separate item in the output list.
    /// </summary>
    internal class OutputAppender : FastFunc<string, Unit>
    {
        public InterpreterControlWithPanels.Page editors;

        public OutputAppender(InterpreterControlWithPanels.Page editors)
        {
            this.editors = editors;
        }

        public override Unit Invoke(string s)
        {
            editors.Output.Items.Add(s);
            return null;
        }
    }

    internal class ExecuteLine : FastFunc<string, string>
    {
        public override string Invoke(string e)
        {
            return Fp.FpInterperter.exe(e);
        }
    }

    internal class ExecuteStepLine : FastFunc<string, string>
    {
        public override string Invoke(string e)
        {
            return Fp.FpInterperter.exe_step(e);
        }
    }
}
