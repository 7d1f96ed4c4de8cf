/*
 * Tests drive the input page through Host.Start and Host.Type, which returns the lines the page
 * adds to its output list for one entered line. The constructor clears the in-memory definitions
 * and removes the application's isolated store, so definitions saved by one test do not reappear
 * in the next.
 */
using System.IO.IsolatedStorage;
using System.Windows.Input;
using Fp;
using InterpreterControlWithPanels;
using Xunit;
using Host = SilverlightHost.Program;

namespace Tests
{
    public class WidgetTests
    {
        public WidgetTests()
        {
            FpCore.Definitions.Clear();
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                store.Remove();
        }

        [Fact]
        public void A_typed_line_shows_with_its_result_and_the_box_clears()
        {
            Page page = Host.Start();
            Assert.Equal(new object[] { "+:<1, 2>", "3" }, Host.Type(page, "+:<1, 2>"));
            Assert.Equal(new object[] { "Def sq = * o [id, id]", "Функция определена" }, Host.Type(page, "Def sq = * o [id, id]"));
            Assert.Equal(string.Empty, page.InputBox.Text);
        }

        [Fact]
        public void With_the_step_box_ticked_each_step_shows_on_its_own_line()
        {
            Page page = Host.Start();
            page.chbStep.IsChecked = true;
            // In step mode the rule and each value show as separate lines, and empty rule names
            // are left out.
            Assert.Equal(new object[] { "+:<1, 2>", "Встроенная функция", "3", "3" }, Host.Type(page, "+:<1, 2>"));
        }

        [Fact]
        public void Definitions_are_kept_from_one_start_to_the_next()
        {
            Host.Type(Host.Start(), "Def sq = * o [id, id]");
            // Only the in-memory table is cleared, so sq:3 gives 9 only if Start reloads the
            // definition from isolated storage.
            FpCore.Definitions.Clear();
            Assert.Equal(new object[] { "sq:3", "9" }, Host.Type(Host.Start(), "sq:3"));
        }

        [Fact]
        public void A_line_that_does_not_parse_stays_in_the_box()
        {
            Page page = Host.Start();
            Assert.Equal(new object[] { "(", "Синтаксическая ошибка" }, Host.Type(page, "("));
            // After a syntax error the text stays in the box for editing.
            Assert.Equal("(", page.InputBox.Text);
        }

        [Fact]
        public void Keys_other_than_Enter_do_nothing()
        {
            Page page = Host.Start();
            page.InputBox.Text = "+:<1, 2>";
            page.RaiseKeyUp(Key.Space);
            Assert.Empty(page.Output.Items);
            Assert.Equal("+:<1, 2>", page.InputBox.Text);
        }
    }
}
