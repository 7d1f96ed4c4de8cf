// Stand-in for the old F# runtime's text support: Printf.sprintf with its Format type
// (Microsoft.FSharp.Text), the lexer buffer and table interpreter (Microsoft.FSharp.Text.Lexing)
// and the OCaml-style Lexing module (Microsoft.FSharp.Compatibility.OCaml). Only what the
// interpreter calls is here.
using System;
using System.Text;
using Microsoft.FSharp.Core;

namespace Microsoft.FSharp.Text
{
    public class Format<TPrinter, TState, TResidue, TResult>
    {
        public readonly string Value;

        public Format(string value)
        {
            Value = value;
        }
    }

    public class Format<TPrinter, TState, TResidue, TResult, TTuple> : Format<TPrinter, TState, TResidue, TResult>
    {
        public Format(string value) : base(value)
        {
        }
    }

    public static class Printf
    {
        /// <summary>
        /// Formats to a string. Each %s (the one conversion the callers use) takes one more string
        /// argument, so the result is a string or a curried function of strings, as T says.
        /// </summary>
        public static T sprintf<T>(Format<T, Unit, string, string> format)
        {
            string[] pieces = format.Value.Split("%s");
            return (T)Curry(typeof(T), pieces, 0, pieces[0]);
        }

        private static object Curry(Type type, string[] pieces, int filled, string text)
        {
            if (type == typeof(string))
                return text;
            Type hole = typeof(Hole<>).MakeGenericType(type.GetGenericArguments()[1]);
            return Activator.CreateInstance(hole, pieces, filled, text);
        }

        private sealed class Hole<TResult> : FastFunc<string, TResult>
        {
            private readonly string[] pieces;
            private readonly int filled;
            private readonly string text;

            public Hole(string[] pieces, int filled, string text)
            {
                this.pieces = pieces;
                this.filled = filled;
                this.text = text;
            }

            public override TResult Invoke(string arg)
            {
                return (TResult)Curry(typeof(TResult), pieces, filled + 1, text + arg + pieces[filled + 1]);
            }
        }
    }
}

namespace Microsoft.FSharp.Text.Lexing
{
    /// <summary>The input being lexed and the bounds of the last lexeme.</summary>
    public class LexBuffer<T>
    {
        public readonly T[] Buffer;
        public int StartPos;
        public int EndPos;

        public LexBuffer(T[] buffer)
        {
            Buffer = buffer;
        }
    }

    /// <summary>
    /// Runs a lexer automaton. trans[state][c] is the next state on byte c (column 256: end of
    /// input), accept[state] the action of an accepting state; ushort.MaxValue means none. The
    /// longest match wins.
    /// </summary>
    public sealed class AsciiTables
    {
        private readonly ushort[][] trans;
        private readonly ushort[] accept;

        private AsciiTables(ushort[][] trans, ushort[] accept)
        {
            this.trans = trans;
            this.accept = accept;
        }

        public static AsciiTables Create(ushort[][] trans, ushort[] accept)
        {
            return new AsciiTables(trans, accept);
        }

        /// <summary>Matches the next lexeme from the given state and returns its action.</summary>
        public int Interpret(int state, LexBuffer<byte> lexbuf)
        {
            int action = -1;
            int pos = lexbuf.StartPos = lexbuf.EndPos;
            while (true)
            {
                if (accept[state] != ushort.MaxValue)
                {
                    action = accept[state];
                    lexbuf.EndPos = pos;
                }
                if (pos > lexbuf.Buffer.Length)
                    break;
                int next = trans[state][pos < lexbuf.Buffer.Length ? lexbuf.Buffer[pos] : 256];
                if (next == ushort.MaxValue)
                    break;
                state = next;
                pos++;
            }
            if (action < 0)
                throw new Exception("unrecognized input at position " + lexbuf.StartPos);
            return action;
        }
    }
}

namespace Microsoft.FSharp.Compatibility.OCaml
{
    using Microsoft.FSharp.Text.Lexing;

    public static class Lexing
    {
        public static LexBuffer<byte> from_string(string text)
        {
            return new LexBuffer<byte>(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>The text of the last lexeme.</summary>
        public static string lexeme(LexBuffer<byte> lexbuf)
        {
            int end = System.Math.Min(lexbuf.EndPos, lexbuf.Buffer.Length);
            return Encoding.UTF8.GetString(lexbuf.Buffer, lexbuf.StartPos, end - lexbuf.StartPos);
        }
    }
}
