// Plain stand-in for Google Translate's web endpoint (GET /translate_a/single), for BOTTL's tests
// and tries on machines that can't reach Google. It translates nothing: it transliterates each
// kana to its Hepburn syllable, letter by letter, and keeps every other character.
// Start: dotnet run stubs/translate.cs PORT (listens on http://127.0.0.1:PORT/)
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

// Hepburn syllables of hiragana ぁ (U+3041) to ゔ (U+3094); katakana map onto them.
var kana = ("a a i i u u e e o o ka ga ki gi ku gu ke ge ko go sa za shi ji su zu se ze so zo " +
    "ta da chi ji tsu tsu zu te de to do na ni nu ne no ha ba pa hi bi pi fu bu pu he be pe ho bo po " +
    "ma mi mu me mo ya ya yu yu yo yo ra ri ru re ro wa wa i e o n vu").Split(' ');

string Transliterate(char c)
{
    var h = c >= 'ァ' && c <= 'ヴ' ? (char)(c - 0x60) : c;
    if (h >= 'ぁ' && h <= 'ゔ') return kana[h - 'ぁ'];
    return c switch { '。' => ". ", '！' => "! ", '？' => "? ", '、' => ", ", _ => c.ToString() };
}

string Escape(string s) => s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n");

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
listener.Start();
while (true)
{
    var context = listener.GetContext();
    var query = context.Request.QueryString;
    if (context.Request.Url!.AbsolutePath != "/translate_a/single")
    {
        context.Response.StatusCode = 404;
    }
    else if (query["sl"] != "ja" || query["tl"] != "en")
    {
        context.Response.StatusCode = 400;
    }
    else
    {
        // One segment per sentence of q, each "<translation>","<source>".
        var segments = Regex.Split(query["q"] ?? "", "(?<=[。！？\n])")
            .Where(s => s != "")
            .Select(s => $"\"{Escape(string.Concat(s.Select(Transliterate)))}\",\"{Escape(s)}\"");
        var body = Encoding.UTF8.GetBytes("[[[" + string.Join("]]],[", segments) + "]]]");
        context.Response.ContentType = "application/json; charset=utf-8";
        context.Response.OutputStream.Write(body);
    }
    context.Response.Close();
}
