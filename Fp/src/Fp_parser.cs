/*
 * Parses one line of FP source into FpCore trees by recursive descent. Line pulls tokens from the
 * lexer into an array that ends with the end-of-line token. A Parser walks that array with a
 * single position that Next, Accept and Expect advance. The entry points exp and cmd each parse
 * the whole line and reject leftover tokens. Exp tries a function application first and, if that
 * throws FormatException, rewinds and parses an object instead.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Math;
using Microsoft.FSharp.Text.Lexing;
using Fp;

/// <summary>
/// The FP language's parser: the tokens Fp_lexer builds and the entry points exp (one expression
/// line) and cmd (one command line). A line that does not parse throws FormatException.
/// </summary>
public static class Fp_parser
{
  /// <summary>
  /// Accept and Line compare tokens with the record's value equality, so any _Sym whose Text
  /// matches counts as the same token as these instances.
  /// </summary>
  public abstract record token
  {
    public static readonly token uniq_Leol = new _Sym("end of line");
    public static readonly token uniq_Leval = new _Sym(":");
    public static readonly token uniq_Lpar = new _Sym("(");
    public static readonly token uniq_Rpar = new _Sym(")");
    public static readonly token uniq_Lang = new _Sym("<");
    public static readonly token uniq_Rang = new _Sym(">");
    public static readonly token uniq_Lsqu = new _Sym("[");
    public static readonly token uniq_Rsqu = new _Sym("]");
    public static readonly token uniq_Lcom = new _Sym(",");
    public static readonly token uniq_Lscl = new _Sym(";");
    public static readonly token uniq_Lapplytoall = new _Sym("@");
    public static readonly token uniq_Lo = new _Sym("o");
    public static readonly token uniq_Lcond = new _Sym("->");
    public static readonly token uniq_Lcst = new _Sym("%");
    public static readonly token uniq_Lins = new _Sym("/");
    public static readonly token uniq_Lbu = new _Sym("bu");
    public static readonly token uniq_Lwhile = new _Sym("while");
    public static readonly token uniq_LT = new _Sym("T");
    public static readonly token uniq_LF = new _Sym("F");
    public static readonly token uniq_Laff = new _Sym("=");
    public static readonly token uniq_LDef = new _Sym("Def");
    public static readonly token uniq_LUndef = new _Sym("Undef");
    public static readonly token uniq_LShow = new _Sym("Show");

    public sealed record _Sym(string Text) : token;
    public sealed record _Lprim(string _Lprim1) : token;
    public sealed record _Ls(int _Ls1) : token;
    public sealed record _Lr(int _Lr1) : token;
    public sealed record _Lint(int _Lint1) : token;
    public sealed record _Lvar(string _Lvar1) : token;
    public sealed record _Lident(string _Lident1) : token;
    public sealed record _Lstr(string _Lstr1) : token;
  }

  /// <summary>
  /// The expression must use the whole line. Tokens after it fail Expect(uniq_Leol) with a
  /// FormatException.
  /// </summary>
  public static FpCore.Expression exp<T>(FastFunc<LexBuffer<T>, token> lexer, LexBuffer<T> lexbuf)
  {
    Parser parser = new Parser(Line(lexer, lexbuf));
    FpCore.Expression e = parser.Exp();
    parser.Expect(token.uniq_Leol);
    return e;
  }

  public static FpCore.FpCommand cmd<T>(FastFunc<LexBuffer<T>, token> lexer, LexBuffer<T> lexbuf)
  {
    // Cmd checks the end of line itself, so nothing more is needed here.
    return new Parser(Line(lexer, lexbuf)).Cmd();
  }

  /// <summary>The tokens of one line, up to and with its end.</summary>
  private static token[] Line<T>(FastFunc<LexBuffer<T>, token> lexer, LexBuffer<T> lexbuf)
  {
    // The loop reads at least one token and stops right after the end-of-line token. That token is
    // therefore always the array's last element, which At relies on.
    System.Collections.Generic.List<token> tokens = new System.Collections.Generic.List<token>();
    do
      tokens.Add(lexer.Invoke(lexbuf));
    while (tokens[tokens.Count - 1] != token.uniq_Leol);
    return tokens.ToArray();
  }

  private sealed class Parser
  {
    private readonly token[] tokens;
    private int pos;

    public Parser(token[] tokens)
    {
      this.tokens = tokens;
    }

    /// <summary>The current token's index; past the end of the line, the end's.</summary>
    private int At
    {
      // Clamping means any read past the end sees the end-of-line token again. For example, with 3
      // tokens and pos 5, At is 2.
      get { return Math.Min(pos, tokens.Length - 1); }
    }

    private token Next()
    {
      token t = tokens[At];
      // pos grows even past the end. Exp saves and restores pos itself, not At, so rewinding stays
      // exact.
      pos++;
      return t;
    }

    private bool Accept(token t)
    {
      // A token that does not match is left unconsumed, so the caller can test other alternatives.
      if (tokens[At] != t)
        return false;
      pos++;
      return true;
    }

    public void Expect(token t)
    {
      if (!Accept(t))
        throw Error();
    }

    private Exception Error()
    {
      // The message gives the clamped index of the token where parsing stopped.
      return new FormatException("parse error at token " + At);
    }

    /// <summary>item {"," item}, then the closing token.</summary>
    private List<T> Items<T>(Func<T> item, token close)
    {
      // Items always parses at least one item. Callers that allow an empty list, such as "<>",
      // must check for the closing token first.
      System.Collections.Generic.List<T> items = new System.Collections.Generic.List<T>();
      do
        items.Add(item());
      while (Accept(token.uniq_Lcom));
      Expect(close);
      return List<T>.Of(items);
    }

    public FpCore.FpCommand Cmd()
    {
      FpCore.FpCommand command;
      // The keywords are tested before falling back to an expression, so a line starting with Def,
      // Undef or Show is always a command.
      if (Accept(token.uniq_LDef))
      {
        string name = Ident();
        Expect(token.uniq_Laff);
        command = new FpCore.FpCommand._Def(name, Fct());
      }
      else if (Accept(token.uniq_LUndef))
        command = new FpCore.FpCommand._Undef(Ident());
      else if (Accept(token.uniq_LShow))
        command = new FpCore.FpCommand._Show(Ident());
      else
        command = new FpCore.FpCommand._Exp(Exp());
      Expect(token.uniq_Leol);
      return command;
    }

    private string Ident()
    {
      // Next consumes the token even when it is not an identifier, so the error index points one
      // past it.
      if (Next() is token._Lident name)
        return name._Lident1;
      throw Error();
    }

    /// <summary>fct ":" exp, or else an object.</summary>
    public FpCore.Expression Exp()
    {
      // Keeps the starting position so a failed function parse can be undone.
      int start = pos;
      try
      {
        FpCore.Function f = Fct();
        Expect(token.uniq_Leval);
        // The right operand is another Exp, so "f : g : x" becomes App(f, App(g, x)).
        return new FpCore.Expression._App(f, Exp());
      }
      catch (FormatException)
      {
        // Any FormatException from the attempt, including ones from deeper nested expressions,
        // leads here. The parser then reparses from start as an object. For example, "<1,2>" fails
        // in Unary at "<" and then parses as a sequence.
        pos = start;
        return Object();
      }
    }

    private FpCore.Expression Object()
    {
      token t = Next();
      switch (t)
      {
        case token._Lint integer:
          return new FpCore.Expression._Int(BigNum.FromInt(integer._Lint1));
        case token._Lvar variable:
          return new FpCore.Expression._Var(variable._Lvar1);
        case token._Lstr text:
          return new FpCore.Expression._Var(text._Lstr1);
      }
      if (t == token.uniq_LT)
        return FpCore.Expression.uniq_T;
      if (t == token.uniq_LF)
        return FpCore.Expression.uniq_F;
      if (t == token.uniq_Lang)
        return new FpCore.Expression._Seq(Accept(token.uniq_Rang) ? List<FpCore.Expression>.uniq_Empty : Items(Exp, token.uniq_Rang));
      if (t == token.uniq_Lpar)
      {
        FpCore.Expression e = Exp();
        Expect(token.uniq_Rpar);
        return e;
      }
      throw Error();
    }

    /// <summary>comp, or comp "->" fct ";" fct.</summary>
    private FpCore.Function Fct()
    {
      FpCore.Function predicate = Comp();
      // Without "->" the composition is returned as is.
      if (!Accept(token.uniq_Lcond))
        return predicate;
      FpCore.Function whenTrue = Fct();
      Expect(token.uniq_Lscl);
      // The false branch is a full Fct, so "p -> f ; q -> g ; h" nests the second condition inside
      // the first condition's false branch.
      return new FpCore.Function._Condition(predicate, whenTrue, Fct());
    }

    /// <summary>unary {"o" unary}, nested to the right.</summary>
    private FpCore.Function Comp()
    {
      FpCore.Function f = Unary();
      // Recursing on Comp nests to the right: "f o g o h" gives Composition(f, Composition(g, h)).
      return Accept(token.uniq_Lo) ? new FpCore.Function._Composition(f, Comp()) : f;
    }

    private FpCore.Function Unary()
    {
      // The prefix forms take a single Unary, so they bind tighter than "o". For example, "@f o g"
      // gives Composition(ApplyToAll(f), g).
      if (Accept(token.uniq_Lapplytoall))
        return new FpCore.Function._ApplyToAll(Unary());
      if (Accept(token.uniq_Lins))
        return new FpCore.Function._Insert(Unary());
      // The constant's operand is an object, not a function.
      if (Accept(token.uniq_Lcst))
        return new FpCore.Function._Constant(Object());
      if (Accept(token.uniq_Lbu))
      {
        FpCore.Function f = Unary();
        // bu takes a function and then an object, in that order.
        return new FpCore.Function._Bu(f, Object());
      }
      if (Accept(token.uniq_Lwhile))
      {
        FpCore.Function predicate = Unary();
        // while takes two unaries: first the predicate, then the body.
        return new FpCore.Function._While(predicate, Unary());
      }
      token t = Next();
      switch (t)
      {
        case token._Lprim prim:
          return new FpCore.Function._Prim(prim._Lprim1);
        case token._Ls sel:
          return new FpCore.Function._Sel(sel._Ls1);
        case token._Lr rsel:
          return new FpCore.Function._RSel(rsel._Lr1);
        case token._Lident name:
          return new FpCore.Function._User(name._Lident1);
      }
      if (t == token.uniq_Lsqu)
        return new FpCore.Function._Construction(Items(Fct, token.uniq_Rsqu));
      if (t == token.uniq_Lpar)
      {
        // Parentheses allow a full Fct wherever a Unary is expected.
        FpCore.Function f = Fct();
        Expect(token.uniq_Rpar);
        return f;
      }
      throw Error();
    }
  }
}
