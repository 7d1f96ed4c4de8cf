// Stand-in for the Silverlight runtime's System.Windows (a host, not rebuilt): the application,
// elements with their KeyUp event, and the controls the interpreter widget uses, as plain classes.
// Application.Start and UIElement.RaiseKeyUp play the runtime's part for a host program: they
// start the application and deliver a released key to an element.
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace System.Windows
{
    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public class StartupEventArgs : EventArgs
    {
    }

    public class UIElement
    {
        public event KeyEventHandler KeyUp;

        public void RaiseKeyUp(Key key)
        {
            KeyUp?.Invoke(this, new KeyEventArgs(key));
        }
    }

    public class Application
    {
        public event StartupEventHandler Startup;

        public UIElement RootVisual { get; set; }

        public void Start()
        {
            Startup?.Invoke(this, new StartupEventArgs());
        }
    }
}

namespace System.Windows.Controls
{
    public class UserControl : UIElement
    {
    }

    public class ListBox : UIElement
    {
        public List<object> Items { get; } = new List<object>();
    }

    public class TextBox : UIElement
    {
        public string Text { get; set; } = string.Empty;
    }

    public class CheckBox : UIElement
    {
        public bool? IsChecked { get; set; } = false;
    }
}

namespace System.Windows.Input
{
    public enum Key
    {
        None,
        Enter,
        Space
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class KeyEventArgs : EventArgs
    {
        public KeyEventArgs(Key key)
        {
            Key = key;
        }

        public Key Key { get; }
    }
}
