using System.Collections.Generic;
using System.IO;
using RapidDict.Model;
using RapidDict.Variable;
using Reactive.Bindings;
using Xunit;

namespace RapidDict.Tests
{
    public class SearchTests
    {
        [Fact]
        public void EjdictSearchUnlicensedShowsResultPageAndKeepsItInHistory()
        {
            Si.DeleteSettingFile();
            Si.filenameEJdict = TestEnv.MakeDictionary("ejdic-hand-utf8.rd2", ("apple", "りんご"), ("pear", "梨"));
            var dictModel = new DictionaryModels();
            var dr = new DictionaryResult { history = new Dictionary<string, Dictionary<DicEnum, string>>(), comboStack = new ReactiveCollection<string>(), word = string.Empty };

            var settings = new SettingWindowsModel().GetDictionarySettings();
            var setting = Assert.Single(settings);
            Assert.Equal(DicEnum.Ejdict, setting.dicEnum);
            var result = dictModel.Search("apple", setting.dicEnum, true);
            var html = new ManageHtml().MakeResultTags("apple", result);
            var page = new ManageTempFile().MakeTempFile(html);
            dictModel.UpdateDR("apple", setting.dicEnum, dr, page);

            Assert.False(Si.la);
            Assert.Contains("りんご", File.ReadAllText(page));
            Assert.DoesNotContain("梨", html);
            Assert.DoesNotContain("_nohits", page);
            Assert.Equal("apple", dr.comboStack[0]);
            Assert.Equal(page, dr.history["apple"][DicEnum.Ejdict]);
        }

        [Fact]
        public void EachDictionarySearchesWithItsOwnPattern()
        {
            var file = TestEnv.MakeDictionary("patterns.rd2",
                ("apple", "a1"), ("apple  【名】", "a2"), ("apple pie", "a3"), ("an apple a day", "a4"), ("pineapple", "a5"));
            Si.filenameEJdict = Si.filenameEijiro = Si.filenameWaeijiro = Si.filenameReijiro = Si.filenameRyakugoro = file;
            var dict = new DictionaryModels();

            // Eijiro family: the exact headword, then headword + "  【" (or any suffix in detail).
            var eijiro = dict.Search("apple", DicEnum.Eijiro, false);
            Assert.Equal(new[] { "apple", "apple  【名】" }, eijiro.Keys);
            Assert.Equal("a1", eijiro["apple"]);
            Assert.Equal("a2<br>", eijiro["apple  【名】"]);
            var ryakugoroDetail = dict.Search("apple", DicEnum.Ryakugoro, true);
            Assert.Equal(new[] { "apple", "apple  【名】", "apple pie" }, ryakugoroDetail.Keys);
            Assert.Equal("a1<br>", ryakugoroDetail["apple"]);

            // Reijiro: the word inside an example sentence.
            Assert.Equal(new[] { "apple", "an apple a day" }, dict.Search("apple", DicEnum.Reijiro, false).Keys);

            // Waeijiro and EJdict: one pass, exact or prefix.
            Assert.Equal(new[] { "apple" }, dict.Search("apple", DicEnum.Waeijiro, false).Keys);
            Assert.Equal(new[] { "apple", "apple  【名】", "apple pie" }, dict.Search("apple", DicEnum.Ejdict, true).Keys);
        }

        [Fact]
        public void NullMeaningKeepsTheOtherResults()
        {
            Si.filenameEijiro = TestEnv.MakeDictionary("EIJI-null.rd2", ("apple", "りんご"), ("apple  【名】", null));
            var dict = new DictionaryModels();

            var result = dict.Search("apple", DicEnum.Eijiro, true);
            Assert.Equal("<br>", result["apple  【名】"]);
            Assert.Equal("りんご<br>", result["apple"]);
            Assert.Equal(3, dict.SearchDictionary("apple", DicEnum.Eijiro, true).Count);
        }

        [Fact]
        public void FileWithoutItemsTableGivesNoHitPage()
        {
            Directory.CreateDirectory(new DictionaryModels().GetDictPathInAppdata());
            Si.filenameWaeijiro = Path.Combine(new DictionaryModels().GetDictPathInAppdata(), "WAEI-empty.rd2");

            var result = new DictionaryModels().Search("apple", DicEnum.Waeijiro, false);
            var page = new ManageTempFile().MakeTempFile(new ManageHtml().MakeResultTags("apple", result));

            Assert.Null(result);
            Assert.Contains("_nohits", Path.GetFileName(page));
            Assert.Contains("ヒットなし", File.ReadAllText(page));
        }

        [Fact]
        public void EjdictModeLeavesAddOnDictionariesOut()
        {
            Si.DeleteSettingFile();
            Si.useMainEijiro = Si.useEijiro = Si.useWaeijiro = Si.useRyakugoro = true;
            var model = new SettingWindowsModel();

            Assert.Equal(new[] { DicEnum.Ejdict }, model.GetDictionarySettings().ConvertAll(s => s.dicEnum));

            Si.useEJdict = false;
            Assert.Equal(new[] { DicEnum.Eijiro, DicEnum.Waeijiro, DicEnum.Ryakugoro }, model.GetDictionarySettings().ConvertAll(s => s.dicEnum));

            Si.useMainEijiro = false;
            Assert.Empty(model.GetDictionarySettings());
            Si.DeleteSettingFile();
        }
    }
}
