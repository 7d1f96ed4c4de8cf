/*
 * Turns an FP expression into the text of its next reduction step, paired with a label naming the
 * rule that was used. `step` parses one input line with the generated lexer and parser and passes
 * the tree to `evalstep`. `evalstep` sends sequences to `eval_sequence_step` and applications to
 * `evalstep_fct`. Those two call back into `evalstep`, so arguments and sequence elements are
 * reduced first; a function is unfolded only once its argument's text stops changing. Some rules
 * (primitives, conditions, loops, inserts) fall back on the full evaluator in `FpEval`. The small
 * `FastFunc` classes at the end are closures handed to the F# list functions.
 */
using HashCompare = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare;
using OCamlLexing = Microsoft.FSharp.Compatibility.OCaml.Lexing;
using Microsoft.FSharp.Core;
using static Microsoft.FSharp.Core.OptimizedClosures;
using Microsoft.FSharp.Math;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Text.Lexing;
namespace Fp
{
  public static class FpEvalStep
  {
    /// <summary>
    /// Returns the next-step text and a rule label. A variable or an integer prints as itself, so
    /// its text equals `string_of_expr` of the input. Callers read that equality as "nothing left
    /// to reduce here".
    /// </summary>
    public static Tuple<string,string> evalstep(FpCore.Expression e)
    {
      FpCore.Expression._Var variable = e as FpCore.Expression._Var;
      if (variable != null)
      {
        string name = variable._Var1;
        return new Tuple<string,string>(FpCore.string_of_expr(new FpCore.Expression._Var(name)), "Подстановка");
      }
      FpCore.Expression._Int integer = e as FpCore.Expression._Int;
      if (integer != null)
      {
        BigNum value = integer.IntValue2;
        return new Tuple<string,string>(FpCore.string_of_expr(new FpCore.Expression._Int(value)), string.Empty);
      }
      FpCore.Expression._Seq sequence = e as FpCore.Expression._Seq;
      if (sequence != null)
        return eval_sequence_step(sequence._Seq1);
      FpCore.Expression._App application = e as FpCore.Expression._App;
      if (application != null)
        return evalstep_fct(application._App1, application._App2);
      if (e.tag == 0)
        throw new MatchFailureException("eval_step.fs", 25, 0);
      return new Tuple<string,string>(FpCore.string_of_expr(e), string.Empty);
    }

