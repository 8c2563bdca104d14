/*
 * Builds complete HTML pages as strings for the result view: one page for dictionary hits, and
 * fixed pages for the idle, searching, error, no-hit, missing-dictionary, invalid-dictionary and
 * interrupted states. Every page shares the same doctype, UTF-8 meta tag and #EEEEEE background,
 * and most take their fonts from the static Si settings. MakeResultTags turns each entry's ■
 * separators into line breaks. It also turns an embedded ◆file: reference into a link, using a
 * DictionaryModels instance to find the target path. The no-hit markup carries name=":NoHit",
 * which ManageTempFile.MakeTempFile looks for when it names the file the HTML is written to.
 */
using System;
using System.Collections.Generic;
using RapidDict.Variable;

namespace RapidDict.Model
{
    public class ManageHtml
    {
        /// <summary>
        /// Used in this class only to resolve ◆file: references into link targets in
        /// MakeResultTags.
        /// </summary>
        private DictionaryModels Dic = new DictionaryModels();
        /*
        * 辞書記述をhtmlタグにする
        * 
        */
        internal string MakeResultTags(string searchWord, Dictionary<string, string> result)
        {
            // The page grows by concatenation in a fixed order: the document head, then a
            // body-wide div with the configured Latin and Japanese fonts, then the heading, then
            // the entries.
            string resultTags = "<!DOCTYPE html><html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"/></head><body bgcolor = \"#EEEEEE\">";
            resultTags += "<div style=\"color:black; font-size:" + Si.font_size + "pt;font-family:" + Si.font_name + "," + Si.font_name_ja + ";line-height: 2.0em\">";
            // The search word is drawn 12 points larger than the body text; for example, with
            // Si.font_size 12 it appears at 24pt in navy.
            resultTags += "<span style=\"color : navy ; font-size: " + (Si.font_size + 12) + "pt; font-family:" + Si.font_name + "," + Si.font_name_ja + "\"> " + searchWord + "</span><p> ";
            // A null or empty dictionary ends the page early with the same no-hit block as
            // ShowNoHitsHtml, including the :NoHit name.
            if (result == null || result.Count == 0)
            {
                resultTags += "<div style=\"color : gray; font-size:12pt; font-family:" + Si.font_name + "," + Si.font_name_ja + "\" name=\":NoHit\" > *** ヒットなし *** </div><p>";
                resultTags += "</body></html>";
                return resultTags;
            }
            // Each entry becomes a blue key followed by its value, in the dictionary's enumeration
            // order, with no separator markup added between entries; key and value are inserted as
            // HTML exactly as they are.
            foreach (var s in result)
            {
                string key = s.Key;
                string val = s.Value;
                // Entries with an empty key skip the transformations below and are appended with
                // their raw value.
                if (s.Key.Length != 0)
                {
                    // 区切り記号■を<BR>に変換
                    val = val.Replace("■", "<BR>");

                    // 無料辞書は別ファイル記述されていてリンクを埋め込む必要あり
                    if (val.Contains("◆file:"))
                    {
                        // The offset 6 is the length of the ◆file: marker, so everything after the
                        // first marker, to the end of the value, is taken as the file name, minus
                        // any <br> in any letter case. Example: "see◆file:a.txt■" first becomes
                        // "see◆file:a.txt<BR>". The fileName is then "a.txt", and "file:a.txt" is
                        // replaced by a link to the resolved path, leaving the ◆ before it and the
                        // <BR> after it.
                        int index = val.IndexOf("◆file:") + 6;
                        string fileName = val.Substring(index).Replace("<br>","", StringComparison.OrdinalIgnoreCase);
                        string hrefFile = Dic.SearchDecodedTextfile(fileName);
                        // Every occurrence of "file:" followed by the name is replaced, not only
                        // the one at the first marker.
                        val = val.Replace("file:" + fileName, "<a href=\"" + hrefFile + "\">" + fileName + "</a>");
                    }
                }
                resultTags += "<span style=\"color:#0000CC\">"+key+"</span>&nbsp;&nbsp;<span style =\"color:black\">"+val+"</span>";
            }
            resultTags += "</div>";
            // Defines a page-level function buttonClick(clicked_file, val) that sets the inner
            // HTML of the element whose id is "text_" followed by clicked_file.
            resultTags += @"
                <script>
                    function buttonClick(clicked_file,val){
                    document.getElementById(""text_"" + clicked_file).innerHTML = val;
                    }
                    </script>
                    ";
            resultTags += "</body></html>";
            return resultTags;
        }

        /// <summary>
        /// Empty Japanese-language page with only the shared background; ShowBlank returns
        /// identical markup.
        /// </summary>
        internal string ShowInitialHtml()
        {
            return " <!DOCTYPE html><html lang=\"ja\"><head><meta http-equiv = \"Content-Type\" content = \"text/html; charset=utf-8\"/></head><body bgcolor = \"#EEEEEE\"></body></html>";
        }

        /// <summary>
        /// Fixed searching-in-progress notice in navy 12pt; it uses the font names from Si but not
        /// the font size.
        /// </summary>
        internal string ShowSeachingHtml()
        {
            return " <!DOCTYPE html><html lang=\"ja\"><head><meta http-equiv = \"Content-Type\" content = \"text/html; charset=utf-8\"/></head><body bgcolor = \"#EEEEEE\"><span style=\"color:navy; font-size:12pt; font-family:" + Si.font_name + "," + Si.font_name_ja + "\" > 検索中・・・ </span > </body></html>";
        }

