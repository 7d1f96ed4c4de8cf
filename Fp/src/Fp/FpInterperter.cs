/*
 * Runs commands of the Fp language given as a text line. exe and exe_step lex and parse the line
 * into one command, and EvalCommand or eval_cmd_step then acts on its kind. Def, Undef and Show
 * commands read and change the user definitions held in FpCore, so both entry points share that
 * state. For an expression, EvalCommand evaluates it in one call, while eval_cmd_step renders it
 * as text, rewrites it step by step and joins the steps with their rules into one string. FpCore
 * evaluation errors become message strings, and other exceptions propagate.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Text;
using Microsoft.FSharp.Text.Lexing;
using Microsoft.FSharp.Compatibility.OCaml;

namespace Fp
{
    public static class FpInterperter
    {
        /// <summary>
        /// Builds a list of (text, rule) pairs by calling FpEvalStep.step repeatedly until it
        /// returns the same text it was given. Each pair holds the rewritten text and the rule that
        /// produced it, and the last pair holds the unchanged text with an empty rule. For example,
        /// if step turns e0 into e1 by rule r and leaves e1 as it is, the result is [(e1, r); (e1,
        /// "")], so the start text e0 does not appear once a rewrite happens.
        /// </summary>
        public static List<Tuple<string, string>> step_by_step(string line)
        {
            var result = FpEvalStep.step(line);
            var rule = result.Item2;
            var rewritten = result.Item1;

            // string.Equals compares ordinally, so any textual change, even in spacing, counts as
            // progress and triggers another step.
            if (!string.Equals(rewritten, line))
            {
                return new List<Tuple<string, string>>._Cons(
                    new Tuple<string, string>(rewritten, rule),
                    step_by_step(rewritten)
                );
            }
            else
            {
                // At the fixed point, the final text closes the list with an empty rule, followed
                // by the F# empty list.
                return new List<Tuple<string, string>>._Cons(
                    new Tuple<string, string>(line, string.Empty),
                    List<Tuple<string, string>>.uniq_Empty
                );
            }
        }

        /// <summary>
        /// Executes one parsed command and returns a message or result text. Definitions go into
        /// FpCore's shared table, so later commands see them.
        /// </summary>
        public static string EvalCommand(FpCore.FpCommand cmd)
        {   
            try
            {
                // The boolean from add_user_def picks the first-definition message when true and
                // the redefinition message when false.
                if (cmd is FpCore.FpCommand._Def)
                {
                    var name = ((FpCore.FpCommand._Def)cmd).DefName2;
                    var expr = ((FpCore.FpCommand._Def)cmd).DefBody2;
                    if (FpCore.add_user_def(name, expr))
                        return "Функция определена";
                    else
                        return "Функция переопределена";
                }
                else if (cmd is FpCore.FpCommand._Undef)
                {
                    var name = ((FpCore.FpCommand._Undef)cmd)._Undef1;
                    // Any exception from del_user_def is reported as a missing definition here and
                    // does not reach the outer handler.
                    try
                    {
                        FpCore.del_user_def(name);
                        return "Определение удалено";
                    }
                    catch (System.Exception)
                    {
                        return "Определение не найдено";
                    }
                }
                else if (cmd is FpCore.FpCommand._Show)
                {
                    var name = ((FpCore.FpCommand._Show)cmd)._Show1;
                    try
                    {
                        // The literal name all lists every entry of FpCore.Definitions through a
                        // fold that starts from an empty string and appends one "key = body" line
                        // per entry, so with no definitions the result is empty. Any other name is
                        // looked up on its own, and a failed lookup gives the not-found message.
                        if (string.Equals(name, "all"))
                            return Seq.fold<string, System.Collections.Generic.KeyValuePair<string, FpCore.Function>>(
                                new DefinitionListFolder(), "", FpCore.Definitions);
                        else
                            return FpCore.string_of_fct(FpCore.get_user_def(name));
                    }
                    catch (System.Exception)
                    {
                        return "Определение не найдено";
                    }
                }
                else
                {
                    // Every command that is not Def, Undef or Show is taken to be an Exp and is
                    // evaluated fully by FpEval.eval before being printed back as text.
                    var expr = ((FpCore.FpCommand._Exp)cmd)._Exp1;
                    return FpCore.string_of_expr(FpEval.eval(expr));
                }
            }
            catch (System.Exception ex)
            {
                // Both handled exception types carry the offending expression in data0, which is
                // printed into the message. The curried sprintf returns a function that takes that
                // string.
                if (ex is FpCore.Eval_errorException)
                {
                    var e = ((FpCore.Eval_errorException)ex).data0;
                    return Printf.sprintf<FastFunc<string, string>>(
                        new Format<FastFunc<string, string>, Unit, string, string, string>("Ошибка: неизвестная функция: %s\n")).Invoke(
                        FpCore.string_of_expr(e)
                    );
                }
                if (ex is FpCore.Eval_bottomException)
                {
                    var e = ((FpCore.Eval_bottomException)ex).data0;
                    return Printf.sprintf<FastFunc<string, string>>(
                        new Format<FastFunc<string, string>, Unit, string, string, string>("Ошибка вычисления: %s\n")).Invoke(
                        FpCore.string_of_expr(e)
                    );
                }
                // Any other exception is rethrown with its original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Uses the same dispatch and error handling as EvalCommand. Only the expression case
        /// differs: it traces the rewrites of the expression's text instead of evaluating it in one
        /// call.
        /// </summary>
        public static string eval_cmd_step(FpCore.FpCommand cmd)
        {   
            try
            {
                if (cmd is FpCore.FpCommand._Def)
                {
                    var name = ((FpCore.FpCommand._Def)cmd).DefName2;
                    var expr = ((FpCore.FpCommand._Def)cmd).DefBody2;
                    if (FpCore.add_user_def(name, expr))
                        return "Функция определена";
                    else
                        return "Функция переопределена";
                }
                else if (cmd is FpCore.FpCommand._Undef)
                {
                    var name = ((FpCore.FpCommand._Undef)cmd)._Undef1;
                    try
                    {
                        FpCore.del_user_def(name);
                        return "Определение удалено";
                    }
                    catch (System.Exception)
                    {
                        return "Определение не найдено";
                    }
                }
                else if (cmd is FpCore.FpCommand._Show)
                {
                    var name = ((FpCore.FpCommand._Show)cmd)._Show1;
                    try
                    {
                        if (string.Equals(name, "all"))
                            return Seq.fold<string, System.Collections.Generic.KeyValuePair<string, FpCore.Function>>(
                                new DefinitionFolder(), "", FpCore.Definitions);
                        else
                            return FpCore.string_of_fct(FpCore.get_user_def(name));
                    }
                    catch (System.Exception)
                    {
                        return "Определение не найдено";
                    }
                }
                else
                {
                    var expr = ((FpCore.FpCommand._Exp)cmd)._Exp1;
                    // Each (text, rule) step becomes "rule##text", and fold_left then joins the
                    // steps starting from an empty string, so the result begins with ##. For
                    // example, steps [(e1, r); (e1, "")] map to "r##e1" and "##e1", which join as
                    // "##r##e1####e1".
                    return ListModule.fold_left<string, string>(
                        new SeparatorJoiner(),
                        "",
                        ListModule.map<Tuple<string, string>, string>(
                            new StepPairFormatter(),
                            step_by_step(FpCore.string_of_expr(expr))
                        )
                    );
                }
            }
            catch (System.Exception ex)
            {
                if (ex is FpCore.Eval_errorException)
                {
                    var e = ((FpCore.Eval_errorException)ex).data0;
                    return Printf.sprintf<FastFunc<string, string>>(
                        new Format<FastFunc<string, string>, Unit, string, string, string>("Ошибка: неизвестная функция: %s\n")).Invoke(
                        FpCore.string_of_expr(e)
                    );
                }
                if (ex is FpCore.Eval_bottomException)
                {
                    var e = ((FpCore.Eval_bottomException)ex).data0;
                    return Printf.sprintf<FastFunc<string, string>>(
                        new Format<FastFunc<string, string>, Unit, string, string, string>("Ошибка вычисления: %s\n")).Invoke(
                        FpCore.string_of_expr(e)
                    );
                }
                throw;
            }
        }

        /// <summary>
        /// The parse happens outside EvalCommand's try, so lexer and parser exceptions reach the
        /// caller unchanged.
        /// </summary>
        public static string exe(string line)
        {
            return EvalCommand(Fp_parser.cmd<byte>(new ExeTokenizer(), Lexing.from_string(line)));
        }

        /// <summary>
        /// Matches exe but evaluates through eval_cmd_step, so expressions come back as a ##-joined
        /// trace of rewrite steps.
        /// </summary>
        public static string exe_step(string line)
        {
            return eval_cmd_step(Fp_parser.cmd<byte>(new StepTokenizer(), Lexing.from_string(line)));
        }


        /// <summary>
        /// Adapts Fp_lexer.lexer to the F# function type that Fp_parser.cmd expects as its
        /// tokenizer. ExeTokenizer below does the same.
        /// </summary>
        [System.Serializable]
        internal class StepTokenizer : FastFunc<LexBuffer<byte>, Fp_parser.token>{
            public override Fp_parser.token Invoke(LexBuffer<byte> e)
            {
                return Fp_lexer.lexer(e);
            }
        }
        [System.Serializable]
        internal class ExeTokenizer : FastFunc<LexBuffer<byte>, Fp_parser.token>{
            public override Fp_parser.token Invoke(LexBuffer<byte> e)
            {
                return Fp_lexer.lexer(e);
            }
        }
        /// <summary>
        /// Puts the rule before the text, so the final step's empty rule leaves a string that
        /// starts with ##.
        /// </summary>
        [System.Serializable]
        internal class StepPairFormatter : FastFunc<Tuple<string, string>, string>{
            public override string Invoke(Tuple<string, string> step)
            {
                string text = step.Item1;
                string rule = step.Item2;
                return rule + "##" + text;
            }
        }
        /// <summary>
        /// Used as the fold_left step. Each call appends ## and the next formatted step to the text
        /// accumulated so far.
        /// </summary>
        [System.Serializable]
        internal class SeparatorJoiner : OptimizedClosures.FastFunc2<string, string, string>{
            public override string Invoke(string s1, string s2)
            {
                return s1 + "##" + s2;
            }
        }
        /// <summary>
        /// formatter.Invoke(key) returns a function waiting for the rendered body. Calling it
        /// yields one "key = body" line, which is appended to the accumulated text.
        /// </summary>
        [System.Serializable]
        internal class DefinitionFolder : OptimizedClosures.FastFunc2<string, System.Collections.Generic.KeyValuePair<string, FpCore.Function>, string>{
            public override string Invoke(string text, System.Collections.Generic.KeyValuePair<string, FpCore.Function> kvp)
            {
                FastFunc<string, FastFunc<string, string>> formatter = Printf.sprintf<FastFunc<string, FastFunc<string, string>>>(
                    new Format<FastFunc<string, FastFunc<string, string>>, Unit, string, string, Tuple<string, string>>("%s = %s\n"));
                string key = kvp.Key;
                FastFunc<string, string> withKey = formatter.Invoke(key);
                string body = FpCore.string_of_fct(kvp.Value);
                return text + withKey.Invoke(body);
            }
        }
        /// <summary>
        /// Formats each entry exactly as DefinitionFolder does and serves EvalCommand's "show all".
        /// </summary>
        [System.Serializable]
        internal class DefinitionListFolder : OptimizedClosures.FastFunc2<string, System.Collections.Generic.KeyValuePair<string, FpCore.Function>, string>{
            public override string Invoke(string text, System.Collections.Generic.KeyValuePair<string, FpCore.Function> kvp)
            {
                FastFunc<string, FastFunc<string, string>> formatter = Printf.sprintf<FastFunc<string, FastFunc<string, string>>>(
                    new Format<FastFunc<string, FastFunc<string, string>>, Unit, string, string, Tuple<string, string>>("%s = %s\n"));
                string key = kvp.Key;
                FastFunc<string, string> withKey = formatter.Invoke(key);
                string body = FpCore.string_of_fct(kvp.Value);
                return text + withKey.Invoke(body);
            }
        }
    }
}
