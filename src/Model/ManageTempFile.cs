/*
 * Writes generated HTML to uniquely named files in the system temp directory and removes them
 * later. Before each write it copies a GRA folder from the app's roaming dictionary directory into
 * temp, beside the HTML files. DeleteTempfiles removes both the rapiddict_ files and that folder.
 * Failures in either method are logged and swallowed.
 */
using NLog;
using System;
using System.IO;

namespace RapidDict.Model
{
    internal class ManageTempFile
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /*
        * Tempディレクトリにhtmlファイルを作成し、そのパスを返す
        * 
        */
        internal string MakeTempFile(string strings)
        {
            try
            {
                // webView2動作のためディレクトリをコピー
                String roamingDir = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RapidDict", RapidDict.Variable.Params.DICTDIR) + RapidDict.Variable.Params.TEXTDIR + "GRA";
                String tempGra = Path.Combine(Path.GetTempPath(), "GRA");
                RapidDict.Variable.Systems.CopyDictionary(roamingDir, tempGra);
                // Tempフォルダにファイル名をランダムに決めて作成 
                String htmlFile = Path.GetRandomFileName();
                // Pages that contain the :NoHit marker get a _nohits suffix; for example, a random
                // name ab12cd34.efg becomes rapiddict_ab12cd34.efg_nohits.html.
                if (strings.Contains(":NoHit"))
                {
                    htmlFile += "_nohits";
                }
                String tempFileName = Path.Combine(Path.GetTempPath(), "rapiddict_" + htmlFile + ".html");
                // Returning inside the using block disposes the writer first, so the file is
                // flushed and closed before the caller gets its path. On any exception, including
                // a failed copy, the caller gets an empty string instead.
                using (StreamWriter sw = new StreamWriter(tempFileName))
                {
                    sw.Write(strings);
                    return tempFileName;
                }
            }
            catch (Exception e)
            {
                logger.Error("[MakeTempFile] Get exception on. message:" + e.Message);
                return string.Empty;
            }
        }

        /*
      * 一時ファイルを削除する
      * 
      */
        internal void DeleteTempfiles()
        {
            try
            {
                // Matches only top-level temp files with the rapiddict_ prefix; one failed
                // deletion skips the remaining files and the GRA folder through the outer catch.
                foreach (var file in Directory.GetFiles(Path.GetTempPath(), "rapiddict_*.*", SearchOption.TopDirectoryOnly))
                {
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }

                String tempGra = Path.Combine(Path.GetTempPath(), "GRA");
                if (Directory.Exists(tempGra))
                {
                    Directory.Delete(tempGra, true);
                }

            }
            catch (Exception e)
            {
                logger.Error("[deleteTempfiles] Get exception on. message:" + e.Message);
            }
        }
    }
}
