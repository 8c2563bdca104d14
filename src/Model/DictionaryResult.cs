/*
 * Looks up headwords and their meanings in SQLite dictionary files, records which result file
 * belongs to each searched word and dictionary, locates and migrates the dictionary folder, and
 * encrypts or decrypts strings and files. CheckDictData scans the application-data dictionary
 * folder and stores each found file path in the Si fields. ConvertDictEnumToFilePath reads those
 * paths back, so it must run first for searches to reach a file. Search and SearchDictionary call
 * MakeIndex on that file and then run up to two LIKE queries on the items table. UpdateDR records
 * result files in a DictionaryResult under a shared lock, and SearchDecodedTextfile uses
 * EncryptOperation.Decode to write a decrypted temporary file.
 */
using NLog;
using Reactive.Bindings;
using RapidDict.Variable;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RapidDict.Model
{
    /// <summary>
    /// Holds no search results itself; its only instance state is the lock used by UpdateDR and the
    /// EncryptOperation used for file decoding, and every database method opens and disposes its
    /// own connection.
    /// </summary>
    class DictionaryModels
    {
        /// <summary>
        /// Shared by all instances; most methods here log an exception's message and then return
        /// null, an empty value or nothing instead of rethrowing.
        /// </summary>
        private static readonly Logger diclogger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Sent as the Password of every connection string built in this class, so all dictionary
        /// files opened here must accept this same value.
        /// </summary>
        private static readonly string EK = "SELECT_DATA_FROM_ITEMS";
        /// <summary>
        /// Upper bound on comboStack length enforced at the end of UpdateDR; a list that reaches 11
        /// entries after an insert loses its last, oldest entry.
        /// </summary>
        private static readonly int maxHistory = 10;
        /// <summary>
        /// UpdateDR takes this lock, so other code can lock the same object to keep its changes to
        /// a DictionaryResult from interleaving with UpdateDR.
        /// </summary>
        public object locker { get; set; } = new object();
        /// <summary>
        /// Used here only by SearchDecodedTextfile to decrypt text files into the temp folder.
        /// </summary>
        private readonly EncryptOperation enc = new EncryptOperation();


        /// <summary>
        /// 見出語と意味を返す
        /// </summary>
        /// <param name="inputWord"></param>
        /// <returns></returns>
        internal Dictionary<string, string> Search(string inputWord, Variable.DicEnum dictName, bool detail)
        {
            // Builds a word-to-meaning map from up to two queries: an exact case-insensitive
            // match, then a pattern query capped at 200 rows; a word returned by both keeps the
            // second query's meaning. An exception from anywhere inside is logged and turns into a
            // null return, while no match gives an empty map, so callers must check for both.
            string word_result = string.Empty;
            string mean_result = string.Empty;
            // Counts every row read by both queries, including rows whose word is NULL, and is
            // used only in the closing log line.
            int count = 0;

            // The path comes from the Si fields that CheckDictData assigns; an enum value without
            // a case gives an empty string.
            string file = ConvertDictEnumToFilePath(dictName);
            try
            {
                diclogger.Info("start Inputword:" + inputWord + " dictName:" + dictName.ToString() + " file:" + file);
                // Runs on every search; because the index statement uses IF NOT EXISTS it only
                // builds the index the first time, and its errors are logged inside MakeIndex so
                // the search still goes on.
                MakeIndex(file, dictName.ToString());
                Dictionary<string, string> resultColl = new Dictionary<string, string>();
                // Concatenated into the SQL text rather than bound as a parameter, limiting the
                // second query to 200 rows.
                string searchMaxCount = "200";
                using (Microsoft.Data.Sqlite.SqliteConnection connection = new Microsoft.Data.Sqlite.SqliteConnection(@"Data Source =" + file + "; Password=" + EK + "; Cache=Shared; Mode=" + Microsoft.Data.Sqlite.SqliteOpenMode.ReadWriteCreate.ToString() + ";"))
                {
                    // The pattern for the second query is backword + input + forword, and in LIKE
                    // a % stands for any run of characters.
                    string forword = "";
                    string backword = "";
                    switch (dictName)
                    {
                        case Variable.DicEnum.Eijiro:
                        case Variable.DicEnum.Ryakugoro:
                            // Without detail, input "run" becomes "run  【%", so only stored words
                            // that continue with two spaces and 【 after the input match; with
                            // detail it becomes "run%", any word starting with the input.
                            forword = "  【%";
                            if (detail)
                            {
                                forword = "%";
                            }
                            backword = "";
                            break;
                        case Variable.DicEnum.Reijiro:
                            // Here the detail flag is ignored: "run" always becomes "% run %",
                            // matching the input as a space-separated word inside a longer entry.
                            forword = " %";
                            backword = "% ";
                            break;
                        case Variable.DicEnum.Waeijiro:
                        case Variable.DicEnum.Ejdict:
                            // Without detail the pattern is the bare input, an exact
                            // case-insensitive match unless the input itself holds % or _; detail
                            // turns it into a prefix match.
                            if (detail)
                            {
                                forword = "%";
                                backword = "";
                            }
                            else
                            {
                                forword = "";
                                backword = "";
                            }
                            break;

                        // Leaving both parts empty makes the second query a plain exact match for
                        // any other enum value.
                        default:
                            break;
                    }
                    connection.Open();
                    //completeに近い順に検索
                    if (dictName != Variable.DicEnum.Waeijiro && dictName != Variable.DicEnum.Ejdict)
                    {
                        using (Microsoft.Data.Sqlite.SqliteCommand command = new Microsoft.Data.Sqlite.SqliteCommand("select word,mean from items where (word COLLATE NOCASE like @word);", connection))
                        {
                            // A null input is bound as an empty string; the raw input goes
                            // straight into LIKE, so a typed % or _ acts as a wildcard.
                            command.Parameters.AddWithValue("@word", inputWord ?? string.Empty);
                            using (Microsoft.Data.Sqlite.SqliteDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // Rows with a NULL word are left out of the map but are still
                                    // counted below.
                                    if (reader.GetValue(0) != DBNull.Value)
                                    {
                                        // Convert.ToString turns a NULL meaning (DBNull) into an
                                        // empty string, so only the word column needs the NULL
                                        // check.
                                        mean_result = Convert.ToString(reader.GetValue(1));
                                        word_result = (string)reader.GetValue(0);
                                        // Both branches store the meaning under the word, so when
                                        // the table holds the same word twice the last row read
                                        // wins.
                                        if (resultColl.ContainsKey(word_result))
                                        { //返り値のdictionaryに単語が存在したら前方処理からの検索結果を上書き
                                            resultColl[word_result] = mean_result;
                                        }
                                        else
                                        {
                                            resultColl.Add(word_result, mean_result);
                                        }
                                    }
                                    count++;
                                }
                            }
                        }
                    }
                    // There is no ORDER BY, so which 200 rows come back when more match is left to
                    // SQLite.
                    using (Microsoft.Data.Sqlite.SqliteCommand command = new Microsoft.Data.Sqlite.SqliteCommand("select word, mean from items where (word COLLATE NOCASE like @word ) limit " + searchMaxCount + ";", connection))
                    {
                        command.Parameters.AddWithValue("@word", backword + inputWord + forword);
                        using (Microsoft.Data.Sqlite.SqliteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                if (reader.GetValue(0) != DBNull.Value)
                                {
                                    // Only meanings from this query get a trailing "<br>", so a
                                    // word found by both queries ends up with it and an exact-only
                                    // word without it.
                                    mean_result = Convert.ToString(reader.GetValue(1)) + "<br>";
                                    word_result = (string)reader.GetValue(0);
                                    if (resultColl.ContainsKey(word_result))
                                    { //返り値のdictionaryに単語が存在したら前方処理からの検索結果を上書き
                                        resultColl[word_result] = mean_result;
                                    }
                                    else
                                    {
                                        resultColl.Add(word_result, mean_result);
                                    }
                                }
                                count++;
                            }
                        }
                    }

                }
                diclogger.Info("end.Inputword:" + inputWord + " count:" + count.ToString() + " dictName:" + dictName.ToString() + " file:" + file);
                return resultColl;
            }
            catch (Exception e)
            {
                diclogger.Error(e.Message);
                return null;
            }
        }

        /// <summary>
        /// 見出語,意味を返す
        /// </summary>
        /// <param name="inputWord"></param>
        /// <param name="dictName"></param>
        /// <returns></returns>
        internal List<ResultList> SearchDictionary(string inputWord, DicEnum dictName, bool detail)
        {
            // Runs the same two queries as Search but appends every row to a list, so a word
            // matched by both queries appears twice, first without and then with "<br>"; this
            // version has no row limit and no NULL-word check. It returns null after logging if
            // anything throws.
            string word_result = string.Empty,
                mean_result = string.Empty;
            string file = ConvertDictEnumToFilePath(dictName);
            try
            {
                diclogger.Info("Start Inputword:" + inputWord + " dictName:" + dictName.ToString() + " file:" + file);
                // Ensures the per-dictionary index exists before querying, exactly as Search does.
                MakeIndex(file, dictName.ToString());
                List<ResultList> resultColl = new List<ResultList>();

                using (Microsoft.Data.Sqlite.SqliteConnection connection = new Microsoft.Data.Sqlite.SqliteConnection(@"Data Source =" + file + "; Password=" + EK + "; Cache=Shared; Mode=" + Microsoft.Data.Sqlite.SqliteOpenMode.ReadWriteCreate.ToString() + ";"))
                {
                    string forword = "";
                    string backword = "";
                    switch (dictName)
                    {
                        case DicEnum.Eijiro:
                        case DicEnum.Ryakugoro:
                            forword = "  【%";
                            if (detail)
                            {
                                forword = "%";
                            }
                            backword = "";
                            break;
                        case DicEnum.Reijiro:
                            // Unlike Search, Reijiro honours detail here: "run" becomes "run %"
                            // (input, a space, then anything) without detail and "% run %" with
                            // it.
                            forword = " %";
                            if (detail)
                            {
                                backword = "% ";
                            }
                            else
                            {
                                backword = "";
                            }
                            break;
                        case DicEnum.Waeijiro:
                        case DicEnum.Ejdict:
                            if (detail)
                            {
                                forword = "%";
                                backword = "";
                            }
                            else
                            {
                                forword = "";
                                backword = "";
                            }
                            break;

                        default:
                            break;
                    }
                    connection.Open();
                    if (dictName != DicEnum.Waeijiro && dictName != DicEnum.Ejdict)
                    {    //completeに近い順に検索
                        using (Microsoft.Data.Sqlite.SqliteCommand command = new Microsoft.Data.Sqlite.SqliteCommand("select word,mean from items where (word COLLATE NOCASE like @word);", connection))
                        {
                            command.Parameters.AddWithValue("@word", inputWord ?? string.Empty);
                            using (Microsoft.Data.Sqlite.SqliteDataReader reader = command.ExecuteReader())
                            {
                                // Per-query counter that is not logged or returned.
                                int count = 0;
                                while (reader.Read())
                                {
                                    // A NULL mean gives an empty meaning.
                                    mean_result = Convert.ToString(reader.GetValue(1));
                                    // A NULL word makes this cast throw, which the outer catch
                                    // turns into a null result for the whole search.
                                    word_result = (string)reader.GetValue(0);
                                    resultColl.Add(new ResultList { dicEnum = dictName, wordResult = word_result, meanResult = mean_result });
                                    count++;
                                }
                            }
                        }
                    }

                    // No limit is applied here, so a short input with a wide pattern returns every
                    // matching row.
                    using (Microsoft.Data.Sqlite.SqliteCommand command = new Microsoft.Data.Sqlite.SqliteCommand("select word, mean from items where (word COLLATE NOCASE like @word);", connection))
                    {
                        command.Parameters.AddWithValue("@word", backword + inputWord + forword);
                        using (Microsoft.Data.Sqlite.SqliteDataReader reader = command.ExecuteReader())
                        {
                            int count = 0;
                            while (reader.Read())
                            {
                                mean_result = Convert.ToString(reader.GetValue(1)) + "<br>";
                                word_result = (string)reader.GetValue(0);
                                resultColl.Add(new ResultList { dicEnum = dictName, wordResult = word_result, meanResult = mean_result });
                                count++;
                            }
                        }
                    }
                }
                diclogger.Info("End.Inputword:" + inputWord + " dictName:" + dictName.ToString() + " file:" + file);
                return resultColl;
            }
            catch (Exception e2)
            {
                diclogger.Error(e2.Message);
                return null;
            }
        }

        /// <summary>
        /// textフォルダからファイルを探して返す
        /// なければ空を返す
        /// </summary>
        /// <param name="filename"></param>
        internal string SearchDecodedTextfile(string filename)
        {
            // The text folder path is built by plain concatenation after Path.Combine, so any
            // separator between the dictionary folder and the file name has to come from
            // Params.TEXTDIR.
            var dp = GetDictPathInAppdata();
            if (File.Exists(dp + Params.TEXTDIR + filename))
            {
                // The temp file name depends only on filename, so repeated calls overwrite the
                // same file; Decode's exceptions are not caught here and reach the caller.
                var tmpPath = Path.GetTempPath() + "rapiddict_" + filename;
                enc.Decode(dp + Params.TEXTDIR + filename, tmpPath);
                return tmpPath;
            }
            return string.Empty;
        }

        /// <summary>
        /// 検索の為にインデックスを作る
        /// </summary>
        /// <param name="DBPath"></param>
        /// <param name="dictName"></param>
        internal void MakeIndex(string DBPath, string dictName)
        {
            try
            {
                // The index name carries dictName, so each dictionary gets its own name; IF NOT
                // EXISTS makes repeated calls cheap no-ops. Errors are logged and not rethrown.
                using (Microsoft.Data.Sqlite.SqliteConnection connection = new Microsoft.Data.Sqlite.SqliteConnection(@"Data Source =" + DBPath + "; Password=" + EK + "; Cache=Shared; Mode=" + Microsoft.Data.Sqlite.SqliteOpenMode.ReadWriteCreate.ToString() + ";"))
                {
                    connection.Open();
                    using (Microsoft.Data.Sqlite.SqliteCommand command = new Microsoft.Data.Sqlite.SqliteCommand("create index IF NOT EXISTS itemindex_" + dictName + " on items(word COLLATE NOCASE,mean);", connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                diclogger.Error(e.Message);
            }
        }

        /// <summary>
        /// インデックス削除
        /// </summary>
        /// <param name="DBPath"></param>
        /// <param name="dictName"></param>
        private void DropIndex(string DBPath, string dictName)
        {
            try
            {
                using (Microsoft.Data.Sqlite.SqliteConnection connection = new Microsoft.Data.Sqlite.SqliteConnection(@"Data Source =" + DBPath + "; Password=" + EK + "; Cache=Shared; Mode=" + Microsoft.Data.Sqlite.SqliteOpenMode.ReadWriteCreate.ToString() + ";"))
                {
                    connection.Open();
                    // IF EXISTS lets this run against a file without the index; ReIndex pairs it
                    // with MakeIndex so the index is rebuilt from scratch.
                    using (Microsoft.Data.Sqlite.SqliteCommand command = new Microsoft.Data.Sqlite.SqliteCommand("drop index if exists itemindex_" + dictName + ";", connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                diclogger.Error(e.Message);
            }
        }

        /// <summary>
        /// インデックス存在調査
        /// 
        /// </summary>
        /// <param name="DBPath"></param>
        /// <param name="dictName"></param>
        /// <returns></returns>
        private bool CheckIndex(string DBPath, string dictName)
        {
            try
            {
                // Runs a create statement without IF NOT EXISTS and maps the outcome to a bool:
                // false when it completes, true when anything throws, the exception's message
                // being logged in that case.
                using (Microsoft.Data.Sqlite.SqliteConnection connection = new Microsoft.Data.Sqlite.SqliteConnection(@"Data Source =" + DBPath + "; Password=" + EK + "; Cache=Shared; Mode=" + Microsoft.Data.Sqlite.SqliteOpenMode.ReadOnly.ToString() + ";"))
                {
                    connection.Open();
                    new Microsoft.Data.Sqlite.SqliteCommand("create index itemindex_" + dictName + " on items(word COLLATE NOCASE,mean);", connection).ExecuteReader();
                    return false;
                }
            }
            catch (Exception e)
            {
                diclogger.Error(e.Message);
                return true;
            }
        }
        /// <summary>
        /// インデックスを再構築
        /// </summary>
        internal void ReIndex()
        {
            try
            {
                // Nothing is rebuilt unless the user answers Yes to this modal prompt.
                if (System.Windows.MessageBox.Show(@"インデックス再構築を行いますか? 英辞郎辞書データの場合,20秒以上掛かります。",
                "実行確認", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning)
                == System.Windows.MessageBoxResult.Yes)
                {
                    // Only the four files checked below are rebuilt, each only if it exists;
                    // Ejdict is not among them.
                    if (File.Exists(Si.filenameEijiro))
                    {
                        DropIndex(Si.filenameEijiro, DicEnum.Eijiro.ToString()); MakeIndex(Si.filenameEijiro, DicEnum.Eijiro.ToString());
                    }
                    if (File.Exists(Si.filenameWaeijiro))
                    {
                        DropIndex(Si.filenameWaeijiro, DicEnum.Waeijiro.ToString()); MakeIndex(Si.filenameWaeijiro, DicEnum.Waeijiro.ToString());
                    }
                    if (File.Exists(Si.filenameReijiro))
                    {
                        DropIndex(Si.filenameReijiro, DicEnum.Reijiro.ToString()); MakeIndex(Si.filenameReijiro, DicEnum.Reijiro.ToString());
                    }
                    if (File.Exists(Si.filenameRyakugoro))
                    {
                        DropIndex(Si.filenameRyakugoro, DicEnum.Ryakugoro.ToString()); MakeIndex(Si.filenameRyakugoro, DicEnum.Ryakugoro.ToString());
                    }
                    // Shown after the four checks even when a drop or create failed, because
                    // DropIndex and MakeIndex log their errors instead of throwing.
                    System.Windows.MessageBox.Show("インデックス再構築完了。", "完了", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                }
            }
            catch (Exception e)
            {
                diclogger.Error(e.Message);
            }
        }

        /// <summary>
        /// インデックスを全て削除
        /// </summary>
        internal void DropIndexAll()
        {
            // Unlike ReIndex there is no File.Exists check; each failure is logged inside
            // DropIndex and the next call still runs.
            DropIndex(Si.filenameEijiro, DicEnum.Eijiro.ToString());
            DropIndex(Si.filenameWaeijiro, DicEnum.Waeijiro.ToString());
            DropIndex(Si.filenameReijiro, DicEnum.Reijiro.ToString());
            DropIndex(Si.filenameRyakugoro, DicEnum.Ryakugoro.ToString());
        }

        /// <summary>
        /// DicEnum+valを引数で受け取って
        /// パスを返す
        /// </summary>
        /// <param name="dicenum"></param>
        /// <returns></returns>
        public string ConvertDictEnumToFilePath(Variable.DicEnum dicenum)
        {
            // Returns whatever the Si fields hold at call time, which is empty until CheckDictData
            // has found the matching file.
            switch (dicenum)
            {
                case Variable.DicEnum.Ejdict:
                    return Si.filenameEJdict;
                case Variable.DicEnum.Eijiro:
                    return Si.filenameEijiro;
                case Variable.DicEnum.Waeijiro:
                    return Si.filenameWaeijiro;
                case Variable.DicEnum.Ryakugoro:
                    return Si.filenameRyakugoro;
                case Variable.DicEnum.Reijiro:
                    return Si.filenameReijiro;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// タブの検索結果リストを更新
        /// </summary>
        /// <param name="word"></param>
        /// <param name="dictionary"></param>
        /// <param name="dictR"></param>
        /// <param name="TempFilePath"></param>
        public void UpdateDR(string word, Variable.DicEnum dictionary, DictionaryResult dictR, string TempFilePath)
        {
            // Returns without any change when the temp path is null or empty or the word is null,
            // empty or whitespace.
            if (TempFilePath == null
                || TempFilePath == string.Empty
                || string.IsNullOrEmpty(word)
                || string.IsNullOrWhiteSpace(word))
                return;
            lock (locker)
            {
                try
                {
                    // Set before anything else, so it stays updated even if a later step throws
                    // into the catch below.
                    dictR.word = word;
                    //コンボボックス(履歴)の中に単語が存在していたら
                    if (dictR.comboStack != null && dictR.comboStack.Contains(word))
                    {
                        //単語(key)にぶら下がるdictionaryからdictionary名を検索
                        Dictionary<Variable.DicEnum, string> returnStrDic = dictR.history[word];
                        // Reached only when the word is already in comboStack; if history lacks
                        // the word, the indexer above throws KeyNotFoundException and the catch
                        // ends the update.
                        if (returnStrDic.ContainsKey(dictionary))
                        {   //辞書が存在していたら更新する
                            returnStrDic[dictionary] = TempFilePath;
                        }
                    }
                    //単語がリストの中に無かったらインサートする
                    else if (dictR.comboStack == null || !dictR.comboStack.Contains(word))
                    {
                        // New words go to index 0, so comboStack runs newest first and trimming
                        // from the end drops the oldest; a null comboStack throws here and the
                        // catch ends the update.
                        dictR.comboStack.Insert(0, word);
                    }

                    // A null history throws on Add and is caught below; otherwise the three
                    // branches create the word's entry, add the dictionary to it, or overwrite
                    // that dictionary's path.
                    if (dictR.history == null || !dictR.history.ContainsKey(word))
                    {   //単語がhistoryに存在しなければ作る。
                        dictR.history.Add(word, new Dictionary<Variable.DicEnum, string> { { dictionary, TempFilePath } });
                    }
                    else if (!dictR.history[word].ContainsKey(dictionary))
                    {//単語がkeyで、辞書が存在しない(あれば上書きで書いたら終わる為)
                        dictR.history[word].Add(dictionary, TempFilePath);
                    }
                    else if (dictR.history[word].ContainsKey(dictionary))
                    {   //単語がkeyで、過去に辞書で検索したことがある為ファイルだけ上書きする。
                        dictR.history[word][dictionary] = TempFilePath;
                    }
                    //コンボボックスリストを10個に減らす
                    for (int i = dictR.comboStack.Count; dictR.comboStack != null && i > maxHistory; i--)
                    {
                        // Removes from the end while the count exceeds maxHistory: with 12
                        // entries, i = 12 removes index 11 and i = 11 removes index 10, leaving
                        // 10. Words dropped here keep their history entries.
                        dictR.comboStack.RemoveAt(i - 1);
                    }
                }
                catch
                {
                    // Swallows any exception after logging at debug level, so changes made before
                    // the failure are kept.
                    diclogger.Debug("UpdateDR error. word:{0} dic:{1}", word, dictionary);
                }
            }
        }

        /// <summary>
        /// Copies the dictionary folder from beside the executable into application data, but only
        /// when the old folder exists and the new one does not, so once the new folder exists later
        /// calls copy nothing. The info window shows during the copy, and finally closes it whether
        /// or not it was shown.
        /// </summary>
        public void CheckAndCopyDictionary()
        {
            Infomation info = new Infomation();
            try
            {

                var olddict = GetDictPath();
                var newdict = GetDictPathInAppdata();
                if (Directory.Exists(olddict) && !Directory.Exists(newdict))
                {
                    info.infomation_label.Content = "辞書データの引っ越しをしています。\r\nしばらくお待ち下さい。";
                    info.Show();
                    Systems.CopyDictionary(olddict, newdict);
                }
            }
            catch (Exception e)
            {
                diclogger.Error(e.Message);
            }
            finally
            {
                info.Close();
            }
        }

        internal string GetDictPath()
        {
            // Resolves the folder named by Params.DICTDIR next to the entry assembly's file.
            var fi = new FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
            return Path.Combine(fi.Directory.FullName, Params.DICTDIR);
        }

        public string GetDictPathInAppdata()
        {
            // Builds the folder from the roaming application-data folder, an application-named
            // subfolder and Params.DICTDIR; every lookup in this class reads dictionaries from
            // here.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "RapidDict", Params.DICTDIR);
        }
        /// <summary>
        /// Copies the bundled Ejdict file from the program folder into the application-data
        /// dictionary folder only when the destination is missing and the source exists;
        /// CreateDirectory does nothing if the folder is already there. Failures are logged.
        /// </summary>
        internal void CopyToAppEjdict()
        {
            var fi = new FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
            var program = fi.Directory.FullName;
            var app = GetDictPathInAppdata();
            var ejdict = Path.Combine(app, "ejdic-hand-utf8.rd2");
            var temp = Path.Combine(program, "ejdic-hand-utf8.rd2");

            try
            {
                if (!File.Exists(ejdict))
                {
                    //ディレクトリを作ってファイルコピー
                    if (File.Exists(temp))
                    {
                        Directory.CreateDirectory(GetDictPathInAppdata());
                        File.Copy(temp, ejdict, true);
                    }
                }
            }
            catch (Exception e)
            {
                diclogger.Error("CopyToAppEjdict. failed to create directory or file.\r\n" + e.Message);
            }
        }
        //辞書テータを確認して使える状態の時はcheckboxを有効化する
        internal CheckBoxStatus CheckDictData()
        {
            // Returns the enabled state of the dictionary controls and, as a side effect, assigns
            // the five Si file paths that ConvertDictEnumToFilePath reads; the two early returns
            // leave those paths as they were.
            CheckBoxStatus checkBoxStatus = new CheckBoxStatus();
            diclogger.Info("CheckDictData. Checking dictionary data.");
            var path = GetDictPathInAppdata();
            // A missing folder disables both radio choices; the checkbox fields keep
            // CheckBoxStatus's own defaults.
            if (Directory.Exists(path) == false)
            {
                checkBoxStatus.modelEJDicRadio = false;
                checkBoxStatus.modelEijiroRadio = false;
                return checkBoxStatus;
            }
            var files = Directory.EnumerateFiles(path, "*.rd2", SearchOption.TopDirectoryOnly);
            // Only .dat files and no .rd2 file leads to a message and an early return with the
            // Eijiro radio off; a folder with neither carries on with every path found empty.
            if (files.Count() == 0 && Directory.EnumerateFiles(path, "*.dat", SearchOption.TopDirectoryOnly).Any())
            {
                System.Windows.MessageBox.Show("ver2以降のRapidDictでは、ver168以前の英辞郎辞書データは読み込みできません。");
                checkBoxStatus.modelEijiroRadio = false;
                return checkBoxStatus;
            }

            //辞書チェック
            Si.filenameEJdict = DictExist(files, "ejdic");
            // Each path is the first file whose full path contains the fragment, compared
            // case-sensitively; no match stores an empty string.
            Si.filenameEijiro = DictExist(files, "EIJI-");
            Si.filenameRyakugoro = DictExist(files, "RYAKU");
            Si.filenameReijiro = DictExist(files, "REIJI");
            Si.filenameWaeijiro = DictExist(files, "WAEI");

            diclogger.Info("dictionaries: " + Si.filenameEJdict + "\r\n" + Si.filenameEijiro + "\r\n" + Si.filenameRyakugoro + "\r\n" + Si.filenameReijiro + "\r\n" + Si.filenameRuijiro + "\r\n" + Si.filenameWaeijiro);

            // When both files are found, the Eijiro block below wins: Ejdict radio true then
            // false, Eijiro radio false then true.
            if (String.IsNullOrEmpty(Si.filenameEJdict))
            {
                checkBoxStatus.modelEJDicRadio = false;
            }
            else
            {
                checkBoxStatus.modelEJDicRadio = true;
                checkBoxStatus.modelEijiroRadio = false;
            }
            if (String.IsNullOrEmpty(Si.filenameEijiro))
            { checkBoxStatus.modelEijiroRadio = false; }
            else
            {
                checkBoxStatus.modelEJDicRadio = false;
                checkBoxStatus.modelEijiroRadio = true;
            }
            // When Si.la is false the Ejdict radio simply follows whether its file was found, the
            // Eijiro radio keeps the value set above and no checkbox is touched; with both files
            // present both radios end up true.
            if (Si.la == false)
            {   //ライセンス無し
                if (!String.IsNullOrEmpty(Si.filenameEJdict))
                { checkBoxStatus.modelEJDicRadio = (true); }
                else { checkBoxStatus.modelEJDicRadio = false; }
                return checkBoxStatus;
            }
            // Each checkbox mirrors its Si.use flag only when its file was found; otherwise it
            // keeps the CheckBoxStatus default.
            if (!String.IsNullOrEmpty(Si.filenameEijiro))
            {
                if (Si.useEijiro)
                {
                    checkBoxStatus.modelEijiroCheckbox = true;
                }
                else
                {
                    checkBoxStatus.modelEijiroCheckbox = false;
                }
            }
            if (!String.IsNullOrEmpty(Si.filenameRyakugoro))
            {
                if (Si.useRyakugoro)
                {
                    checkBoxStatus.modelRyakugoroCheckbox = true;
                }
                else
                {
                    checkBoxStatus.modelRyakugoroCheckbox = false;
                }
            }
            if (!String.IsNullOrEmpty(Si.filenameReijiro))
            {
                if (Si.useReijiro)
                {
                    checkBoxStatus.modelReijiroCheckbox = true;
                }
                else
                {
                    checkBoxStatus.modelReijiroCheckbox = false;
                }
            }
            if (!String.IsNullOrEmpty(Si.filenameWaeijiro))
            {
                if (Si.useWaeijiro)
                {
                    checkBoxStatus.modelWaeijiroCheckbox = true;
                }
                else
                {
                    checkBoxStatus.modelWaeijiroCheckbox = false;
                }
            }
            // These flags can set radios back on after the logic above: with useEJdict both radios
            // may end true, and useMainEijiro turns on the Eijiro radio even when no Eijiro file
            // was found.
            if (Si.useEJdict)
            {
                if (!String.IsNullOrEmpty(Si.filenameEJdict))
                {
                    checkBoxStatus.modelEJDicRadio = true;
                }
            }
            if (Si.useMainEijiro)
            {
                checkBoxStatus.modelEijiroRadio = true;
            }

            return checkBoxStatus;
        }

        /// <summary>
        /// ファイルリストからdictNameが存在するか調査して、
        /// 存在したらファイルパスを返す。
        /// </summary>
        /// <param name="files"></param>
        /// <param name="dictName"></param>
        /// <returns></returns>
        private string DictExist(IEnumerable<string> files, string dictName)
        {
            // Returns the first match in enumeration order, or an empty string when none matches
            // or files is empty.
            foreach (var f in files)
            {
                if (f.Contains(dictName))
                {
                    return f;
                }

            }
            return string.Empty;
        }
    }
    /// <summary>
    /// Per-tab search state: history maps each word to the result file of each dictionary it was
    /// searched in, and comboStack lists the words newest first. Both start null and UpdateDR does
    /// not create them, so the owner must assign them first.
    /// </summary>
    public class DictionaryResult
    {
        public Dictionary<string,Dictionary<Variable.DicEnum, string>> history = null;
        public ReactiveCollection<string> comboStack = null;

        /// <summary>
        /// Holds the last word passed to UpdateDR, set even when the rest of that update fails.
        /// </summary>
        public string word;
        public string htmlPath;
    }
    /// <summary>
    /// dictName,meanを保持するclass
    /// </summary>
    public class ResultList
    {
        /// <summary>
        /// One row from SearchDictionary, tagged with the dictionary it came from so rows from
        /// several dictionaries can share a list.
        /// </summary>
        public Variable.DicEnum dicEnum { get; set; }
        public string wordResult { get; set; }
        public string meanResult { get; set; }
    }

    /// <summary>
    /// Offers two schemes: DES string encryption with key and IV derived from a password and Base64
    /// output, and AES-CBC file encryption of deflate-compressed data with the IV stored at the
    /// head of the file.
    /// </summary>
    internal class EncryptOperation
    {
        /// <summary>
        /// Its UTF-8 bytes become the AES key in both Encode and Decode, so the byte count must be
        /// a legal AES key length and both sides must share it.
        /// </summary>
        private const string encKeyText = "SOURCE_FILE_IS_A";
        private const int BUFFER_SIZE = 4096;
        private const int KEY_SIZE = 128;
        /// <summary>
        /// A 128-bit block means a 16-byte IV, the count Encode writes at the start of a file and
        /// Decode reads back.
        /// </summary>
        private const int BLOCK_SIZE = 128;

        /// <summary>
        /// 文字列を暗号化する
        /// </summary>
        /// <param name="str">暗号化する文字列</param>
        /// <param name="key">暗号化に使用するパスワード</param>
        /// <returns>暗号化された文字列</returns>
        public string EncryptString(string str, string key)
        {
            //文字列をバイト型配列に変換
            byte[] strBytes = System.Text.Encoding.UTF8.GetBytes(str);

            //DESCryptoServiceProviderオブジェクトの作成
            System.Security.Cryptography.DESCryptoServiceProvider des =
                new System.Security.Cryptography.DESCryptoServiceProvider();

            //共有鍵と初期化ベクタを設定
            byte[] keyBytes = System.Text.Encoding.UTF8.GetBytes(key);
            // Key and IV both come from the same password bytes fitted to DES's 8 bytes, so a
            // given input and password always give the same ciphertext; a 3-byte password becomes
            // those 3 bytes and five zeros.
            des.Key = ResizeBytesArray(keyBytes, des.Key.Length);
            des.IV = ResizeBytesArray(keyBytes, des.IV.Length);

            //暗号化する
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            System.Security.Cryptography.ICryptoTransform encryptor = des.CreateEncryptor();
            System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, encryptor, System.Security.Cryptography.CryptoStreamMode.Write);
            cs.Write(strBytes, 0, strBytes.Length);
            // Writes the final padded block into ms; reading ms.ToArray before this would leave
            // out the last block.
            cs.FlushFinalBlock();
            byte[] encrypted = ms.ToArray();

            cs.Close();
            ms.Close();

            //Base64で文字列に変更して結果を返す
            return System.Convert.ToBase64String(encrypted);
        }
        /// <summary>
        /// Reverses EncryptString with the same password; bad Base64, a wrong password or broken
        /// padding all end in the catch and a null return.
        /// </summary>
        public string DecryptString(string str, string key)
        {
            try
            {
                //DESCryptoServiceProviderオブジェクトの作成
                System.Security.Cryptography.DESCryptoServiceProvider des =
                    new System.Security.Cryptography.DESCryptoServiceProvider();

                //共有鍵と初期化ベクタを設定
                byte[] keyBytes = System.Text.Encoding.UTF8.GetBytes(key);
                des.Key = ResizeBytesArray(keyBytes, des.Key.Length);
                des.IV = ResizeBytesArray(keyBytes, des.IV.Length);

                //復号化する
                System.IO.MemoryStream ms = new System.IO.MemoryStream(
                    System.Convert.FromBase64String(str));
                System.Security.Cryptography.ICryptoTransform decryptor = des.CreateDecryptor();
                System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, decryptor, System.Security.Cryptography.CryptoStreamMode.Read);
                // Decodes the plaintext as UTF-8 to match the encoding EncryptString used.
                System.IO.StreamReader sr = new System.IO.StreamReader(cs, System.Text.Encoding.UTF8);
                string decrypted = sr.ReadToEnd();

                sr.Close();
                cs.Close();
                ms.Close();

                return decrypted;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// バイト配列を指定したサイズに切り詰める
        /// 足りない場合は、XORで繰り返す
        /// </summary>
        /// <param name="bytes">リサイズ元のバイト配列</param>
        /// <param name="newSize">新しいサイズ</param>
        /// <returns>リサイズ後のバイト配列</returns>
        private static byte[] ResizeBytesArray(byte[] bytes, int newSize)
        {
            // Fits the bytes to newSize: a shorter or equal array is copied and padded with zeros;
            // a longer one is folded in with XOR, so 10 bytes into 8 place bytes 0–7, then XOR
            // byte 8 into position 0 and byte 9 into position 1.
            byte[] newBytes = new byte[newSize];
            if (bytes.Length <= newSize)
            {
                //元のバイト配列の方が小さい時
                //newBytesの後ろの方は0が入っている
                for (int i = 0; i < bytes.Length; i++)
                {
                    newBytes[i] = bytes[i];
                }
            }
            else
            {
                //元のバイト配列の方が大きい時
                //newBytesの最後にXORで入れていく
                int pos = 0;
                for (int i = 0; i < bytes.Length; i++)
                {
                    newBytes[pos++] ^= bytes[i];
                    if (pos >= newBytes.Length)
                    {
                        pos = 0;
                    }
                }
            }
            return newBytes;
        }
        private uint CRYPT = 0x131;
        // 判定.
        private bool s_d(uint cry)
        {
            // After the XOR the value passes when its upper 16 bits equal its lower 16: 0x00050134
            // XOR 0x131 gives 0x00050005, so value 5 equals chk 5 and the result is true.
            cry ^= CRYPT;
            uint value = cry >> 16;
            uint chk = cry & 0xffff;
            return value == chk;
        }

        /// <summary>
        /// MACアドレスを取得する
        /// </summary>
        /// <returns></returns>
        public List<System.Net.NetworkInformation.PhysicalAddress> GetPhysicalAddress()
        {
            // Gathers the address of each interface that is up and whose type is neither Unknown
            // nor Loopback, in the order the system lists them; the list is empty when none
            // qualifies.
            List<System.Net.NetworkInformation.PhysicalAddress> physicals =
                new List<System.Net.NetworkInformation.PhysicalAddress>();
            System.Net.NetworkInformation.NetworkInterface[] adapters =
                System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

            foreach (System.Net.NetworkInformation.NetworkInterface adapter in adapters)
            {
                if (System.Net.NetworkInformation.OperationalStatus.Up == adapter.OperationalStatus &&
                    System.Net.NetworkInformation.NetworkInterfaceType.Unknown != adapter.NetworkInterfaceType &&
                    System.Net.NetworkInformation.NetworkInterfaceType.Loopback != adapter.NetworkInterfaceType)
                {
                    physicals.Add(adapter.GetPhysicalAddress());
                }
            }
            return physicals;
        }
        /// <summary>
        /// Password shared by GetMachineName, GetEncString and GetDecryptString, so strings from
        /// GetEncString decrypt only through GetDecryptString.
        /// </summary>
        private static string encKey = "InquiryLicenseServer";
        /// <summary>
        /// マシンネームを取得して文字化け対策をする
        /// </summary>
        /// <returns></returns>
        internal string GetMachineName()
        {
            var machinename = Environment.MachineName;

            // Only the machine name's first character is encrypted, so machines whose names start
            // with the same character get the same string; control characters are then filtered
            // from the Base64 text.
            var mstr = EncryptString(machinename[0].ToString(), encKey).Where(c => !Char.IsControl(c)).ToArray();
            return new string(mstr);
        }
        internal string GetEncString(string str)
        {
            return EncryptString(str, encKey);
        }
        internal string GetDecryptString(string str)
        {
            return DecryptString(str, encKey);
        }

        /// <summary>
        /// Output layout is the 16-byte random IV followed by the AES-CBC ciphertext of the
        /// deflate-compressed source. The stacked usings dispose the source stream first, then the
        /// deflate stream, which flushes its remaining compressed data, and then the crypto stream,
        /// which writes the final padded block.
        /// </summary>
        public static void Encode(string src, string dst)
        {
            // AES-CBC-PCKS5 のオブジェクトを生成する.
            using (System.Security.Cryptography.AesManaged aes = new System.Security.Cryptography.AesManaged())
            {
                // パラメータの設定.
                aes.KeySize = KEY_SIZE;
                aes.BlockSize = BLOCK_SIZE;
                aes.Mode = System.Security.Cryptography.CipherMode.CBC;
                // Set after KeySize; GenerateIV then gives each output file a different IV, so
                // encoding the same source twice yields different bytes.
                aes.Key = System.Text.Encoding.UTF8.GetBytes(encKeyText);
                // Initialize IV buffer as random value.
                aes.GenerateIV();
                // 暗号化器を生成.
                System.Security.Cryptography.ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
                // 暗号化ファイルへ書き込む.
                using (System.IO.FileStream fs = new System.IO.FileStream(dst, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                {
                    // 初期化ベクトルを書き込む.
                    fs.Write(aes.IV, 0, aes.IV.Length);
                    // 暗号化ファイルに内容を書き込む.
                    using (System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(fs, encryptor, System.Security.Cryptography.CryptoStreamMode.Write))
                    using (System.IO.Compression.DeflateStream ds = new System.IO.Compression.DeflateStream(cs, System.IO.Compression.CompressionMode.Compress))
                    using (System.IO.FileStream srcfs = new System.IO.FileStream(src, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        byte[] clearBuffer = new byte[BUFFER_SIZE];
                        // Copies in chunks of BUFFER_SIZE until Read returns 0 at the end of the
                        // source.
                        int readBytes = srcfs.Read(clearBuffer, 0, clearBuffer.Length);
                        //srcファイルからstreamに平分を書き込む
                        while (readBytes > 0)
                        {
                            ds.Write(clearBuffer, 0, readBytes);
                            readBytes = srcfs.Read(clearBuffer, 0, clearBuffer.Length);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ファイルの復号
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dst"></param>
        public void Decode(string src, string dst)
        {
            // AES-CBC-PKC7 オブジェクトを生成する.
            using (System.Security.Cryptography.AesManaged aes = new System.Security.Cryptography.AesManaged())
            {
                // パラメータの設定.
                aes.KeySize = KEY_SIZE;
                // Must use the same key, block size and mode as Encode for the data to come back.
                aes.BlockSize = BLOCK_SIZE;
                aes.Mode = System.Security.Cryptography.CipherMode.CBC;
                aes.Key = System.Text.Encoding.UTF8.GetBytes(encKeyText);
                // 暗号化ファイルを開く.
                using (System.IO.FileStream encryptedFileStream = new System.IO.FileStream(src, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    // 初期化ベクトルをセット.
                    byte[] iv = new byte[aes.IV.Length];
                    // Takes the IV from the first bytes written by Encode; the crypto stream then
                    // reads on from this position, so only the ciphertext after the IV is
                    // decrypted.
                    encryptedFileStream.Read(iv, 0, iv.Length);
                    aes.IV = iv;
                    // 復号器を生成.
                    System.Security.Cryptography.ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                    // 復号ストリームを生成する.
                    using (System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(encryptedFileStream, decryptor, System.Security.Cryptography.CryptoStreamMode.Read))
                    using (System.IO.Compression.DeflateStream ds = new System.IO.Compression.DeflateStream(cs, System.IO.Compression.CompressionMode.Decompress))
                    using (System.IO.FileStream dstfs = new System.IO.FileStream(dst, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                    {
                        // 内容を読み込んで、復号化する.
                        byte[] buffer = new byte[BUFFER_SIZE];
                        // A wrong key or damaged file surfaces as an exception from these reads,
                        // which is not caught here; dst has already been created or truncated, so
                        // it may be left partly written.
                        int readBytes = ds.Read(buffer, 0, buffer.Length);
                        while (readBytes > 0)
                        {
                            dstfs.Write(buffer, 0, readBytes);
                            readBytes = ds.Read(buffer, 0, buffer.Length);
                        }
                    }
                }
            }
        }
    }
}
