/*
 * Reduces a single English word to a base singular form. Input that is not exactly one token, or
 * that does not start with a lowercase letter, is returned as it is. Other words are lowercased
 * and then tried in turn against a list of words left unchanged, a rule for words ending in "ss",
 * a table of irregular plurals and a chain of regular-expression rewrites. The instance holds only
 * these fixed tables, so calls do not affect each other.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace RapidDict.Model
{
    class EnglishWordConverter
    {
        /// <summary>
        /// An exact match here skips every plural rule, so words such as "series" or "species" keep
        /// their final s.
        /// </summary>
        string[] unConversionWord = {
            "deer","fish","measles","ois","pox","rice","sheep","Amoyese","bison","bream","buffalo",
            "cantus","carp","cod","coitus","corps","diabetes","elk","equipment","flounder","gallows"
            ,"Genevese","Gilbertese","graffiti","headquarters","herpes"
            ,"information","innings","Lucchese","mackerel","mews","moose","mumps"
            ,"news","nexus","Niasese","Pekingese","Portuguese","proceedings"
            ,"rabies","salmon","scissors","series","shears","siemens","species"
            ,"testes","trousers","trout","tuna","whiting","wildebeest","Yengeese",
            "as","kia","asap","was","process"
        };
        /// <summary>
        /// Checked by exact key after the word list and the "ss" rule; a hit returns the mapped
        /// form directly, e.g. "children" gives "child", and no pattern is tried.
        /// </summary>
        Dictionary<string, string> singulerIrregular
            = new Dictionary<string, string>
            {
                {"atlases","atlas" },
                {"children","child" },
                {"corpuses","corpus" },
                {"ganglions","ganglion" },
                {"genera","genus" },
                {"graffiti","graffito" },
                {"leaves","leaf" },
                {"men","man" },
                {"monies","money" },
                {"mythoi","mythos" },
                {"numina","numen"},
                {"opuses", "opus" },
                {"penises","penis" },
                {"people","person" },
                {"sexes","sex" },
                {"soliloquies","soliloquy" },
                {"testes","testis" },
                {"women","woman" },
                {"moves","move" },
                {"processes","process" },
        };
        /// <summary>
        /// Each key is a regex and each value its replacement. The loop stops at the first pattern
        /// whose replacement changes the word, so the narrow endings must stay ahead of the
        /// catch-all "(.*)s$". The closing "(.*)" leaves any word as it is.
        /// </summary>
        Dictionary<string, string> singularPattern
            = new Dictionary<string, string>
            {
                {"(s)tatuses$","$1tatus" },
                {"^(ox)en$","$1" },
                {"([m|l])ice$","$1ouse"},
                {"(matr)ices$","$1ix" },
                {"(vert|ind)ices$","$1ex"},
                {"(cris|ax|test)es$","$1is"},
                {"(x|ch|ss|sh)es$","$1"},
                {"(r|t|c)ies$","$1y"},
                {"(movie)s$","$1"},
                {"(hive)s$","$1"},
                {"(tive)s$","$1"},
                {"([lr])ves$","$1f"},
                {"([^f])ves$","$1fe"},
                {"(analy|ba|diagno|parenthe|synop|the)ses$","$1sis"},
                {"([ti])a$","$1um"},
                {"(buffal|tomat)oes$","$1o"},
                {"(bu)ses$","$1s"},
                {"(alias)es","$1"},
                {"(octop|vir)i$","$1us"},
                {"(.*)s$","$1"},
                {"(.*)","$1"},
            };
        public EnglishWordConverter()
        {

        }
        public string ToStandardWord(string str)
        {
            char[] delimiterChars = { ' ', '　' };
            string[] keyWords = str.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
            // Phrases and blank input come back exactly as given, untouched by any rule.
            if (keyWords.Length > 1 || keyWords.Length == 0)
            {
                return str;
            }
            string retval = keyWords[0];
            string result = string.Empty;
            // A token starting with an uppercase letter, digit or symbol is returned unchanged,
            // e.g. "Boxes" stays "Boxes".
            if (retval.Length > 0 && !char.IsLower(retval[0]))
            {
                return retval;
            }
            retval = retval.Replace(" ", string.Empty);
            retval = retval.Replace("　", string.Empty);
            retval = retval.ToLower();
            foreach (string ch in unConversionWord)
            {
                if (retval == ch)
                {
                    return retval;
                }
            }
            // Keeps singular words such as "glass" from losing their last s in the catch-all rule.
            if (retval.EndsWith("ss"))
            {
                return retval;
            }
            
            if (singulerIrregular.ContainsKey(retval))
            {
                return singulerIrregular[retval];
            }

            // Example: "cities" matches none of the earlier patterns, then "(r|t|c)ies$" rewrites
            // it to "city" and the loop stops; "dogs" reaches "(.*)s$" and becomes "dog".
            foreach (KeyValuePair<string, string> pair in singularPattern)
            {
                result = System.Text.RegularExpressions.Regex.Replace(retval, pair.Key, pair.Value);
                if(result != string.Empty && result != retval)
                {
                    retval = result;
                    break;
                }
            }
            return retval;
        }
    }
}
