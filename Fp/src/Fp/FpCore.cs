/*
 * Defines the FP language's syntax as immutable records, keeps user function definitions in a
 * shared table keyed by name, and turns expressions and functions back into source text.
 * Expressions, functions and commands are told apart by pattern matching, and expressions also
 * carry an integer tag. string_of_expr and string_of_fct call each other recursively, and
 * string_of_object adds parentheses around applications where an object is expected. A variable
 * name is printed bare only when the lexer reads it back as that same variable, and is quoted
 * otherwise. The three evaluation exceptions carry either the offending expression or, for
 * interpreter faults, a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Math;
using OCamlLexing = Microsoft.FSharp.Compatibility.OCaml.Lexing;
using ExprList = Microsoft.FSharp.Collections.List<Fp.FpCore.Expression>;
using FctList = Microsoft.FSharp.Collections.List<Fp.FpCore.Function>;

namespace Fp
{
    /// <summary>
    /// The FP language's values, functions and commands, their printed form, and the table of
    /// user definitions.
    /// </summary>
    public static partial class FpCore
    {
        /// <summary>
        /// An object or an application. The tag numbers are the ones FpEval compares against;
        /// equality is structural.
        /// </summary>
        public abstract record Expression(int tag)
        {
            /// <summary>
            /// The four nullary objects are shared singletons with tags 0 to 3. Records compare by
            /// value, so a fresh _Nullary(2, "T") still equals uniq_T.
            /// </summary>
            public static readonly Expression uniq_Void = new _Nullary(0, "");
            public static readonly Expression uniq_Bottom = new _Nullary(1, "_|_");
            public static readonly Expression uniq_T = new _Nullary(2, "T");
            public static readonly Expression uniq_F = new _Nullary(3, "F");

            public static Expression get_uniq_Void() { return uniq_Void; }
            public static Expression get_uniq_T() { return uniq_T; }
            public static Expression get_uniq_F() { return uniq_F; }

            /// <summary>
            /// _Nullary passes its Tag on to the base tag, so the pattern { tag: 0 } in
            /// string_of_expr matches Void. The other cases fix their tags at 4 to 7.
            /// </summary>
            public sealed record _Nullary(int Tag, string Text) : Expression(Tag);
            public sealed record _Var(string _Var1) : Expression(4);
            public sealed record _Int(BigNum IntValue2) : Expression(5);
            public sealed record _Seq(ExprList _Seq1) : Expression(6);
            public sealed record _App(Function _App1, Expression _App2) : Expression(7);
        }

        public abstract record Function
        {
            public sealed record _Prim(string _Prim1) : Function;
            public sealed record _Sel(int SelIndex2) : Function;
            public sealed record _RSel(int RSelIndex2) : Function;
            public sealed record _User(string _User1) : Function;
            public sealed record _ApplyToAll(Function _ApplyToAll1) : Function;
            public sealed record _Construction(FctList _Construction1) : Function;
            public sealed record _Composition(Function _Composition1, Function _Composition2) : Function;
            public sealed record _Condition(Function _Condition1, Function _Condition2, Function _Condition3) : Function;
            public sealed record _Constant(Expression _Constant1) : Function;
            public sealed record _Bu(Function BuFunction2, Expression BuArgument2) : Function;
            public sealed record _While(Function _While1, Function _While2) : Function;
            public sealed record _Insert(Function _Insert1) : Function;
        }

        public abstract record FpCommand
        {
            public sealed record _Def(string DefName2, Function DefBody2) : FpCommand;
            public sealed record _Undef(string _Undef1) : FpCommand;
            public sealed record _Show(string _Show1) : FpCommand;
            public sealed record _Exp(Expression _Exp1) : FpCommand;
        }

        /// <summary>An application of a function that is not defined.</summary>
        public class Eval_errorException : Exception
        {
            /// <summary>
            /// Holds the expression named in the summary. It is read-only once the exception is
            /// constructed.
            /// </summary>
            public readonly Expression data0;

            public Eval_errorException(Expression data0)
            {
                this.data0 = data0;
            }
        }

        /// <summary>An application whose value is bottom.</summary>
        public class Eval_bottomException : Exception
        {
            public readonly Expression data0;

            public Eval_bottomException(Expression data0)
            {
                this.data0 = data0;
            }
        }

        /// <summary>A fault of the interpreter itself.</summary>
        public class Eval_bugException : Exception
        {
            public Eval_bugException(string message) : base(message)
            {
            }
        }

        /// <summary>Defines or redefines a function; true when the name is new.</summary>
        public static bool add_user_def(string name, Function body)
        {
            // This check must come before the assignment below, which both adds and overwrites. If
            // it ran afterwards, it would always find the name and return false.
            bool added = !Definitions.ContainsKey(name);
            Definitions[name] = body;
            return added;
        }

        /// <summary>Throws when the name is not defined.</summary>
        public static void del_user_def(string name)
        {
            // Remove signals absence by returning false. That result is turned into a
            // KeyNotFoundException whose message is the name.
            if (!Definitions.Remove(name))
                throw new KeyNotFoundException(name);
        }

        /// <summary>Throws when the name is not defined.</summary>
        public static Function get_user_def(string name)
        {
            return Definitions[name];
        }

        /// <summary>Prints an expression as the parser reads it back.</summary>
        public static string string_of_expr(Expression e)
        {
            switch (e)
            {
                case Expression._Var variable:
                    // The lexer's verdict decides the form. A name that comes back as exactly this
                    // variable prints bare, and any other name is wrapped in double quotes.
                    return lexes_as_var(variable._Var1) ? variable._Var1 : "\"" + variable._Var1 + "\"";
                case Expression._Int integer:
                    return integer.IntValue2.ToString();
                case Expression._Seq sequence:
                    // The empty F# list prints as <>. Otherwise the elements are joined with ", "
                    // after "< ", so the sequence of 1 and 2 prints as "< 1, 2>".
                    if (sequence._Seq1 is ExprList._Empty)
                        return "<>";
                    return "< " + string.Join(", ", sequence._Seq1.Select(string_of_expr)) + ">";
                case Expression._App application:
                    // The argument is not parenthesized. Applying 1s to the sequence of 1 and 2
                    // prints as 1s:< 1, 2>.
                    return string_of_fct(application._App1) + ":" + string_of_expr(application._App2);
                case Expression._Nullary { tag: 0 }:
                    // Void, the seed of insert's fold, is no FP object and has no printed form.
                    throw new ArgumentException("Void has no printed form");
                default:
                    // Only Bottom, T and F get here, because every other Expression case is
                    // matched above. Each prints its stored text, such as _|_ for bottom.
                    return ((Expression._Nullary)e).Text;
            }
        }

        /// <summary>Prints a function as the parser reads it back.</summary>
        public static string string_of_fct(Function f)
        {
            switch (f)
            {
                case Function._Prim prim:
                    return prim._Prim1;
                case Function._Sel sel:
                    // A selector prints as its index followed by s, so index 2 gives 2s. The right
                    // selector below uses r instead.
                    return sel.SelIndex2 + "s";
                case Function._RSel rsel:
                    return rsel.RSelIndex2 + "r";
                case Function._User user:
                    return user._User1;
                case Function._ApplyToAll applyToAll:
                    return "@" + string_of_fct(applyToAll._ApplyToAll1);
                case Function._Construction construction:
                    return "[" + string.Join(", ", construction._Construction1.Select(string_of_fct)) + "]";
                case Function._Composition composition:
                    // Composition and condition are always wrapped in parentheses. This makes the
                    // nesting explicit in the text, as in (f o (g o h)).
                    return "(" + string_of_fct(composition._Composition1) + " o " + string_of_fct(composition._Composition2) + ")";
                case Function._Condition condition:
                    return "(" + string_of_fct(condition._Condition1) + " -> " + string_of_fct(condition._Condition2)
                        + "; " + string_of_fct(condition._Condition3) + ")";
                case Function._Constant constant:
                    // Constant and bu arguments pass through string_of_object, so a constant whose
                    // expression is an application prints as %(f:x) rather than %f:x.
                    return "%" + string_of_object(constant._Constant1);
                case Function._Bu bu:
                    return "(bu " + string_of_fct(bu.BuFunction2) + " " + string_of_object(bu.BuArgument2) + ")";
                case Function._While loop:
                    return "(while " + string_of_fct(loop._While1) + " " + string_of_fct(loop._While2) + ")";
                default:
                    // Insert is the only Function case not matched above, so this cast holds for
                    // every case. It prints as / followed by its function.
                    return "/" + string_of_fct(((Function._Insert)f)._Insert1);
            }
        }

        /// <summary>An expression where the grammar wants an object: an application in parentheses.</summary>
        private static string string_of_object(Expression e)
        {
            return e is Expression._App ? "(" + string_of_expr(e) + ")" : string_of_expr(e);
        }

        private static bool lexes_as_var(string name)
        {
            try
            {
                // Lexes only the first token of the name. The result is true only when that token
                // is a variable whose text equals the whole name, so a name with characters left
                // unread compares unequal and gives false.
                return Fp_lexer.lexer(OCamlLexing.from_string(name)) is Fp_parser.token._Lvar variable && variable._Lvar1 == name;
            }
            catch (Exception)
            {
                // Any lexer exception counts as "not a variable", so such names are printed in
                // quotes.
                return false;
            }
        }
    }
}
