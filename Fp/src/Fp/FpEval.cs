/*
 * Evaluates expressions of a function-level language built from FpCore.Expression and
 * FpCore.Function values. eval walks an expression: it evaluates each sequence element, and for an
 * application it evaluates the argument first and then passes both to eval_fct. eval_fct
 * dispatches on the kind of function and recurses through eval, eval_prim and itself, while
 * eval_prim implements the named primitives. The nested FastFunc classes are the closures handed
 * to F# list functions such as map and fold_left. applyToAll and insert only build unevaluated
 * applications, which eval then reduces. Inside eval_fct, failures surface as Eval_bottomException
 * carrying the failed application; a failed user-function lookup surfaces as Eval_errorException
 * instead.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Math;
using ExprList = Microsoft.FSharp.Collections.List<Fp.FpCore.Expression>;

namespace Fp
{
    public static class FpEval
    {
        /// <summary>
        /// Union-case tag numbers of FpCore.Expression, compared against e.tag throughout. Each
        /// constant is paired with a cast to the matching case class (TagSeq with _Seq, TagInt with
        /// _Int, and so on), so these values must match that type's case numbering or the casts
        /// will throw.
        /// </summary>
        private const int TagBottom = 1;
        private const int TagT = 2;
        private const int TagF = 3;
        private const int TagVar = 4;
        private const int TagInt = 5;
        private const int TagSeq = 6;
        private const int TagApp = 7;

        /// <summary>
        /// Turns a sequence &lt;x1,...,xn&gt; into &lt;fct:x1,...,fct:xn&gt; as unevaluated _App
        /// nodes; the caller (eval_fct) runs eval over the result, which evaluates each
        /// application. A non-sequence fails through failwith, which eval_fct reports as bottom.
        /// </summary>
        public static FpCore.Expression applyToAll(FpCore.Function fct, FpCore.Expression e)
        {
            return e is FpCore.Expression._Seq ? new FpCore.Expression._Seq((Microsoft.FSharp.Collections.ListModule.map<FpCore.Expression, FpCore.Expression>(
                new MakeApp(fct), ((FpCore.Expression._Seq)e)._Seq1))) : Microsoft.FSharp.Core.Operators.failwith<FpCore.Expression>("Неверная структура в applyToAll");
        }

        /// <summary>
        /// Builds a right-nested chain of applications: the list is reversed and folded from Void,
        /// and InsertStep returns the first element it sees as the seed. For &lt;a,b,c&gt; the fold
        /// sees c, then b, then a, giving f:&lt;a, f:&lt;b,c&gt;&gt;. A one-element sequence yields
        /// that element, and an empty one yields Void. Nothing is evaluated here; eval_fct
        /// evaluates the result.
        /// </summary>
        public static FpCore.Expression insert(FpCore.Function fct, FpCore.Expression e)
        {
            return e is FpCore.Expression._Seq ?
                Microsoft.FSharp.Collections.ListModule.fold_left<FpCore.Expression, FpCore.Expression>(
                    new InsertStep(fct),
                    FpCore.Expression.get_uniq_Void(),
                    Microsoft.FSharp.Collections.ListModule.rev<FpCore.Expression>(((FpCore.Expression._Seq)e)._Seq1)) : Microsoft.FSharp.Core.Operators.failwith<FpCore.Expression>
                    ("Неверная структура в insert");
        }

        /// <summary>
        /// Wraps the transposed rows back into a sequence; for example
        /// &lt;&lt;1,2&gt;,&lt;3,4&gt;&gt; becomes &lt;&lt;1,3&gt;,&lt;2,4&gt;&gt;. The work is
        /// done by TransposeLists, starting from an empty accumulator.
        /// </summary>
        public static FpCore.Expression transpose(FpCore.Expression args)
        {
            TransposeLists transposer = new TransposeLists();

            if (args is FpCore.Expression._Seq)
            {
                return new FpCore.Expression._Seq(transposer.Invoke(ExprList.uniq_Empty, ((FpCore.Expression._Seq)args)._Seq1));
            }
            else
                return Microsoft.FSharp.Core.Operators.failwith<FpCore.Expression>("Неверная структура в Transpose");
        }

        /// <summary>
        /// Runs f on the items of a sequence. Any exception thrown by f (for example tl of an empty
        /// list, or an out-of-range nth) is swallowed. Such an exception, or a non-sequence e, both
        /// end in the same "Needed a Sequence!" failure, which eval_fct then reports as bottom.
        /// </summary>
        public static T match_seq<T>(FpCore.Expression e, FastFunc<ExprList, T> f)
        {
            try
            {
                if (e.tag == TagSeq)
                    return f.Invoke(((FpCore.Expression._Seq)e)._Seq1);
            }
            catch (Exception)
            {
            }

            return Microsoft.FSharp.Core.Operators.failwith<T>("Needed a Sequence!");
        }

        /// <summary>
        /// Applies an arithmetic primitive to two already-evaluated operands. The application node
        /// is built first because it serves both as the symbolic result and as the payload of the
        /// bottom exception.
        /// </summary>
        public static FpCore.Expression eval_arith(string fct, FpCore.Expression e1, FpCore.Expression e2)
        {
            FpCore.Expression application = new FpCore.Expression._App(new FpCore.Function._Prim(fct),
                new FpCore.Expression._Seq(MakePair(e1, e2)));

            // Two variables are left symbolic: the unevaluated application itself is returned.
            if (e1.tag == TagVar && e2.tag == TagVar)
                return application;

            if (e1.tag == TagInt)
            {
                BigNum left = ((FpCore.Expression._Int)e1).IntValue2;
                // Both operands are integers, so the operator is computed on BigNum values; any
                // operator name not listed falls through to bottom.
                if (e2.tag == TagInt)
                {
                    BigNum right = ((FpCore.Expression._Int)e2).IntValue2;
                    switch (fct)
                    {
                        case "+":
                            return new FpCore.Expression._Int(left + right);
                        case "-":
                            return new FpCore.Expression._Int(left - right);
                        case "*":
                            return new FpCore.Expression._Int(left * right);
                        case "div":
                            return new FpCore.Expression._Int(left / right);
                    }
                }
                else if (fct == "+" &&
                         Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<BigNum>(left, BigNum.Parse("0")))
                {
                    return e2;
                }
            }

            throw new FpCore.Eval_bottomException(application);
        }

        /// <summary>
        /// Strict evaluation. Bottom, T and F are returned as they are. Variables and integers are
        /// rebuilt with the same payload. A sequence evaluates every element through EvalExpr. An
        /// application evaluates its argument before calling eval_fct, so an argument's failure
        /// comes out before the function is tried.
        /// </summary>
        public static FpCore.Expression eval(FpCore.Expression e)
        {
            switch (e.tag)
            {
                case TagBottom:
                case TagT:
                case TagF:
                    return e;
                case TagVar:
                    return new FpCore.Expression._Var(((FpCore.Expression._Var)e)._Var1);
                case TagInt:
                    return new FpCore.Expression._Int(((FpCore.Expression._Int)e).IntValue2);
                case TagSeq:
                    return new FpCore.Expression._Seq(Microsoft.FSharp.Collections.ListModule.map<FpCore.Expression, FpCore.Expression>(
                        new EvalExpr(), ((FpCore.Expression._Seq)e)._Seq1));
                case TagApp:
                    FpCore.Expression._App app = (FpCore.Expression._App)e;
                    return eval_fct(app._App1, eval(app._App2));
            }

            // Reached only for a tag outside the seven handled cases.
            throw new MatchFailureException("eval_original.fs", 66, 1);
        }

        /// <summary>
        /// Applies a function form to an argument. Every branch is inside one try, so an
        /// Eval_errorException passes on with its original data. Any other exception, including an
        /// Eval_bottomException thrown by a nested call, is rewrapped with this level's fct and e.
        /// That rewrapping means the bottom that escapes names the outermost application.
        /// </summary>
        public static FpCore.Expression eval_fct(FpCore.Function fct, FpCore.Expression e)
        {
            try
            {
                if (fct is FpCore.Function._Prim)
                    return eval_prim(((FpCore.Function._Prim)fct)._Prim1, e);

                // Selection is 1-based: SelectAt takes nth(Position - 1), so selector 2 on <a,b,c>
                // yields b. An out-of-range index fails inside match_seq and ends as bottom.
                if (fct is FpCore.Function._Sel)
                    return match_seq<FpCore.Expression>(e, new SelectAt(((FpCore.Function._Sel)fct).SelIndex2));

                // Counts from the right, also 1-based: nth(length - FromEnd), so 1 on <a,b,c>
                // picks index 2, which is c.
                if (fct is FpCore.Function._RSel)
                    return match_seq<FpCore.Expression>(e, new SelectFromRight(((FpCore.Function._RSel)fct).RSelIndex2));

                // A user function is looked up by name on each call and its definition is applied
                // to the same argument. Since the lookup happens at call time, a definition can
                // refer to itself.
                if (fct is FpCore.Function._User)
                {
                    string name = ((FpCore.Function._User)fct)._User1;
                    FpCore.Function definition;
                    try
                    {
                        definition = FpCore.get_user_def(name);
                    }
                    catch (Exception)
                    {
                        // A failed lookup becomes an Eval_errorException rather than bottom, so
                        // the outer handler passes it through unchanged.
                        throw new FpCore.Eval_errorException(new FpCore.Expression._App(fct, e));
                    }
                    return eval_fct(definition, e);
                }

                if (fct is FpCore.Function._ApplyToAll)
                    return eval(applyToAll(((FpCore.Function._ApplyToAll)fct)._ApplyToAll1, e));

                // Construction applies every listed function to the same e and collects the
                // results in order, e.g. [f,g]:x gives <f:x, g:x>.
                if (fct is FpCore.Function._Construction)
                    return new FpCore.Expression._Seq(Microsoft.FSharp.Collections.ListModule.map<FpCore.Function, FpCore.Expression>(
                        new ApplyFctTo(e), ((FpCore.Function._Construction)fct)._Construction1));

                if (fct is FpCore.Function._Composition)
                {
                    FpCore.Function._Composition composition = (FpCore.Function._Composition)fct;
                    // Composition2 runs first and its result feeds Composition1, which is
                    // right-to-left order: (f o g):x is f:(g:x).
                    return eval_fct(composition._Composition1, eval_fct(composition._Composition2, e));
                }

                if (fct is FpCore.Function._Condition)
                {
                    FpCore.Function._Condition condition = (FpCore.Function._Condition)fct;
                    // Only a result equal to T selects the then-branch; F and any other value (an
                    // integer, a sequence) select the else-branch.
                    if (IsTrue(eval_fct(condition._Condition1, e)))
                        return eval_fct(condition._Condition2, e);
                    return eval_fct(condition._Condition3, e);
                }

                // The constant's expression is evaluated and e is ignored, so the result does not
                // depend on the argument.
                if (fct is FpCore.Function._Constant)
                    return eval(((FpCore.Function._Constant)fct)._Constant1);

                if (fct is FpCore.Function._Bu)
                {
                    FpCore.Function._Bu bu = (FpCore.Function._Bu)fct;
                    // Binds the stored argument as the left element: bu f a applied to x evaluates
                    // f:<a, x>.
                    return eval_fct(bu.BuFunction2, new FpCore.Expression._Seq(MakePair(bu.BuArgument2, e)));
                }

                if (fct is FpCore.Function._While)
                {
                    FpCore.Function._While loop = (FpCore.Function._While)fct;
                    FpCore.Expression current = e;
                    // The predicate is re-applied to each new state; the loop continues only while
                    // it yields exactly T, and the final state is evaluated before being returned.
                    while (IsTrue(eval_fct(loop._While1, current)))
                    {
                        current = eval_fct(loop._While2, current);
                    }
                    return eval(current);
                }

                // Every other function kind is cast to _Insert. A kind that is not _Insert throws
                // InvalidCastException, which the general handler turns into bottom.
                return eval(insert(((FpCore.Function._Insert)fct)._Insert1, e));
            }
            catch (FpCore.Eval_errorException error)
            {
                // A new Eval_errorException is thrown with the same data, so user-lookup errors
                // are never converted to bottom by enclosing calls.
                throw new FpCore.Eval_errorException(error.data0);
            }
            catch (Exception)
            {
                throw new FpCore.Eval_bottomException(new FpCore.Expression._App(fct, e));
            }
        }

        /// <summary>
        /// Dispatches on the primitive name. Most primitives get a sequence and go through
        /// match_seq with a closure. Arithmetic, eq, and, and or first check for an exact
        /// two-element sequence through TryGetPair.
        /// </summary>
        public static FpCore.Expression eval_prim(string s, FpCore.Expression e)
        {
            switch (s)
            {
                case "+":
                case "-":
                case "*":
                case "div":
                case "�":
                {
                    FpCore.Expression first, second;
                    // Both operands are evaluated here before the arithmetic, since the argument
                    // elements may still be unevaluated applications such as those built by
                    // insert.
                    if (TryGetPair(e, out first, out second))
                        return eval_arith(s, eval(first), eval(second));
                    throw new MatchFailureException("eval_original.fs", 101, 10);
                }
                case "transpose":
                    return transpose(e);
                case "tl":
                    // Drops the first element; tl of an empty sequence fails inside match_seq.
                    return match_seq<FpCore.Expression>(e, new Tail());
                case "tlr":
                    // Drops the last element by reversing, taking the tail and reversing again.
                    return match_seq<FpCore.Expression>(e, new TailRight());
                case "distl":
                    // <y, <z1,z2>> gives <<y,z1>,<y,z2>>.
                    return match_seq<FpCore.Expression>(e, new DistributeLeft());
                case "distr":
                    // <<y1,y2>, z> gives <<y1,z>,<y2,z>>.
                    return match_seq<FpCore.Expression>(e, new DistributeRight());
                case "apndl":
                    // <y, <z1,z2>> gives <y,z1,z2>.
                    return match_seq<FpCore.Expression>(e, new AppendLeft());
                case "apndr":
                    // <<y1,y2>, z> gives <y1,y2,z>.
                    return match_seq<FpCore.Expression>(e, new AppendRight());
                case "rotl":
                {
                    if (e.tag != TagSeq)
                        throw new MatchFailureException("eval_original.fs", 110, 20);
                    // Moves the head to the end: <a,b,c> becomes <b,c,a>. An empty sequence
                    // rotates to itself.
                    ExprList._Cons items = ((FpCore.Expression._Seq)e)._Seq1 as ExprList._Cons;
                    if (items != null)
                        return new FpCore.Expression._Seq(Operators.op_Append<FpCore.Expression>(items.__Tail, Single(items.__Head)));
                    return new FpCore.Expression._Seq(ExprList.uniq_Empty);
                }
                case "rotr":
                {
                    if (e.tag != TagSeq)
                        throw new MatchFailureException("eval_original.fs", 111, 20);
                    ExprList items = ((FpCore.Expression._Seq)e)._Seq1;
                    if (items is ExprList._Empty)
                        return new FpCore.Expression._Seq(ExprList.uniq_Empty);
                    // Moves the last element to the front by working on the reversed list. For
                    // <a,b,c>: the reverse is <c,b,a>, its tail plus its head gives <b,a,c>, and
                    // reversing that gives <c,a,b>.
                    ExprList reversed = ListModule.rev<FpCore.Expression>(items);
                    return new FpCore.Expression._Seq(ListModule.rev<FpCore.Expression>(
                        Operators.op_Append<FpCore.Expression>(ListModule.tl<FpCore.Expression>(reversed),
                            Single(ListModule.hd<FpCore.Expression>(reversed)))));
                }
                case "reverse":
                    return match_seq<FpCore.Expression>(e, new ListReverse());
                case "length":
                    return match_seq<FpCore.Expression>(e, new ListLength());
                case "id":
                    return e;
                // T, F, integers and the empty sequence count as atoms. A non-empty sequence, and
                // any other tag such as a variable, bottom or an application, gives F.
                case "atom":
                    switch (e.tag)
                    {
                        case TagT:
                        case TagF:
                        case TagInt:
                            return FpCore.Expression.get_uniq_T();
                        case TagSeq:
                            return ((FpCore.Expression._Seq)e)._Seq1 is ExprList._Empty
                                ? FpCore.Expression.get_uniq_T()
                                : FpCore.Expression.get_uniq_F();
                        default:
                            return FpCore.Expression.get_uniq_F();
                    }
                case "eq":
                {
                    FpCore.Expression first, second;
                    if (!TryGetPair(e, out first, out second))
                        throw new MatchFailureException("eval_original.fs", 119, 17);
                    // Structural equality of the two elements as given, without evaluating them
                    // first.
                    return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<FpCore.Expression>(first, second)
                        ? FpCore.Expression.get_uniq_T()
                        : FpCore.Expression.get_uniq_F();
                }
                case "null":
                    // T only for the empty sequence; any other value, including non-sequences,
                    // gives F rather than failing.
                    return e.tag == TagSeq && ((FpCore.Expression._Seq)e)._Seq1 is ExprList._Empty
                        ? FpCore.Expression.get_uniq_T()
                        : FpCore.Expression.get_uniq_F();
                case "and":
                {
                    FpCore.Expression first, second;
                    if (!TryGetPair(e, out first, out second))
                        throw new MatchFailureException("eval_original.fs", 122, 17);
                    // Both sides are evaluated before the check, so there is no short-circuit. A
                    // side that is not T or F raises a match failure, which eval_fct turns into
                    // bottom.
                    FpCore.Expression left = eval(first);
                    FpCore.Expression right = eval(second);
                    if (!IsBool(left) || !IsBool(right))
                        throw new MatchFailureException("eval_original.fs", 123, 19);
                    return left.tag == TagT && right.tag == TagT
                        ? FpCore.Expression.get_uniq_T()
                        : FpCore.Expression.get_uniq_F();
                }
                case "or":
                {
                    FpCore.Expression first, second;
                    if (!TryGetPair(e, out first, out second))
                        throw new MatchFailureException("eval_original.fs", 125, 17);
                    // Same shape as "and": both sides are evaluated, and both must be T or F.
                    FpCore.Expression left = eval(first);
                    FpCore.Expression right = eval(second);
                    if (!IsBool(left) || !IsBool(right))
                        throw new MatchFailureException("eval_original.fs", 126, 19);
                    return left.tag == TagT || right.tag == TagT
                        ? FpCore.Expression.get_uniq_T()
                        : FpCore.Expression.get_uniq_F();
                }
                // Only T and F are accepted; anything else is a match failure.
                case "not":
                    if (e.tag == TagT)
                        return FpCore.Expression.get_uniq_F();
                    if (e.tag == TagF)
                        return FpCore.Expression.get_uniq_T();
                    throw new MatchFailureException("eval_original.fs", 128, 17);
                default:
                    // An unknown name raises Eval_bugException. eval_fct's general handler also
                    // rewraps this as bottom for the enclosing application.
                    throw new FpCore.Eval_bugException("Unknown primitive " + s);
            }
        }

        /// <summary>
        /// True only for a value structurally equal to T, so conditions and loops treat every non-T
        /// value as false.
        /// </summary>
        private static bool IsTrue(FpCore.Expression value)
        {
            return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<FpCore.Expression>(value,
                FpCore.Expression.get_uniq_T());
        }

        private static bool IsBool(FpCore.Expression value)
        {
            return value.tag == TagT || value.tag == TagF;
        }

        private static ExprList Single(FpCore.Expression item)
        {
            return new ExprList._Cons(item, ExprList.uniq_Empty);
        }

        private static ExprList MakePair(FpCore.Expression first, FpCore.Expression second)
        {
            return new ExprList._Cons(first, Single(second));
        }

        /// <summary>
        /// Succeeds only for a list of exactly two elements. Lists of length 0, 1 or 3+ return
        /// false with both outputs null.
        /// </summary>
        private static bool TryGetTwo(ExprList items, out FpCore.Expression first, out FpCore.Expression second)
        {
            ExprList._Cons cons = items as ExprList._Cons;
            if (cons != null)
            {
                ExprList._Cons rest = cons.__Tail as ExprList._Cons;
                if (rest != null && rest.__Tail is ExprList._Empty)
                {
                    first = cons.__Head;
                    second = rest.__Head;
                    return true;
                }
            }

            first = null;
            second = null;
            return false;
        }

        /// <summary>
        /// Like TryGetTwo, but first requires the expression to be a sequence; any other tag fails.
        /// </summary>
        private static bool TryGetPair(FpCore.Expression e, out FpCore.Expression first, out FpCore.Expression second)
        {
            if (e.tag == TagSeq)
                return TryGetTwo(((FpCore.Expression._Seq)e)._Seq1, out first, out second);

            first = null;
            second = null;
            return false;
        }

        [Serializable]
        internal class ListLength : Microsoft.FSharp.Core.FastFunc<ExprList, FpCore.Expression>
        {
            public override FpCore.Expression Invoke(ExprList l)
            {
                return new FpCore.Expression._Int(BigNum.FromInt(Microsoft.FSharp.Collections.ListModule.length<FpCore.Expression>(l)));
            }
        }

        [Serializable]
        internal class ListReverse : Microsoft.FSharp.Core.FastFunc<ExprList, FpCore.Expression>
        {
            public override FpCore.Expression Invoke(ExprList l)
            {
                return new FpCore.Expression._Seq(Microsoft.FSharp.Collections.ListModule.rev<FpCore.Expression>(l));
            }
        }

        [Serializable]
        internal class AppendRight : Microsoft.FSharp.Core.FastFunc<ExprList, FpCore.Expression>
        {
            public override FpCore.Expression Invoke(ExprList items)
            {
                FpCore.Expression first, second;
                if (TryGetTwo(items, out first, out second) && first.tag == TagSeq)
                {
                    return new FpCore.Expression._Seq(Operators.op_Append<FpCore.Expression>(
                        ((FpCore.Expression._Seq)first)._Seq1, Single(second)));
                }

                throw new Microsoft.FSharp.Core.MatchFailureException("eval_original.fs", 109, 36);
            }
        }

        [Serializable]
        internal class AppendLeft : Microsoft.FSharp.Core.FastFunc<ExprList, FpCore.Expression>
        {
            public override FpCore.Expression Invoke(ExprList items)
            {
                FpCore.Expression first, second;
                if (TryGetTwo(items, out first, out second) && second.tag == TagSeq)
                {
                    return new FpCore.Expression._Seq(new ExprList._Cons(first, ((FpCore.Expression._Seq)second)._Seq1));
                }

                throw new Microsoft.FSharp.Core.MatchFailureException("eval_original.fs", 108, 36);
            }
        }

        [Serializable]
        internal class DistributeRight : Microsoft.FSharp.Core.FastFunc<ExprList, FpCore.Expression>
        {
            public override FpCore.Expression Invoke(ExprList items)
            {
                FpCore.Expression first, second;
                if (TryGetTwo(items, out first, out second) && first.tag == TagSeq)
                {
                    return new FpCore.Expression._Seq(Microsoft.FSharp.Collections.ListModule.map<FpCore.Expression, FpCore.Expression>(
                        new PairWithRight(second), ((FpCore.Expression._Seq)first)._Seq1));
                }

                throw new Microsoft.FSharp.Core.MatchFailureException("eval_original.fs", 107, 34);
            }
        }

        [Serializable]
        internal class PairWithRight : Microsoft.FSharp.Core.FastFunc<FpCore.Expression, FpCore.Expression>
        {
            public FpCore.Expression Right;
            public PairWithRight(FpCore.Expression right)
            {
                this.Right = right;
            }

            public override FpCore.Expression Invoke(FpCore.Expression yi)
            {
                return new FpCore.Expression._Seq(MakePair(yi, Right));
            }
        }

        [Serializable]
        internal class DistributeLeft : Microsoft.FSharp.Core.FastFunc<ExprList, FpCore.Expression>
        {
            public override FpCore.Expression Invoke(ExprList items)
            {
                FpCore.Expression first, second;
                if (TryGetTwo(items, out first, out second) && second.tag == TagSeq)
                {
                    return new FpCore.Expression._Seq(Microsoft.FSharp.Collections.ListModule.map<FpCore.Expression, FpCore.Expression>(
                        new PairWithLeft(first), ((FpCore.Expression._Seq)second)._Seq1));
                }

                throw new Microsoft.FSharp.Core.MatchFailureException("eval_original.fs", 106, 34);
            }
        }

        [Serializable]
        internal class PairWithLeft : Microsoft.FSharp.Core.FastFunc<FpCore.Expression, FpCore.Expression>
        {
            public FpCore.Expression Left;
            public PairWithLeft(FpCore.Expression left)
            {
                this.Left = left;
            }

            public override FpCore.Expression Invoke(FpCore.Expression zi)
            {
                return new FpCore.Expression._Seq(MakePair(Left, zi));
            }
        }

        [Serializable]
        internal class TailRight : Microsoft.FSharp.Core.FastFunc<ExprList, FpCore.Expression>
        {
            public override FpCore.Expression Invoke(ExprList l)
            {
                return new FpCore.Expression._Seq(Microsoft.FSharp.Collections.ListModule.rev<FpCore.Expression>(
                    Microsoft.FSharp.Collections.ListModule.tl<FpCore.Expression>(
                        Microsoft.FSharp.Collections.ListModule.rev<FpCore.Expression>(l))));
            }
        }

        [Serializable]
        internal class Tail : Microsoft.FSharp.Core.FastFunc<ExprList, FpCore.Expression>
        {
            public override FpCore.Expression Invoke(ExprList l)
            {
                return new FpCore.Expression._Seq(Microsoft.FSharp.Collections.ListModule.tl<FpCore.Expression>(l));
            }
        }

        [Serializable]
        internal class SelectFromRight : Microsoft.FSharp.Core.FastFunc<ExprList, FpCore.Expression>
        {
            public int FromEnd;
            public SelectFromRight(int fromEnd)
            {
                this.FromEnd = fromEnd;
            }

            public override FpCore.Expression Invoke(ExprList l)
            {
                return Microsoft.FSharp.Collections.ListModule.nth<FpCore.Expression>(l,
                    Microsoft.FSharp.Collections.ListModule.length<FpCore.Expression>(l) - FromEnd);
            }
        }

        [Serializable]
        internal class SelectAt : Microsoft.FSharp.Core.FastFunc<ExprList, FpCore.Expression>
        {
            public int Position;
            public SelectAt(int position)
            {
                this.Position = position;
            }

            public override FpCore.Expression Invoke(ExprList l)
            {
                return Microsoft.FSharp.Collections.ListModule.nth<FpCore.Expression>(l, Position - 1);
            }
        }

        [Serializable]
        internal class ApplyFctTo : Microsoft.FSharp.Core.FastFunc<FpCore.Function, FpCore.Expression>
        {
            public FpCore.Expression Input;
            public ApplyFctTo(FpCore.Expression input)
            {
                this.Input = input;
            }

            public override FpCore.Expression Invoke(FpCore.Function o)
            {
                return FpEval.eval_fct(o, Input);
            }
        }

        [Serializable]
        internal class EvalExpr : Microsoft.FSharp.Core.FastFunc<FpCore.Expression, FpCore.Expression>
        {
            public override FpCore.Expression Invoke(FpCore.Expression e)
            {
                return FpEval.eval(e);
            }
        }

        [Serializable]
        internal class TransposeLists : Microsoft.FSharp.Core.OptimizedClosures.FastFunc2<ExprList, ExprList, ExprList>
        {
            public override ExprList Invoke(ExprList acc, ExprList args)
            {
                while (true)
                {
                    ExprList._Cons rows = args as ExprList._Cons;
                    if (rows == null)
                    {
                        return Microsoft.FSharp.Collections.ListModule.rev<FpCore.Expression>(acc);
                    }

                    // Only the first row is checked for emptiness; a shorter later row makes hd or
                    // tl throw during mapping.
                    if (rows.__Head.tag == TagSeq && ((FpCore.Expression._Seq)rows.__Head)._Seq1 is ExprList._Empty)
                    {
                        return Microsoft.FSharp.Collections.ListModule.rev<FpCore.Expression>(acc);
                    }

                    ExprList rests = Microsoft.FSharp.Collections.ListModule.map<FpCore.Expression, FpCore.Expression>(new TailOfSeq(), args);
                    ExprList heads = Microsoft.FSharp.Collections.ListModule.map<FpCore.Expression, FpCore.Expression>(new HeadOfSeq(), args);
                    // Rows are consed onto acc, so acc is in reverse order, which is why both
                    // exits reverse it.
                    acc = new ExprList._Cons(new FpCore.Expression._Seq(heads), acc);
                    args = rests;
                }
            }
        }

        [Serializable]
        internal class HeadOfSeq : Microsoft.FSharp.Core.FastFunc<FpCore.Expression, FpCore.Expression>
        {
            public override FpCore.Expression Invoke(FpCore.Expression item)
            {
                if (item.tag == TagSeq)
                {
                    return Microsoft.FSharp.Collections.ListModule.hd<FpCore.Expression>(((FpCore.Expression._Seq)item)._Seq1);
                }

                throw new Microsoft.FSharp.Core.MatchFailureException("eval_original.fs", 32, 27);
            }
        }

        [Serializable]
        internal class TailOfSeq : Microsoft.FSharp.Core.FastFunc<FpCore.Expression, FpCore.Expression>
        {
            public override FpCore.Expression Invoke(FpCore.Expression item)
            {
                if (item.tag == TagSeq)
                {
                    return new FpCore.Expression._Seq(Microsoft.FSharp.Collections.ListModule.tl<FpCore.Expression>(((FpCore.Expression._Seq)item)._Seq1));
                }

                throw new Microsoft.FSharp.Core.MatchFailureException("eval_original.fs", 33, 27);
            }
        }

        [Serializable]
        internal class InsertStep : Microsoft.FSharp.Core.OptimizedClosures.FastFunc2<FpCore.Expression, FpCore.Expression, FpCore.Expression>
        {
            public FpCore.Function fct;
            public InsertStep(FpCore.Function fct)
            {
                this.fct = fct;
            }

            public override FpCore.Expression Invoke(FpCore.Expression expr, FpCore.Expression e)
            {
                if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<FpCore.Expression>(expr,
                    FpCore.Expression.get_uniq_Void()))
                {
                    return e;
                }

                return new FpCore.Expression._App(fct, new FpCore.Expression._Seq(MakePair(e, expr)));
            }
        }

        [Serializable]
        internal class MakeApp : Microsoft.FSharp.Core.FastFunc<FpCore.Expression, FpCore.Expression>
        {
            public FpCore.Function fct;
            public MakeApp(FpCore.Function fct)
            {
                this.fct = fct;
            }

            public override FpCore.Expression Invoke(FpCore.Expression e)
            {
                return new FpCore.Expression._App(fct, e);
            }
        }
    }
}
