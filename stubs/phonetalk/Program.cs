// Part of the stand-in: a plain local server in place of the game's phonetalk server, which
// ModemManager calls. It answers from phonetalk.json beside it:
//   GET /phonetalk/api/receivephonenumbers?count=N  -> bare JSON array of N digit strings
//   GET /phonetalk/api/receivebyphone?number=NNNN&inc=K
//       -> {phone, name, text[]} serialized, then serialized again as a JSON string, then "\n"
//          (the K-th text of that number, modulo its count); unknown number: 404 {"code":404}.
// Port: first argument, else env PHONETALK_PORT, else 8082. Binds 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

/// <summary>
/// Requests are served one at a time on a single thread. When count is larger than the file's list
/// of numbers, the extra entries are random digit strings as long as the first listed phone, so an
/// empty list fails there. Unmatched paths under /phonetalk/api/, or a bad count or inc, get 400;
/// other paths get 404.
/// </summary>
class Program
{
    class PhoneData
    {
        public List<PhoneNumber> numbers { get; set; }
    }

    class PhoneNumber
    {
        public string phone { get; set; }
        public string name { get; set; }
        public List<string[]> texts { get; set; }
    }

    static readonly JsonSerializerOptions _json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    static void Main(string[] args)
    {
        string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("PHONETALK_PORT") ?? "8082";
        PhoneData data = JsonSerializer.Deserialize<PhoneData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "phonetalk.json")));

        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("phonetalk stand-in listening on http://127.0.0.1:" + port + "/");

        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            int status = 200;
            string body;
            string path = context.Request.Url.AbsolutePath;
            string number = context.Request.QueryString["number"];

            if (path == "/phonetalk/api/receivephonenumbers" && int.TryParse(context.Request.QueryString["count"], out int count) && count >= 0)
            {
                string[] numbers = new string[count];
                for (int i = 0; i < count; i++)
                {
                    if (i < data.numbers.Count)
                    {
                        numbers[i] = data.numbers[i].phone;
                    }
                    else
                    {
                        char[] digits = new char[data.numbers[0].phone.Length];
                        for (int d = 0; d < digits.Length; d++)
                        {
                            digits[d] = (char)('0' + Random.Shared.Next(10));
                        }
                        numbers[i] = new string(digits);
                    }
                }
                body = JsonSerializer.Serialize(numbers, _json);
            }
            else if (path == "/phonetalk/api/receivebyphone" && number != null && int.TryParse(context.Request.QueryString["inc"], out int inc) && inc >= 0)
            {
                PhoneNumber found = data.numbers.Find(n => n.phone == number);
                if (found == null)
                {
                    status = 404;
                    body = "{\"code\":404}";
                }
                else
                {
                    string talk = JsonSerializer.Serialize(new { phone = found.phone, name = found.name, text = found.texts[inc % found.texts.Count] }, _json);
                    body = JsonSerializer.Serialize(talk, _json) + "\n";
                }
            }
            else
            {
                status = path.StartsWith("/phonetalk/api/") ? 400 : 404;
                body = "{\"code\":" + status + "}";
            }

            Console.WriteLine(status + " " + context.Request.Url.PathAndQuery);
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
