/*
 * Gives each test run its own config and temp folders and builds encrypted SQLite dictionary files
 * for tests to read. The module initializer runs before any test and points XDG_CONFIG_HOME and
 * TMPDIR at a fresh run folder, so dictionary files made later land there. The whole folder is
 * deleted when the process exits, and xUnit runs the test collections one at a time.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RapidDict.Tests
{
    internal static class TestEnv
    {
        /// <summary>
        /// AppData (XDG_CONFIG_HOME on Linux) and the temp folder point at a folder of this run.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            // The root sits in the temp folder as it was before TMPDIR changes, and the "N" Guid
            // format gives 32 hex digits without hyphens.
            var root = Path.Combine(Path.GetTempPath(), "rapiddict-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "config"));
            Directory.CreateDirectory(Path.Combine(root, "tmp"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
            Environment.SetEnvironmentVariable("TMPDIR", Path.Combine(root, "tmp") + "/");
            // Deletes the run folder recursively, including every dictionary written under it.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Directory.Delete(root, true);
        }

        /// <summary>
        /// An encrypted dictionary file with a table items(word, mean), as the program reads it.
        /// </summary>
        internal static string MakeDictionary(string name, params (string word, string mean)[] rows)
        {
            // The folder is resolved after Init has run, so it follows the redirected
            // XDG_CONFIG_HOME.
            var dir = new Model.DictionaryModels().GetDictPathInAppdata();
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, name);
            // Pooling=False means the file is not held by a pooled connection once this using
            // block disposes it.
            using (var connection = new SqliteConnection("Data Source=" + path + ";Password=SELECT_DATA_FROM_ITEMS;Pooling=False"))
            {
                connection.Open();
                var create = connection.CreateCommand();
                create.CommandText = "create table items(word text, mean text);";
                create.ExecuteNonQuery();
                // With no rows, the file still gets an empty items table.
                foreach (var (word, mean) in rows)
                {
                    var insert = connection.CreateCommand();
                    insert.CommandText = "insert into items(word, mean) values (@w, @m);";
                    insert.Parameters.AddWithValue("@w", word);
                    // A null mean is stored as SQL NULL through DBNull.Value.
                    insert.Parameters.AddWithValue("@m", (object)mean ?? DBNull.Value);
                    insert.ExecuteNonQuery();
                }
            }
            return path;
        }
    }
}
