/*
 * Maps input text to parser tokens using shared automaton tables. `lexer` always starts the table
 * interpreter in state 0. The interpreter returns the index of the matched rule, and a switch
 * turns that index into a token, taking the lexeme text for names, numbers, selectors and strings.
 */
using OCamlLexing = Microsoft.FSharp.Compatibility.OCaml.Lexing;
using Microsoft.FSharp.Text.Lexing;

public static class Fp_lexer
{
  /// <summary>
  /// Drops the first and last character, e.g. a five-character lexeme `"abc"` with its quote marks
  /// becomes `abc`. A lexeme shorter than two characters throws.
  /// </summary>
  public static string string_chars(string s)
  {
    return s.Substring(1, s.Length - 2);
  }

  /// <summary>
  /// Drops the final character and parses the rest, e.g. "12x" gives 12. `int.Parse` throws on
  /// non-digits or overflow.
  /// </summary>
  public static int int_sel(string s)
  {
    return int.Parse(s.Substring(0, s.Length - 1));
  }

  /// <summary>
  /// Each getter returns the shared table held in `Parsing.LexerTables`.
  /// </summary>
  public static ushort[][] trans { get { return Parsing.LexerTables.Transitions; } }
  public static ushort[] actions { get { return Parsing.LexerTables.Actions; } }
  public static AsciiTables __fslex_tables { get { return Parsing.LexerTables.Tables; } }

  public static T __fslex_dummy<T>()
  {
    while (true)
    {
    }
  }

  public static Fp_parser.token lexer(LexBuffer<byte> lexbuf)
  {
    return __fslex_lexer(0, lexbuf);
  }

  public static Fp_parser.token __fslex_lexer(int __fslex_state, LexBuffer<byte> lexbuf)
  {
    // `Interpret` consumes the longest match from `lexbuf` and returns its rule index.
    switch (__fslex_tables.Interpret(__fslex_state, lexbuf))
    {
      case 0:
        // Rule 0 yields no token: the matched text is skipped and lexing restarts in state 0,
        // recursing once per skipped run.
        return lexer(lexbuf);
      case 1:
        return Fp_parser.token.uniq_Leol;
      case 2:
        return Fp_parser.token.uniq_Leol;
      case 3:
        return new Fp_parser.token._Lprim(OCamlLexing.lexeme(lexbuf));
      case 4:
        return Fp_parser.token.uniq_Leval;
      case 5:
        return Fp_parser.token.uniq_Lpar;
      case 6:
        return Fp_parser.token.uniq_Rpar;
      case 7:
        return Fp_parser.token.uniq_Lang;
      case 8:
        return Fp_parser.token.uniq_Rang;
      case 9:
        return Fp_parser.token.uniq_Lsqu;
      case 10:
        return Fp_parser.token.uniq_Rsqu;
      case 11:
        return Fp_parser.token.uniq_Lcom;
      case 12:
        return Fp_parser.token.uniq_Lscl;
      case 13:
        return Fp_parser.token.uniq_Lapplytoall;
      case 14:
        return Fp_parser.token.uniq_Lo;
      case 15:
        return Fp_parser.token.uniq_Lcond;
      case 16:
        return Fp_parser.token.uniq_Lcst;
      case 17:
        return Fp_parser.token.uniq_Lins;
      case 18:
        return Fp_parser.token.uniq_Lbu;
      case 19:
        return Fp_parser.token.uniq_Lwhile;
      case 20:
        return Fp_parser.token.uniq_LT;
      case 21:
        return Fp_parser.token.uniq_LF;
      case 22:
        return Fp_parser.token.uniq_Laff;
      case 23:
        return Fp_parser.token.uniq_LDef;
      case 24:
        return Fp_parser.token.uniq_LUndef;
      case 25:
        return Fp_parser.token.uniq_LShow;
      case 26:
        // Selector tokens carry the number parsed by `int_sel` from the lexeme.
        return new Fp_parser.token._Ls(int_sel(OCamlLexing.lexeme(lexbuf)));
      case 27:
        return new Fp_parser.token._Lr(int_sel(OCamlLexing.lexeme(lexbuf)));
      case 28:
        // Integer literals are parsed as `int`, so literals too large for `int` throw here.
        return new Fp_parser.token._Lint(int.Parse(OCamlLexing.lexeme(lexbuf)));
      case 29:
        return new Fp_parser.token._Lvar(OCamlLexing.lexeme(lexbuf));
      case 30:
        return new Fp_parser.token._Lident(OCamlLexing.lexeme(lexbuf));
      case 31:
        return new Fp_parser.token._Lstr(string_chars(OCamlLexing.lexeme(lexbuf)));
      default:
        // A rule index with no case here is reported as a generic lexer exception.
        throw new System.Exception("lexer");
    }
  }
}
