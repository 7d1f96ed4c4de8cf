/*
 * Replaces each <math>…</math> block in phase 1 with wiki image markup that points to a GIF cached
 * under the public directory. The rendered image is downloaded from a remote TeX service only when
 * no cached file exists. The cache file name comes from a hash of the TeX source, so identical
 * formulas share one image. Init must run first to set the directory path that Format uses.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ScrewTurn.Wiki.PluginFramework;
using System.IO;
using System.Net;

namespace ScrewTurn.Wiki.PluginPack {
  internal class TeXMarkupFormatter : IFormatterProvider {
    /// <summary>
    /// Builds the MD5 digest of the UTF-8 text and joins each byte's decimal value with no
    /// separator; for example, bytes 7 and 255 give "7255".
    /// </summary>
    private static string ComputeHash(string plainText) {
      // Convert plain text into a byte array.
      byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
      System.Security.Cryptography.HashAlgorithm hash =
          new System.Security.Cryptography.MD5CryptoServiceProvider();

      // Compute hash value of our plain text.
      byte[] hashBytes = hash.ComputeHash(plainTextBytes);

      // Convert result into a string of decimal byte values.
      string retStr = string.Empty;
      foreach (byte b in hashBytes) {
        retStr += b.ToString();
      }

      // Return the result.
      return retStr;
    }

    private static System.Text.RegularExpressions.Regex math = new System.Text.RegularExpressions.Regex(@"\<math\>(.|\n|\r)*?\<\/math\>", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.CultureInvariant | System.Text.RegularExpressions.RegexOptions.IgnoreCase);

    /// <summary>
    /// Physical path of the public directory, set by Init; the cache file names are appended to it
    /// directly.
    /// </summary>
    private string uploadDirPath = string.Empty;

    #region IFormatterProvider Members

    public bool PerformPhase1 {
      get { return true; }
    }

    public bool PerformPhase2 {
      get { return false; }
    }

    public bool PerformPhase3 {
      get { return false; }
    }

    public string Format(string raw, ContextInformation context, FormattingPhase phase) {
      if (phase == FormattingPhase.Phase1 && context.Page != null) {
        System.Text.RegularExpressions.Match m = math.Match(raw);
        while (m.Success) {
          raw = raw.Remove(m.Index, m.Length);
          // Skips the 6-character opening tag and the 7-character closing tag to get the TeX
          // source.
          string tex = m.Value.Substring(6, m.Length - 13);
          string filename = "TeXImageCache\\" + ComputeHash(tex) + ".gif";
          if (!File.Exists(string.Format(@"{0}{1}", uploadDirPath, filename))) {
            try {
              WebClient request = new WebClient();
              // The same single-byte code page is used for both reading and writing so that every
              // response byte is written back unchanged.
              // The response is read in full before the cache file is created, so a failed download
              // leaves no file behind.
              using (Stream res = request.OpenRead(string.Format(@"http://www.forkosh.dreamhost.com/mimetex.cgi?{0}", Uri.EscapeDataString(tex))))
              using (StreamReader reader = new StreamReader(res, Encoding.GetEncoding(866))) {
                string image = reader.ReadToEnd();
                using (StreamWriter writer = new StreamWriter(new FileStream(string.Format(@"{0}{1}", uploadDirPath, filename), FileMode.Create), Encoding.GetEncoding(866))) {
                  writer.Write(image);
                  writer.Flush();
                }
              }
            } catch (WebException) {
              // A failed web request inserts a service error message, and any other failure
              // inserts a conversion error message.
              raw = raw.Insert(m.Index, @"Ошибка сервиса преобразования.");
            } catch (Exception) {
              raw = raw.Insert(m.Index, @"Ошибка преобразования. Возможно неверное выражение");
            }
          }
          // This is inserted at the same index as any error message, so the image markup ends up
          // before it. Searching from the start again works because the matched block was removed.
          raw = raw.Insert(m.Index, @"[image||{UP}{0}|]".Replace("{0}", filename));
          m = math.Match(raw);
        }
        return raw;
      } else return raw;
    }

    public void Init(IHost host, string config) {
      uploadDirPath = host.GetSettingValue(SettingName.PublicDirectoryPhysicalPath);
    }

    public void Shutdown() {
    }

    public ComponentInformation Information {
      get { return new ComponentInformation("TeX Markup Provider", "Example Author", @"mailto:author@mail.example"); }
    }

    #endregion
  }
}
