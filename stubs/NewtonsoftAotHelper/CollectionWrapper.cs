// Stand-in for the engine fork of Newtonsoft.Json's public Newtonsoft.Json.Utilities.CollectionWrapper<T> (internal in Newtonsoft.Json 13): only the constructor that the game's AOT helper line names; it keeps the collection it wraps.
using System.Collections.Generic;

namespace Newtonsoft.Json.Utilities
{
    public class CollectionWrapper<T>
    {
        private readonly ICollection<T> genericCollection;

        public CollectionWrapper(ICollection<T> list)
        {
            genericCollection = list;
        }
    }
}
