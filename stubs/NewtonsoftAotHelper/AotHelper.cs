// Stand-in for AotHelper of the engine fork of Newtonsoft.Json (Newtonsoft.Json.Utilities.AotHelper): the AOT-stripping guards have nothing to do on Mono's JIT.
using System.Collections.Generic;

namespace Newtonsoft.Json.Utilities
{
    public static class AotHelper
    {
        /// <summary>Made sure the code for List&lt;T&gt; survived AOT stripping; here it only touches the type.</summary>
        public static void EnsureList<T>()
        {
            new List<T>();
        }
    }
}
