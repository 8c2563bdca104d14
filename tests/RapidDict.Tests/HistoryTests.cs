using System.Collections.Generic;
using RapidDict.Model;
using RapidDict.Variable;
using Reactive.Bindings;
using Xunit;

namespace RapidDict.Tests
{
    public class HistoryTests
    {
        private static DictionaryResult NewResult()
        {
            return new DictionaryResult { history = new Dictionary<string, Dictionary<DicEnum, string>>(), comboStack = new ReactiveCollection<string>(), word = string.Empty };
        }

        [Fact]
        public void UpdateDRKeepsNewestTenAndReplacesPageOfRepeatedWord()
        {
            var dict = new DictionaryModels();
            var dr = NewResult();
            for (int i = 0; i < 12; i++)
            {
                dict.UpdateDR("w" + i, DicEnum.Ejdict, dr, "page" + i);
            }
            dict.UpdateDR("w11", DicEnum.Ejdict, dr, "again");
            dict.UpdateDR("w11", DicEnum.Eijiro, dr, "eijiro");
            dict.UpdateDR("ignored", DicEnum.Ejdict, dr, string.Empty);

            Assert.Equal(new[] { "w11", "w10", "w9", "w8", "w7", "w6", "w5", "w4", "w3", "w2" }, dr.comboStack);
            Assert.Equal("again", dr.history["w11"][DicEnum.Ejdict]);
            Assert.Equal("eijiro", dr.history["w11"][DicEnum.Eijiro]);
            Assert.False(dr.history.ContainsKey("ignored"));
        }

        [Fact]
        public void BackAndForwardMoveThroughHistoryAndStopAtTheEnds()
        {
            var dict = new DictionaryModels();
            var model = new MainWindowModel();
            var dr = NewResult();
            foreach (var w in new[] { "a", "b", "c" })
            {
                dict.UpdateDR(w, DicEnum.Ejdict, dr, "page-" + w);
            }

            var visited = new List<string>();
            for (int i = 0; i < 3; i++)
            {
                Assert.True(model.gobackWeb(ref dr));
                visited.Add(dr.word);
            }
            for (int i = 0; i < 3; i++)
            {
                Assert.True(model.fowardWeb(ref dr));
                visited.Add(dr.word);
            }
            Assert.Equal(new[] { "b", "a", "a", "b", "c", "c" }, visited);

            dr.word = "unknown";
            Assert.False(model.gobackWeb(ref dr));
            Assert.False(model.fowardWeb(ref dr));
        }
    }
}
