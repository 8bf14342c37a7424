/*
 * Translates numbered Japanese text files into English through Google Translate's web endpoint,
 * for each number in a range given on the command line. Main builds each file name and hands the
 * ja/ and en/ paths to BulkTl, which copies three section headers and runs TranslateEntries once
 * per section with different formatting flags. TranslateEntries checks each entry's number,
 * gathers its lines up to a dashed separator and sends them to Translate, which pulls the
 * translated text out of the raw response.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.NBitcoin;

namespace BOTTL
{
    class Program
    {
        /// <summary>
        /// Breaks at the last space at or before index size, or cuts hard at size if there is none,
        /// then wraps the rest after trimming its leading spaces; e.g. "aaa bbb" with size 5 finds
        /// the space at 3 and gives "aaa\nbbb". Newlines already in v count as ordinary characters.
        /// </summary>
        private static string Wrap(string v, int size)
        {
            v = v.TrimStart();
            if (v.Length <= size) return v;
            var i = v.LastIndexOf(' ', size);
            if (-1 == i) i = Math.Min(v.Length, size);
            return v.Substring(0, i) + (i >= v.Length ? "" : "\n" + Wrap(v.Substring(i), size));
        }

        private static string Translate(ref WebClient webClient, string word)
        {

            var fromLanguage = "ja";
            var toLanguage = "en";

            // the google translate url
            var url = $"{Environment.GetEnvironmentVariable("BOTTL_TRANSLATE_URL") ?? "https://translate.googleapis.com"}/translate_a/single?client=gtx&sl={fromLanguage}&tl={toLanguage}&dt=t&q={HttpUtility.UrlEncode(word)}";

            // Download errors are not caught here and reach Main's per-file handler.
            var translation = webClient.DownloadString(url);

            // remove the first [[[
            translation = translation.Substring(3, translation.Length - 3);
            try
            {
                var translationStr = "";

                // Each piece must start with one character before the text, and the text runs up
                // to the next "," sequence; e.g. "Hello","... gives Hello. A piece without that
                // sequence throws, and the whole result becomes an empty string.
                var list = translation.Split(new[] { "]]],[" }, StringSplitOptions.None);

                foreach (var trans in list)
                {
                    var translatedStr = trans.Substring(1, trans.IndexOf( "\",\"" , 1, StringComparison.Ordinal) - 1);
                    
                    translationStr += translatedStr;
                }

                // Unescape turns escapes left in the response, such as \n, back into real
                // characters.
                return Regex.Unescape(translationStr);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Handles count entries numbered from 0, each a header line, text lines, then a line
        /// starting with ten dashes.
        /// </summary>
        private static void TranslateEntries(ref StreamReader rdr, ref StreamWriter wr, ref WebClient web, int count, bool keepPrefix, bool trim)
        {
            for (var i = 0; i < count; i++)
            {
                try
                {
                    var s = rdr.ReadLine();
                    wr.WriteLine(s);
                    // Characters 1 to 4 of the header must parse to i; a mismatch prints the
                    // number and ends the whole process.
                    var a = s.Substring(1, 4);
                    var num = int.Parse(a);
                    if (num != i)
                    {
                        Console.WriteLine(a);
                        Environment.Exit(1);
                    }
                }
                catch (FormatException)
                {
                    Console.WriteLine("err");
                    Environment.Exit(1);
                }
                var t = "";
                var tr = "";
                var prefix = "";
                while (true)
                {
                    // At end of file s is null, so s.Length throws and Main reports the file as
                    // failed.
                    var s = rdr.ReadLine();
                    if (s.Length > 10 && s.Substring(0, 10) == "----------")
                    {
                        // Dropping the trailing newline stops WriteLine from leaving a blank line.
                        if (tr.EndsWith("\n")) tr = tr.Substring(0, tr.Length - 1);
                        break;
                    }
                    // The whole entry so far is re-sent after every line, so only the final call's
                    // result is kept.
                    t = $"{t}{s}\n";
                    if (keepPrefix)
                    {
                        // With keepPrefix the first two characters stay untranslated and are
                        // written before the translation.
                        prefix = t.Substring(0, 2);
                        tr = Translate(ref web, t.Substring(2, t.Length - 2));
                    }
                    else
                    {
                        tr = Translate(ref web, t);
                    }
                }
                if (keepPrefix)
                {
                    wr.Write(prefix);
                }
                if (trim)
                {
                    tr = Wrap(tr, 60);
                }
                wr.WriteLine(tr);
                // The input's separator is not copied; this fixed one replaces it.
                wr.WriteLine("------------------------------------------------");
            }
        }

        private static void BulkTl(string fileNameJa, string fileNameEn)
        {
            // google translation api
            var webClient = new WebClient { Encoding = Encoding.UTF8 };

            StreamReader rdr = new StreamReader(new FileStream(fileNameJa, FileMode.Open, FileAccess.Read));
            // Both files are closed however this method ends, so a failed file keeps what was
            // written and frees its handles.
            using var rdrScope = rdr;
            StreamWriter wr = new StreamWriter(new FileStream(fileNameEn, FileMode.Create, FileAccess.Write));
            using var wrScope = wr;

            int count;

            var s = rdr.ReadLine();
            wr.WriteLine(s);
            wr.WriteLine(rdr.ReadLine());
            // Characters 6 to 9 of each section header give its entry count; the line after the
            // header is copied unchanged.
            count = int.Parse(s.Substring(6, 4));

            TranslateEntries(ref rdr, ref wr, ref webClient, count, false, false);

            s = rdr.ReadLine();
            wr.WriteLine(s);
            wr.WriteLine(rdr.ReadLine());
            count = int.Parse(s.Substring(6, 4));

            // The second section keeps a two-character prefix per entry.
            TranslateEntries(ref rdr, ref wr, ref webClient, count, true, false);

            s = rdr.ReadLine();
            wr.WriteLine(s);
            wr.WriteLine(rdr.ReadLine());
            count = int.Parse(s.Substring(6, 4));

            // The third section is wrapped to 60 characters.
            TranslateEntries(ref rdr, ref wr, ref webClient, count, false, true);

            wr.Flush();
            rdr.Close();
            wr.Close();
        }

        private static void Usage()
        {
            Console.WriteLine("Usage:");
            Console.WriteLine("BOT TRANSLATE:\nBOTTL.exe <start num> <end num>");
            Console.WriteLine("Sample:\nBOTTL.exe 2199 2246\n translate dari nomor 2199 sampe 2246");
        }

        static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Usage();
                return;
            }

            try
            {
                var start = int.Parse(args[0]);
                var stop = int.Parse(args[1]);
                // stop is exclusive, so 2199 2246 covers 2199 through 2245; the d4 format pads,
                // e.g. 5 becomes 0005.txt.
                for (var i = start; i < stop; i++)
                {
                    var fileName = string.Format("{0,0:d4}.txt", i);
                    try
                    {
                        BulkTl($"ja/{fileName}", $"en/{fileName}");
                        Console.WriteLine("Sukses Google Translate >> {0}", fileName);
                    }
                    catch (FileNotFoundException)
                    {
                        Console.WriteLine("{0} Not found !!!!!!!!!!!!", fileName);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("{0} Failed: {1}", fileName, e.Message);
                    }
                }
            }
            catch (Exception)
            {
                // Only argument parse errors reach here, since per-file errors are caught inside
                // the loop.
                Usage();
            }
        }
    }
}