    /// <summary>
    /// Reduces `fct` applied to `e` by one step and returns the text of the result, not an
    /// evaluated expression.
    /// </summary>
    internal static Tuple<string,string> evalstep_fct(FpCore.Function fct, FpCore.Expression e)
    {
      try
      {
        // The argument is stepped first. If its printed form differs from `e`'s, the argument
        // reduced and only that step is reported, with the argument's own rule. For example,
        // `f:(g:1)` yields `f:` followed by the stepped `g:1`.
        Tuple<string,string> argumentStep = evalstep(e);
        string argumentText = argumentStep.Item1;
        string argumentRule = argumentStep.Item2;
        if (!string.Equals(argumentText, FpCore.string_of_expr(e)))
          return new Tuple<string,string>(FpCore.string_of_fct(fct) + ":" + argumentText, argumentRule);

        FpCore.Function._Prim prim = fct as FpCore.Function._Prim;
        if (prim != null)
          return new Tuple<string,string>(FpCore.string_of_expr(FpEval.eval_prim(prim._Prim1, e)), "Встроенная функция");

        FpCore.Function._Sel sel = fct as FpCore.Function._Sel;
        if (sel != null)
          return new Tuple<string,string>(FpCore.string_of_expr(FpEval.match_seq<FpCore.Expression>(e, new NthItem(sel.SelIndex2))), "Выбор");

        FpCore.Function._RSel rsel = fct as FpCore.Function._RSel;
        if (rsel != null)
          return new Tuple<string,string>(FpCore.string_of_expr(FpEval.match_seq<FpCore.Expression>(e, new NthFromEnd(rsel.RSelIndex2))), "Выбор");

        FpCore.Function._User user = fct as FpCore.Function._User;
        if (user != null)
        {
          FpCore.Function definition;
          try
          {
            // Any failure of the lookup is reported as an evaluation error for the whole
            // application rather than as bottom.
            definition = FpCore.get_user_def(user._User1);
          }
          catch (System.Exception)
          {
            throw new FpCore.Eval_errorException(new FpCore.Expression._App(fct, e));
          }
          // The definition's text is put in place of the name and applied to the argument; the
          // body is not evaluated here.
          return new Tuple<string,string>(FpCore.string_of_fct(definition) + ":" + FpCore.string_of_expr(e), "Пользовательская функция");
        }

        FpCore.Function._ApplyToAll applyToAll = fct as FpCore.Function._ApplyToAll;
        if (applyToAll != null)
        {
          FpCore.Expression._Seq items = e as FpCore.Expression._Seq;
          // Apply-to-all needs a sequence argument; any other argument is bottom.
          if (items == null)
            throw new FpCore.Eval_bottomException(e);
          // Produces "< f:a, f:b>" for a two-item list and "<>" for an empty one.
          if (items._Seq1 is List<FpCore.Expression>._Empty)
            return new Tuple<string,string>("<>", "Map");
          string mapped = ListModule.reduce_left<string>(new JoinMapStrings(), ListModule.map<FpCore.Expression, string>(new ExprWithFct(applyToAll._ApplyToAll1), items._Seq1));
          return new Tuple<string,string>("< " + mapped + ">", "Map");
        }

        FpCore.Function._Construction construction = fct as FpCore.Function._Construction;
        if (construction != null)
        {
          // Every function in the construction is paired with the same argument: `[f,g]` on `x`
          // gives `< f:x, g:x>`.
          string parts = ListModule.reduce_left<string>(new JoinConstructionStrings(), ListModule.map<FpCore.Function, string>(new FctWithExpr(e), construction._Construction1));
          return new Tuple<string,string>("< " + parts + ">", "Конструкция");
        }

        FpCore.Function._Composition composition = fct as FpCore.Function._Composition;
        if (composition != null)
        {
          FpCore.Function outer = composition._Composition1;
          FpCore.Function inner = composition._Composition2;
          // Only the inner function takes a step; its text is wrapped in parentheses under the
          // outer function, and the inner rule label is dropped.
          string innerText = evalstep_fct(inner, e).Item1;
          return new Tuple<string,string>(FpCore.string_of_fct(outer) + ":(" + innerText + ")", "Композиция");
        }

        FpCore.Function._Condition condition = fct as FpCore.Function._Condition;
        if (condition != null)
        {
          FpCore.Function predicate = condition._Condition1;
          FpCore.Function whenTrue = condition._Condition2;
          FpCore.Function whenFalse = condition._Condition3;
          string chosen;
          // The predicate is evaluated fully and compared structurally with `T`; any other result,
          // not only `F`, selects the false branch.
          if (HashCompare.GenericEqualityIntrinsic<FpCore.Expression>(FpEval.eval_fct(predicate, e), FpCore.Expression.uniq_T))
            chosen = FpCore.string_of_fct(whenTrue) + ":" + FpCore.string_of_expr(e);
          else
            chosen = FpCore.string_of_fct(whenFalse) + ":" + FpCore.string_of_expr(e);
          return new Tuple<string,string>(chosen, "Условие");
        }

        FpCore.Function._Constant constant = fct as FpCore.Function._Constant;
        if (constant != null)
          return evalstep(constant._Constant1);

        FpCore.Function._Bu bu = fct as FpCore.Function._Bu;
        if (bu != null)
        {
          // Builds the two-item sequence `<argument, e>` and steps the bound binary function on
          // it.
          List<FpCore.Expression> pair = new List<FpCore.Expression>._Cons(bu.BuArgument2, new List<FpCore.Expression>._Cons(e, List<FpCore.Expression>.uniq_Empty));
          return evalstep_fct(bu.BuFunction2, new FpCore.Expression._Seq(pair));
        }

        FpCore.Function._While loop = fct as FpCore.Function._While;
        if (loop != null)
        {
          FpCore.Function test = loop._While1;
          FpCore.Function body = loop._While2;
          FpCore.Expression current = e;
          // The whole loop runs to completion inside this single step, with full evaluation of
          // test and body on each pass.
          while (HashCompare.GenericEqualityIntrinsic<FpCore.Expression>(FpEval.eval_fct(test, current), FpCore.Expression.uniq_T))
            current = FpEval.eval_fct(body, current);
          return new Tuple<string,string>(FpCore.string_of_expr(FpEval.eval(current)), "Цикл while");
        }

        // Every variant not matched above is cast to `Insert`; a failed cast lands in the general
        // catch and becomes bottom.
        FpCore.Function._Insert insert = (FpCore.Function._Insert)fct;
        return new Tuple<string,string>(FpCore.string_of_expr(FpEval.insert(insert._Insert1, e)), "Вставка");
      }
      catch (FpCore.Eval_errorException error)
      {
        // Evaluation errors pass through with their original data instead of being turned into
        // bottom.
        throw new FpCore.Eval_errorException(error.data0);
      }
      catch (System.Exception)
      {
        // Every other exception, including those from nested steps, is reported as bottom of this
        // application.
        throw new FpCore.Eval_bottomException(new FpCore.Expression._App(fct, e));
      }
    }

