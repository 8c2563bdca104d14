using System.Collections.Generic;
using System.IO;
using System.Reflection;
using RapidDict.Model;
using RapidDict.Variable;
using Xunit;

namespace RapidDict.Tests
{
    public class FileTests
    {
        [Fact]
        public void LinkedTextFileDecodesToTheOriginal()
        {
            var dictDir = new DictionaryModels().GetDictPathInAppdata();
            Directory.CreateDirectory(dictDir);
            var original = Path.Combine(dictDir, "plain.txt");
            File.WriteAllText(original, "用例の本文 example text");
            EncryptOperation.Encode(original, dictDir + Params.TEXTDIR + "note1.txt");

            var html = new ManageHtml().MakeResultTags("word", new Dictionary<string, string> { { "word", "説明■◆file:note1.txt" } });

            var decoded = Path.GetTempPath() + "rapiddict_note1.txt";
            Assert.Contains("<a href=\"" + decoded + "\">note1.txt</a>", html);
            var beforeSeparator = new ManageHtml().MakeResultTags("word", new Dictionary<string, string> { { "word", "◆file:note1.txt■<br>" } });
            Assert.Contains("<a href=\"" + decoded + "\">note1.txt</a>", beforeSeparator);
            Assert.Equal("用例の本文 example text", File.ReadAllText(decoded));
            Assert.NotEqual(File.ReadAllBytes(original), File.ReadAllBytes(dictDir + Params.TEXTDIR + "note1.txt"));
        }

        [Fact]
        public void DecryptStringNeedsTheSameKey()
        {
            var enc = new EncryptOperation();
            var secret = enc.EncryptString("LICENSE-1234", "right key");

            Assert.Equal("LICENSE-1234", enc.DecryptString(secret, "right key"));
            Assert.Null(enc.DecryptString(secret, "wrong key"));
        }

        [Fact]
        public void TempPageCopiesTheGraFolderWhenItExists()
        {
            var gra = new DictionaryModels().GetDictPathInAppdata() + Params.TEXTDIR + "GRA";
            Directory.CreateDirectory(Path.Combine(gra, "sub"));
            File.WriteAllText(Path.Combine(gra, "sub", "pic.svg"), "<svg/>");

            new ManageTempFile().MakeTempFile("<html></html>");

            Assert.Equal("<svg/>", File.ReadAllText(Path.Combine(Path.GetTempPath(), "GRA", "sub", "pic.svg")));
            new ManageTempFile().DeleteTempfiles();
            Assert.False(Directory.Exists(Path.Combine(Path.GetTempPath(), "GRA")));
        }

        [Fact]
        public void BundledEjdictIsCopiedOnceAndAnExistingCopyIsKept()
        {
            var dict = new DictionaryModels();
            var bundled = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "ejdic-hand-utf8.rd2");
            var copy = Path.Combine(dict.GetDictPathInAppdata(), "ejdic-hand-utf8.rd2");
            if (File.Exists(copy))
            {
                File.Delete(copy);
            }
            File.WriteAllText(bundled, "bundled");
            try
            {
                dict.CopyToAppEjdict();
                Assert.Equal("bundled", File.ReadAllText(copy));

                File.WriteAllText(copy, "user's copy");
                dict.CopyToAppEjdict();
                Assert.Equal("user's copy", File.ReadAllText(copy));
            }
            finally
            {
                File.Delete(bundled);
                File.Delete(copy);
            }
        }
    }
}
