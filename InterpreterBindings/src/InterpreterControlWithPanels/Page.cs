using System.Windows.Controls;

namespace InterpreterControlWithPanels
{
    /// <summary>
    /// The interpreter's page: the output list, the input line and the step-by-step box.
    /// </summary>
    public class Page : UserControl
    {
        public ListBox Output = new ListBox();
        public TextBox InputBox = new TextBox();
        public CheckBox chbStep = new CheckBox();
    }
}
