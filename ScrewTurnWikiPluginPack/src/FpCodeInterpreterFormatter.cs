/*
 * Wraps each <fpcode>…</fpcode> block of a page in nowiki tags during phase 1. In phase 3 it
 * replaces each block with an HTML template that holds the block's escaped code and numbered
 * element ids. Both phases run only when the context has a page, and phase 2 is not requested.
 */
using System;
using System.Collections.Generic;
using ScrewTurn.Wiki.PluginFramework;

namespace ScrewTurn.Wiki.PluginPack {
  public class FpCodeInterpreterFormatter : IFormatterProvider {
    private System.Text.RegularExpressions.Regex fpcode = new System.Text.RegularExpressions.Regex(@"\<fpcode\>(.|\n|\r)*?\<\/fpcode\>", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.CultureInvariant | System.Text.RegularExpressions.RegexOptions.IgnoreCase);

    #region IFormatterProvider Members

    public bool PerformPhase1 {
      get { return true; }
    }

    public bool PerformPhase2 {
      get { return false; }
    }

    public bool PerformPhase3 {
      get { return true; }
    }

    public string Format(string raw, ContextInformation context, FormattingPhase phase) {
      if (phase == FormattingPhase.Phase1 && context.Page != null) {
        System.Text.RegularExpressions.Match m = fpcode.Match(raw);
        while (m.Success) {
          raw = raw.Insert(m.Index, @"<nowiki>");
          raw = raw.Insert(m.Index + m.Length + 8, @"</nowiki>");
          // Index plus 16 lies just past the wrapped block's own opening tag, so the same block is
          // not matched again.
          m = fpcode.Match(raw, m.Index + 16);
        }
        return raw;
      } else if (phase == FormattingPhase.Phase3 && context.Page != null) {
        int i = 0;
        System.Text.RegularExpressions.Match m = fpcode.Match(raw);
        while (m.Success) {
          raw = raw.Remove(m.Index, m.Length);
          // Skips the 8-character opening tag and the 9-character closing tag, then escapes the
          // code so it can sit inside markup.
          string fpc = System.Security.SecurityElement.Escape(m.Value.Substring(8, m.Length - 17));
          // Each block gets its own ids from the counter; for example, the second block gets
          // fpsldiv1 and fpsl1. Searching again from the start works because the matched text was
          // removed.
          raw = raw.Insert(m.Index, FPAdditionalProviders.interpreter.SilverlightHTML
            .Replace("DIVID", "fpsldiv" + i).Replace("SLID", "fpsl" + i)
            .Replace("{FPCODE}", fpc));
          m = fpcode.Match(raw);
          i++;
        }
        return raw;
      }
      return raw;
    }

    public void Init(IHost host, string config) {
    }

    public void Shutdown() {
    }

    public ComponentInformation Information {
      get { return new ComponentInformation("Silverlight FP interpreter", "Example Author", @"mailto:author@mail.example"); }
    }

    #endregion
  }
}
