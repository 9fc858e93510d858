using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FenreTia.Helpers
{
    /// <summary>
    /// Turns "{ key = value; }" objects and "( a, b )" arrays into JSON: "{ a = 1; b = (x, y); }" →
    /// {"a":"1","b":["x","y"]}. Every leaf is a string.
    /// </summary>
    public class ToStringParser
    {
        /// <summary>
        /// Parses from to string.
        /// </summary>
        /// <returns>The from to string.</returns>
        /// <param name="toString">To string of the object to parse</param>
        public static JToken ParseFromToString(string toString)
        {
            // Null input gives null; any other input gives a token.
            JToken jsonData = null;

            if (toString != null)
            {
                string trimString = TrimFromNewLineAndTabs(toString);

                //Remove last Character if there is ";" at the end
                if (trimString.EndsWith(";"))
                {
                    trimString = trimString.Substring(0, trimString.Length - 1);
                }

                //===========Case JArray=============
                if (HasStartAndEnd(trimString, "(", ")"))
                {
                    // Takes the text between the first '(' and the last ')', split on commas
                    // outside nested brackets and quotes, so nested items stay whole.
                    string[] valueStrings = SplitOutsideBrackets(ExtractValueBetweenChar(toString, "(", ")"), ',');
                    JArray jarray = new JArray();

                    foreach (string currValueString in valueStrings)
                    {
                        // Quotes are removed after splitting, so a quoted comma stays inside its
                        // item. Empty items are skipped: "(a, )" → ["a"].
                        string cleanString = currValueString.Trim().Replace("\"", string.Empty); ;

                        if (cleanString.Length > 0)
                        {
                            jarray.Add(ParseFromToString(cleanString));
                        }
                    }
                    jsonData = jarray;
                }

                //===========Case JObject=============
                else if (HasStartAndEnd(trimString, "{", "}"))
                {
                    var valueString = ExtractValueBetweenChar(toString, "{", "}");
                    jsonData = new JObject();

                    // Deep case when a {Object} has a single KEY whose value is an ARRAY or an OBJECT
                    // The behaviour of the parser shoud be:
                    // 1) When the only value is an array or another object => recursion
                    // 2) Otherwise => loop over the single keys and values (each value parsed again)
                    if (AreThereAnyArrayOrDictionary(valueString) && SplitOutsideBrackets(valueString, ';').Count(s => s.Trim().Length > 0) == 1)
                    {
                        //====== FIND THE KEY =====
                        int positionOfEqual = valueString.IndexOf('=');
                        // Reached only for a single entry. The key is the text before the first
                        // '=' and, unlike in the loop below, keeps its quotes: "{ l = (a, b); }" →
                        // {"l":["a","b"]}.
                        string subKeyString = valueString.Substring(0, positionOfEqual);
                        subKeyString = TrimFromNewLineAndTabs(subKeyString);

                        //==== FIND THE VALUE, IT COULD BE A OBJECT OR A ARRAY ====
                        string subValueString = valueString.Substring(positionOfEqual + 1, valueString.Length - positionOfEqual - 1);
                        //remove last ';' if exists
                        if (subValueString.EndsWith(";"))
                        {
                            subValueString = subValueString.Substring(0, subValueString.Length - 1);
                        }
                        subValueString = TrimFromNewLineAndTabs(subValueString);

                        // RECURSION!!!
                        ((JObject)jsonData)[subKeyString] = ParseFromToString(subValueString);
                    }
                    else
                    //Normal cicle for {} objects with strings
                    {

                        foreach (string currValueString in SplitOutsideBrackets(valueString, ';'))
                        {
                            // A count of 2 keeps later '=' in the value: "a = b = c" → key "a",
                            // value "b = c". Pieces without '=', like the empty one after the last
                            // ';', are skipped.
                            string[] jobjectChunk = currValueString.Split(new[] { '=' }, 2);

                            if (jobjectChunk.Length == 2)
                            {
                                string key = jobjectChunk[0].Replace("=", "").Replace("\"", string.Empty).Trim();
                                string value = jobjectChunk[1].Replace("\"", string.Empty).Trim();

                                ((JObject)jsonData)[key] = ParseFromToString(value);
                            }
                        }
                    }
                }

                //Base case, is a JValue
                else
                {
                    // In this leaf case numbers and booleans stay strings; no type is guessed.
                    jsonData = new JValue(trimString);
                }
            }

            return jsonData;
        }

        /// <summary>
        /// check if is an Array or a Dictionary
        /// </summary>
        /// <returns><c>true</c>, if or dictionary was ised, <c>false</c> otherwise.</returns>
        /// <param name="toString">To string.</param>
        private static bool IsArrayOrDictionary(string toString)
        {
            bool isArrayOrDictCase = false;

            if (toString != null)
            {
                string subValueTrimmed = TrimFromNewLineAndTabs(toString);

                //====== IS ARRAY OR A DICTIONARY? ======
                if (HasStartAndEnd(subValueTrimmed, "(", ")") || HasStartAndEnd(subValueTrimmed, "{", "}"))
                {
                    isArrayOrDictCase = true;
                }
                else
                {
                    isArrayOrDictCase = false;
                }
            }
            return isArrayOrDictCase;
        }

        /// <summary>
        /// Just check if there is an ARRAY or DICT
        /// </summary>
        private static bool AreThereAnyArrayOrDictionary(string toString)
        {
            // Any '(' or '{' counts, wherever it sits, even inside a quoted value.
            return (toString != null && toString.IndexOf('(') > -1) || toString.IndexOf('{') > -1;
        }

        /// <summary>
        /// has start and end
        /// </summary>
        /// <returns><c>true</c>, if start and end was hased, <c>false</c> otherwise.</returns>
        /// <param name="toString">To string.</param>
        /// <param name="start">Start.</param>
        /// <param name="end">End.</param>
        private static bool HasStartAndEnd(string toString, string start, string end)
        {
            return toString != null && (toString.StartsWith(start) && toString.EndsWith(end));
        }

        /// <summary>
        /// trims from newline and tabs
        /// </summary>
        /// <returns>The from newline and tabs.</returns>
        /// <param name="toString">To string.</param>
        private static string TrimFromNewLineAndTabs(string toString)
        {
            string trimmedString = "";

            if (toString != null)
            {
                // Removes newlines, carriage returns and tabs everywhere, not only at the ends.
                // Null gives "".
                trimmedString = toString.Replace("\n", "").Replace("\r", "").Replace("\t", "").Trim();
            }
            return trimmedString;
        }

        /// <summary>
        /// Extracts the value between char.
        /// </summary>
        /// <returns>The value between char.</returns>
        /// <param name="toString">To string.</param>
        /// <param name="start">Start.</param>
        /// <param name="end">End.</param>
        private static string ExtractValueBetweenChar(string toString, string start, string end)
        {
            // Uses the first start and the last end delimiter, so inner pairs stay: "{a = {b =
            // c;};}" → "a = {b = c;};".
            int startIndex = toString.IndexOf(start) + 1;
            int lastIndex = toString.LastIndexOf(end);

            return TrimFromNewLineAndTabs(toString.Substring(startIndex, toString.Length - (toString.Length - lastIndex) - startIndex));
        }

        /// <summary>
        /// Splits at the separators that are outside brackets and quotes
        /// </summary>
        /// <returns>The parts.</returns>
        /// <param name="toString">To string.</param>
        /// <param name="separator">Separator.</param>
        private static string[] SplitOutsideBrackets(string toString, char separator)
        {
            // One depth counter serves both bracket kinds, and every '"' flips quoting, with no
            // escapes. There is always at least one part: "a;(b;c);" → "a", "(b;c)", "".
            var parts = new List<string>();
            int depth = 0;
            int start = 0;
            bool quoted = false;

            for (int i = 0; i < toString.Length; i++)
            {
                char c = toString[i];
                if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (!quoted && (c == '(' || c == '{'))
                {
                    depth++;
                }
                else if (!quoted && (c == ')' || c == '}'))
                {
                    depth--;
                }
                else if (!quoted && depth == 0 && c == separator)
                {
                    parts.Add(toString.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(toString.Substring(start));

            return parts.ToArray();
        }
    }
}