    /// <summary>
    /// Steps only the leftmost element whose text changes under `evalstep`; all other elements are
    /// printed unchanged.
    /// </summary>
    internal static Tuple<string,string> eval_sequence_step(List<FpCore.Expression> elements)
    {
      int changedIndex;
      try
      {
        // `ChangedExprPredicate` runs `evalstep` on each element in order until one changes. The
        // chosen element is therefore stepped twice: once here and once in the loop.
        changedIndex = ListModule.find_index<FpCore.Expression>(new ChangedExprPredicate(), elements);
      }
      catch (System.Collections.Generic.KeyNotFoundException)
      {
        // No element changes, so the index matches none and every element is printed as it stands.
        changedIndex = -1;
      }
      List<string> items = List<string>.uniq_Empty;
      string rule = string.Empty;
      int last = ListModule.length<FpCore.Expression>(elements) - 1;
      // In `<1, f:2, g:3>` only index 1 (`f:2`) is stepped.
      for (int i = 0; i < last + 1; i++)
      {
        if (i == changedIndex)
        {
          Tuple<string,string> elementStep = evalstep(ListModule.nth<FpCore.Expression>(elements, i));
          items = new List<string>._Cons(elementStep.Item1, items);
        }
        else
        {
          items = new List<string>._Cons(FpCore.string_of_expr(ListModule.nth<FpCore.Expression>(elements, i)), items);
        }
      }
      // Items were consed in reverse and are reversed before joining; an empty sequence prints as
      // "<>", as string_of_expr prints it.
      string text = items is List<string>._Empty ? "<>" : "< " + ListModule.reduce_left<string>(new JoinStepStrings(), ListModule.rev<string>(items)) + ">";
      // The rule stays empty, so an element's rule label is not passed up through the sequence.
      return new Tuple<string,string>(text, rule);
    }

    /// <summary>
    /// Entry point: lexes the line with a trailing newline added, parses one expression and takes a
    /// single step on it.
    /// </summary>
    public static Tuple<string,string> step(string line)
    {
      LexBuffer<byte> lexbuf = OCamlLexing.from_string(line + "\n");
      FpCore.Expression parsed = Fp_parser.exp<byte>(new LexerFunction(), lexbuf);
      return evalstep(parsed);
    }

    /// <summary>
    /// Wraps `Fp_lexer.lexer` as the token-producing function value the parser takes.
    /// </summary>
    internal class LexerFunction : FastFunc<LexBuffer<byte>, Fp_parser.token>
    {
      public override Fp_parser.token Invoke(LexBuffer<byte> lexbuf)
      {
        return Fp_lexer.lexer(lexbuf);
      }
    }

    /// <summary>
    /// Joiner for `reduce_left`: for "a", "b", "c" it gives "a, b, c".
    /// </summary>
    internal class JoinStepStrings : FastFunc2<string, string, string>
    {
      public override string Invoke(string l, string r)
      {
        return l + ", " + r;
      }
    }

    /// <summary>
    /// True when one step changes an expression's printed form, i.e. the expression can still
    /// reduce.
    /// </summary>
    internal class ChangedExprPredicate : FastFunc<FpCore.Expression, bool>
    {
      public override bool Invoke(FpCore.Expression x)
      {
        string stepped = FpEvalStep.evalstep(x).Item1;
        string original = FpCore.string_of_expr(x);
        return !string.Equals(stepped, original);
      }
    }

    internal class NthFromEnd : FastFunc<List<FpCore.Expression>, FpCore.Expression>
    {
      public int Index;

      public NthFromEnd(int index)
      {
        Index = index;
      }

      public override FpCore.Expression Invoke(List<FpCore.Expression> l)
      {
        return ListModule.nth<FpCore.Expression>(l, ListModule.length<FpCore.Expression>(l) - Index);
      }
    }

    internal class NthItem : FastFunc<List<FpCore.Expression>, FpCore.Expression>
    {
      public int Index;

      public NthItem(int index)
      {
        Index = index;
      }

      public override FpCore.Expression Invoke(List<FpCore.Expression> l)
      {
        return ListModule.nth<FpCore.Expression>(l, Index - 1);
      }
    }

    internal class FctWithExpr : FastFunc<FpCore.Function, string>
    {
      public FpCore.Expression Expr;

      public FctWithExpr(FpCore.Expression expr)
      {
        Expr = expr;
      }

      public override string Invoke(FpCore.Function o)
      {
        return FpCore.string_of_fct(o) + ":" + FpCore.string_of_expr(Expr);
      }
    }

    internal class JoinConstructionStrings : FastFunc2<string, string, string>
    {
      public override string Invoke(string l, string r)
      {
        return l + ", " + r;
      }
    }

    internal class ExprWithFct : FastFunc<FpCore.Expression, string>
    {
      public FpCore.Function Fct;

      public ExprWithFct(FpCore.Function fct)
      {
        Fct = fct;
      }

      public override string Invoke(FpCore.Expression element)
      {
        return FpCore.string_of_fct(Fct) + ":" + FpCore.string_of_expr(element);
      }
    }

    internal class JoinMapStrings : FastFunc2<string, string, string>
    {
      public override string Invoke(string l, string r)
      {
        return l + ", " + r;
      }
    }
  }
}