        /*
        * エラーメッセージ表示用Html
        * 
        */
        internal string ShowErrorHtml(string exMessage)
        {
            // The exception text is inserted as is between asterisks, in dark red 9pt, smaller
            // than the other status pages.
            return " <!DOCTYPE html><html lang=\"ja\"><head><meta http-equiv = \"Content-Type\" content = \"text/html; charset=utf-8\"/></head><body bgcolor = \"#EEEEEE\"><span style=\"color:#AA0000; font-size:9pt; font-family:" + Si.font_name + "," + Si.font_name_ja + "\" >**** " + exMessage + " ****</span > </body></html>";
        }

        /*
        * ヒットなし応答表示用Html
        * 
        */
        internal string ShowNoHitsHtml(string searchWord)
        {
            // Same markup as the no-hit branch of MakeResultTags without the font-wrapping div, so
            // it also carries the :NoHit marker.
            string resultTags = "<!DOCTYPE html><html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"/></head><body bgcolor = \"#EEEEEE\">";
            resultTags += "<span style=\"color : navy ; font-size: " + (Si.font_size + 12) + "pt; font-family:" + Si.font_name + "," + Si.font_name_ja + "\"> " + searchWord + "</span><p> ";
            resultTags += "<div style=\"color : gray; font-size:12pt; font-family:" + Si.font_name + "," + Si.font_name_ja + "\" name=\":NoHit\" > *** ヒットなし *** </div><p>";
            resultTags += "</body></html>";
            return resultTags;
        }

        /*
        * 検索結果表示ファイルなしHtml
        * 
        */
        internal string ShowFileNotExistHtml()
        {
            // Fixed notice, taking no arguments, that the result data was not found and the search
            // should be repeated.
            return " <!DOCTYPE html><html lang=\"ja\"><head><meta http-equiv = \"Content-Type\" content = \"text/html; charset=utf-8\"/></head><body bgcolor = \"#EEEEEE\"><span style=\"color:navy; font-size:12pt; font-family:" + Si.font_name + "," + Si.font_name_ja + "\" > 検索結果データが見つかりません・・・再度検索して下さい。 </span > </body></html>";
        }
        /*
        * 検索した辞書がなかった場合Html
        * 
        */
        internal string ShowDictionaryNotExistHtml(DicEnum dictName)
        {
            // The dictionary label comes from DictionaryName.DictName indexed by the enum's
            // numeric value; for example, DicEnum.Waeijiro gives index 2, so the value passed must
            // be a valid position in that array.
            return " <!DOCTYPE html><html lang=\"ja\"><head><meta http-equiv = \"Content-Type\" content = \"text/html; charset=utf-8\"/></head><body bgcolor = \"#EEEEEE\"><span style=\"color:#FF6600; font-size:10pt\">《" + DictionaryName.DictName[(int)dictName] + "》</span><br><span style=\"color:#AA0000; font-size:12pt; font-family:" + Si.font_name + "," + Si.font_name_ja + "\" > 辞書ファイルが見つからないため検索できませんでした。 </span ><p> </body></html>";
        }

        /*
        * すべての辞書がなかった場合Html
        * 
        */
        internal string ShowAllDictionaryNotExist()
        {
            // Fixed notice that no dictionary files were found; unlike ShowDictionaryNotExistHtml,
            // it names no dictionary.
            return " <!DOCTYPE html><html lang=\"ja\"><head><meta http-equiv = \"Content-Type\" content = \"text/html; charset=utf-8\"/></head><body bgcolor = \"#EEEEEE\"><div style=\"color:maroom; font-size:10pt; font-family:" + Si.font_name + "," + Si.font_name_ja + "\" > **** 辞書ファイルが見つかりません **** </ div > </body></html>";
        }

        internal string ShowInvalidDictionary()
        {
            // Fixed notice that the dictionary files are not valid.
            return " <!DOCTYPE html><html lang=\"ja\"><head><meta http-equiv = \"Content-Type\" content = \"text/html; charset=utf-8\"/></head><body bgcolor = \"#EEEEEE\"><div style=\"color:maroom; font-size:10pt; font-family:" + Si.font_name + "," + Si.font_name_ja + "\" > **** 辞書ファイルが有効ではありません。 **** </ div > </body></html>";
        }

        internal string ShowBlank()
        {
            return " <!DOCTYPE html><html lang=\"ja\"><head><meta http-equiv = \"Content-Type\" content = \"text/html; charset=utf-8\"/></head><body bgcolor = \"#EEEEEE\"></body></html>";
        }

        /// <summary>
        /// Fixed notice that the search was interrupted, styled like the searching page.
        /// </summary>
        internal string ShowInterrruptionHtml()
        {
            return " <!DOCTYPE html><html lang=\"ja\"><head><meta http-equiv = \"Content-Type\" content = \"text/html; charset=utf-8\"/></head><body bgcolor = \"#EEEEEE\"><span style=\"color:navy; font-size:12pt; font-family:" + Si.font_name + "," + Si.font_name_ja + "\" > 検索を中断しました </span > </body></html>";
        }

    }
}
