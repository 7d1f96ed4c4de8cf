/*
 * Holds a static table mapping string keys to Function values.
 */
using System;
using System.Collections.Generic;

namespace Fp {
     public static partial class FpCore{
     /// <summary>
     /// Readonly fixes the reference only; entries can still change.
     /// </summary>
     public static readonly Dictionary<string,Function> Definitions = new Dictionary<string, Function>(50);

     }
}
