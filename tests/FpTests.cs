/*
 * Tests drive the interpreter through its text entry points, exe for a full evaluation and
 * exe_step for a rewriting trace, and compare the returned strings exactly, messages included.
 * Definitions made with Def stay in the shared FpCore.Definitions table across calls, so the
 * constructor empties it and each test makes the definitions it needs itself. The last tests go
 * below the interpreter, to the lexer and to the printer, and check that printed functions and
 * objects read back as equal values.
 */
using System;
using System.Collections.Generic;
using Fp;
using Microsoft.FSharp.Compatibility.OCaml;
using Xunit;

// The interpreter keeps its definitions in one static table, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class FpTests
    {
        /// <summary>
        /// Recursive factorial: a zero argument selects the constant 1, otherwise the argument is
        /// multiplied by fact of the argument minus 1, so fact:5 unwinds to 5*4*3*2*1 = 120.
        /// </summary>
        private const string Fact = "Def fact = eq o [id, %0] -> %1; * o [id, fact o - o [id, %1]]";

        /// <summary>
        /// xUnit builds a new instance for each test, so the table is cleared before every test.
        /// </summary>
        public FpTests()
        {
            FpCore.Definitions.Clear();
        }

        /// <summary>
        /// Worked cases: @ applies + to each pair, giving &lt;3, 7&gt;; / folds + over the list,
        /// 1+2+3 = 6; bu binds 10 as the first argument, so - gets &lt;10, 3&gt; and gives 7; while
        /// adds 1 to 0 until eq with 3 holds, stopping at 3.
        /// </summary>
        [Theory]
        [InlineData("+:<1, 2>", "3")]
        [InlineData("@+:<<1, 2>, <3, 4>>", "< 3, 7>")]
        [InlineData("/+:<1, 2, 3>", "6")]
        [InlineData("[tl, 1s]:<1, 2, 3>", "< < 2, 3>, 1>")]
        [InlineData("(bu - 10):3", "7")]
        [InlineData("(while (not o eq o [id, %3]) (+ o [id, %1])):0", "3")]
        public void Evaluates_expressions(string line, string answer)
        {
            Assert.Equal(answer, FpInterperter.exe(line));
        }

        [Fact]
        public void Def_defines_then_redefines_a_user_function()
        {
            Assert.Equal("Функция определена", FpInterperter.exe(Fact));
            Assert.Equal("120", FpInterperter.exe("fact:5"));
            // A second Def of the same name reports differently and replaces the body; %0 is the
            // constant 0, so fact:5 now gives 0.
            Assert.Equal("Функция переопределена", FpInterperter.exe("Def fact = %0"));
            Assert.Equal("0", FpInterperter.exe("fact:5"));
        }

        [Fact]
        public void Undef_removes_a_definition_once()
        {
            FpInterperter.exe(Fact);
            Assert.Equal("Определение удалено", FpInterperter.exe("Undef fact"));
            Assert.Equal("Определение не найдено", FpInterperter.exe("Undef fact"));
        }

        [Fact]
        public void Show_prints_one_definition_or_all()
        {
            FpInterperter.exe(Fact);
            FpInterperter.exe("Def sq = * o [id, id]");
            // Show prints the stored body with every composition and condition in parentheses, so
            // it differs from the Def text.
            Assert.Equal("((eq o [id, %0]) -> %1; (* o [id, (fact o (- o [id, %1]))]))", FpInterperter.exe("Show fact"));
            // Show all lists each definition as name, equals sign, its Show text and a newline.
            Assert.Equal("fact = " + FpInterperter.exe("Show fact") + "\nsq = (* o [id, id])\n", FpInterperter.exe("Show all"));
            Assert.Equal("Определение не найдено", FpInterperter.exe("Show nosuch"));
        }

        [Fact]
        public void Step_by_step_shows_each_rewriting_with_its_rule()
        {
            FpInterperter.exe("Def sq = * o [id, id]");
            // Each trace step is written as ##rule##expression, with an empty rule for steps that
            // only evaluate arguments; the last segment repeats the final value with an empty
            // rule.
            Assert.Equal("##Встроенная функция##3####3", FpInterperter.exe_step("+:<1, 2>"));
            Assert.Equal("##Пользовательская функция##(* o [id, id]):3##Композиция##*:(< id:3, id:3>)####*:< 3, id:3>####*:< 3, 3>"
                + "##Встроенная функция##9####9", FpInterperter.exe_step("sq:3"));
            Assert.Equal("####<>", FpInterperter.exe_step("<>"));
            Assert.Equal("##Map##<>####<>", FpInterperter.exe_step("@+:<>"));
        }

        [Fact]
        public void Failed_and_unknown_applications_have_their_own_messages()
        {
            Assert.Equal("Ошибка вычисления: tl:5\n", FpInterperter.exe("tl:5"));
            Assert.Equal("Ошибка: неизвестная функция: nosuch:5\n", FpInterperter.exe("nosuch:5"));
            Assert.Equal("Ошибка: неизвестная функция: nosuch:5\n", FpInterperter.exe_step("nosuch:5"));
            // exe_step does not trace a failure; it returns the same message as exe, naming the
            // application that failed, even one nested inside a list.
            Assert.Equal("Ошибка вычисления: /+:<>\n", FpInterperter.exe_step("/+:<>"));
            Assert.Equal("Ошибка вычисления: tl:5\n", FpInterperter.exe_step("<tl:5, 1>"));
        }

        [Fact]
        public void A_line_that_does_not_parse_throws()
        {
            Assert.Throws<FormatException>(() => FpInterperter.exe("+:<1, 2"));
            Assert.Throws<FormatException>(() => FpInterperter.exe("Def 1 = id"));
            Assert.ThrowsAny<Exception>(() => FpInterperter.exe("+:$"));
        }

        [Fact]
        public void Lexes_each_token_class_with_the_longest_match_and_keywords_first()
        {
            // Ta, order and tlx begin like a keyword or primitive but are lexed whole; -4 is one
            // integer, while a lone - or -> keeps its own token, and \r and \t are skipped.
            string line = "Def Undef Show T F Ta o or order bu while tlr tlx x_1 \"a b\" 2s 3r 12 -4 - -> : ( ) < > [ ] , ; @ % / = + *\r\t";
            List<string> tokens = new List<string>();
            var lexbuf = Lexing.from_string(line);
            // The loop ends only when the lexer returns the end-of-line token at the end of the
            // string.
            for (var t = Fp_lexer.lexer(lexbuf); t != Fp_parser.token.uniq_Leol; t = Fp_lexer.lexer(lexbuf))
                tokens.Add(t.ToString());
            Assert.Equal(new[]
            {
                "_Sym { Text = Def }", "_Sym { Text = Undef }", "_Sym { Text = Show }", "_Sym { Text = T }", "_Sym { Text = F }",
                "_Lvar { _Lvar1 = Ta }", "_Sym { Text = o }", "_Lprim { _Lprim1 = or }", "_Lident { _Lident1 = order }",
                "_Sym { Text = bu }", "_Sym { Text = while }", "_Lprim { _Lprim1 = tlr }", "_Lident { _Lident1 = tlx }",
                "_Lident { _Lident1 = x_1 }", "_Lstr { _Lstr1 = a b }", "_Ls { _Ls1 = 2 }", "_Lr { _Lr1 = 3 }",
                "_Lint { _Lint1 = 12 }", "_Lint { _Lint1 = -4 }", "_Lprim { _Lprim1 = - }", "_Sym { Text = -> }",
                "_Sym { Text = : }", "_Sym { Text = ( }", "_Sym { Text = ) }", "_Sym { Text = < }", "_Sym { Text = > }",
                "_Sym { Text = [ }", "_Sym { Text = ] }", "_Sym { Text = , }", "_Sym { Text = ; }", "_Sym { Text = @ }",
                "_Sym { Text = % }", "_Sym { Text = / }", "_Sym { Text = = }", "_Lprim { _Lprim1 = + }", "_Lprim { _Lprim1 = * }"
            }, tokens);
            Assert.Equal(Fp_parser.token.uniq_Leol, Fp_lexer.lexer(Lexing.from_string("\n")));
            Assert.ThrowsAny<Exception>(() => Fp_lexer.lexer(Lexing.from_string("$")));
        }

        [Theory]
        [InlineData("@(1s o tl) o /+ o [%<1, -2>, %<>, %\"x y\", %T, %\"T\", %Abc] -> (bu apndl (+:<1, 2>)); (while null 2r)")]
        [InlineData("(f o g) o h -> [id, (p -> q; r)]; %(id:(tl:<1, <2>>))")]
        public void Printed_functions_parse_back_equal(string text)
        {
            // The text is parsed, printed with string_of_fct and parsed again under the same name;
            // both parses must be equal, so the printer has to keep every literal kind and
            // grouping.
            FpInterperter.exe("Def x = " + text);
            FpCore.Function parsed = FpCore.get_user_def("x");
            FpInterperter.exe("Def x = " + FpCore.string_of_fct(parsed));
            Assert.Equal(parsed, FpCore.get_user_def("x"));
        }

        [Fact]
        public void Printed_objects_parse_back_equal()
        {
            string printed = FpInterperter.exe("<\"a b\", Abc, T, \"T\", -4, <>, <<1>>>");
            // Objects print with a space after each opening <, <> for the empty list, and quotes
            // kept, so "T" stays distinct from the atom T.
            Assert.Equal("< \"a b\", Abc, T, \"T\", -4, <>, < < 1>>>", printed);
            Assert.Equal(printed, FpInterperter.exe(printed));
        }
    }
}
