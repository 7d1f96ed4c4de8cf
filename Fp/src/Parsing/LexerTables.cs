using System.Collections.Generic;
using Microsoft.FSharp.Text.Lexing;

namespace Parsing
{
  /// <summary>
  /// The tables of Fp_lexer: Transitions (a row per state, a column per byte and one for the end
  /// of input), Actions, each state's action, and Tables, the two as AsciiTables. The token
  /// classes are those of the FP language; the longest match wins, and where a keyword and a
  /// name match the same text the keyword's action does.
  /// </summary>
  internal static class LexerTables
  {
    private const string Digits = "0123456789";
    private const string Small = "abcdefghijklmnopqrstuvwxyz";
    private const string Capital = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

    private static readonly Dictionary<string, int> keywords = new Dictionary<string, int>
    {
      { "div", 3 }, { "tl", 3 }, { "tlr", 3 }, { "id", 3 }, { "atom", 3 }, { "eq", 3 }, { "null", 3 },
      { "reverse", 3 }, { "distl", 3 }, { "distr", 3 }, { "length", 3 }, { "transpose", 3 }, { "and", 3 },
      { "or", 3 }, { "not", 3 }, { "apndl", 3 }, { "apndr", 3 }, { "rotl", 3 }, { "rotr", 3 },
      { "o", 14 }, { "bu", 18 }, { "while", 19 }, { "T", 20 }, { "F", 21 }, { "Def", 23 }, { "Undef", 24 }, { "Show", 25 }
    };

    private static readonly List<ushort[]> rows = new List<ushort[]>();
    private static readonly List<ushort> accepts = new List<ushort>();
    // Fp_lexer starts every token in state 0.
    private static readonly int start = State(ushort.MaxValue);
    private static readonly int variable = State(29);
    private static readonly int ident = State(30);

    internal static readonly ushort[][] Transitions;
    internal static readonly ushort[] Actions;
    internal static readonly AsciiTables Tables;

    static LexerTables()
    {
      Edge(variable, Small + Capital + Digits, variable);
      Edge(ident, Small + Capital + Digits + "_", ident);
      Edge(start, " \t\r", State(0));
      Edge(start, "\n", State(1));
      rows[start][256] = (ushort)State(2);
      Edge(start, "+*", State(3));
      int minus = State(3);
      Edge(start, "-", minus);
      string singles = ":()<>[],;@";
      for (int i = 0; i < singles.Length; i++)
        Edge(start, singles.Substring(i, 1), State(4 + i));
      Edge(minus, ">", State(15));
      Edge(start, "%", State(16));
      Edge(start, "/", State(17));
      Edge(start, "=", State(22));
      int number = State(28);
      Edge(start, Digits, number);
      Edge(number, Digits, number);
      Edge(number, "s", State(26));
      Edge(number, "r", State(27));
      int negative = State(28);
      Edge(minus, Digits, negative);
      Edge(negative, Digits, negative);
      int text = State(ushort.MaxValue);
      Edge(start, "\"", text);
      for (int c = 0; c < 256; c++)
        rows[text][c] = (ushort)(c == '"' ? State(31) : text);
      foreach (char c in Small + Capital)
        Edge(start, c.ToString(), Word(c.ToString()));
      Transitions = rows.ToArray();
      Actions = accepts.ToArray();
      Tables = AsciiTables.Create(Transitions, Actions);
    }

    /// <summary>Adds a state with no transitions and the given action.</summary>
    private static int State(int action)
    {
      ushort[] row = new ushort[257];
      System.Array.Fill(row, ushort.MaxValue);
      rows.Add(row);
      accepts.Add((ushort)action);
      return rows.Count - 1;
    }

    private static void Edge(int from, string chars, int to)
    {
      foreach (char c in chars)
        rows[from][c] = (ushort)to;
    }

    /// <summary>
    /// The state after a word that starts as given: a state of its own while the word is the
    /// start of a keyword, else the state of a name (Lident after a small letter, Lvar after a
    /// capital).
    /// </summary>
    private static int Word(string prefix)
    {
      bool small = Small.Contains(prefix[0]);
      bool inKeyword = false;
      foreach (string keyword in keywords.Keys)
        inKeyword |= keyword.StartsWith(prefix, System.StringComparison.Ordinal);
      if (!inKeyword)
        return small ? ident : variable;
      int action;
      int state = State(keywords.TryGetValue(prefix, out action) ? action : small ? 30 : 29);
      foreach (char c in Small + Capital + Digits + (small ? "_" : ""))
        rows[state][c] = (ushort)Word(prefix + c);
      return state;
    }
  }
}
