using Reactive.Bindings;
using System.Collections.Generic;

namespace RapidDict.Model
{
    public class DictionaryResult
    {
        public Dictionary<string,Dictionary<Variable.DicEnum, string>> history = null;
        public ReactiveCollection<string> comboStack = null;

        public string word;
        public string htmlPath;
    }
}
