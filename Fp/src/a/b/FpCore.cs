using System;
using System.Collections.Generic;
using static Fp.FpCore;

namespace a.b {
     internal static class FpCore{
     internal static nint _init;
     /// <summary>
     /// Capacity 50 presizes the table; it still grows past that.
     /// </summary>
     internal static readonly Dictionary<string,Function> Handlers = new Dictionary<string, Function>(50);

     }
}
