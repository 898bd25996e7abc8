// Stand-in for the sign-in service that Pritaza.Auth.Selderio's API talks to: an HttpListener at a
// loopback prefix with in-memory accounts and pending code requests. Each code request makes a
// 4-character code and a request id and "mails" the code by writing it to the log; LastCode lets a
// test read it. Answers are JSON {status, requestId, accessToken, expiresIn} with the statuses
// Pritaza.Auth.Selderio's menus handle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;

namespace StandIn
{
    public class SignInServer : IDisposable
    {
        const long TokenLifetime = 7 * 24 * 3600;
        const string CodeCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        class Request
        {
            public string kind, email, code;
            public DateTime expires;
        }

        readonly string prefix;
        readonly HashSet<string> appIds;
        readonly TimeSpan codeLifetime;
        readonly TextWriter log;
        readonly Dictionary<string, string> passwords = new Dictionary<string, string>();
        readonly Dictionary<string, Request> requests = new Dictionary<string, Request>();
        readonly Dictionary<string, string> lastCodes = new Dictionary<string, string>();
        readonly Random random = new Random();
        HttpListener listener;

        /// <param name="prefix">Where to listen, such as http://127.0.0.1:5080/.</param>
        /// <param name="appIds">The app ids it knows; any other is "game not define".</param>
        /// <param name="codeLifetime">How long a mailed code stays valid; five minutes unless given.</param>
        /// <param name="log">Where the mail goes; the console unless given.</param>
        public SignInServer(string prefix, IEnumerable<string> appIds, TimeSpan? codeLifetime = null, TextWriter log = null)
        {
            this.prefix = prefix;
            this.appIds = new HashSet<string>(appIds);
            this.codeLifetime = codeLifetime ?? TimeSpan.FromMinutes(5);
            this.log = log ?? Console.Out;
        }

        /// <summary>The code last mailed to the address, or null.</summary>
        public string LastCode(string email)
        {
            lock (requests) return lastCodes.TryGetValue(email, out string code) ? code : null;
        }

        public void Start()
        {
            listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            HttpListener current = listener;
            Task.Run(() => Serve(current));
        }

        /// <summary>Stops listening, so connections are refused; accounts and requests are kept for the next Start.</summary>
        public void Stop()
        {
            listener?.Close();
            listener = null;
        }

        public void Dispose() { Stop(); }

        async Task Serve(HttpListener current)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await current.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                Dictionary<string, string> form = body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(pair => pair.Split(new[] { '=' }, 2))
                    .ToDictionary(pair => WebUtility.UrlDecode(pair[0]), pair => pair.Length > 1 ? WebUtility.UrlDecode(pair[1]) : "");
                byte[] answer;
                lock (requests) answer = Encoding.UTF8.GetBytes(Answer(context.Request.Url.AbsolutePath.Trim('/'), form));
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = answer.Length;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        string Answer(string path, Dictionary<string, string> form)
        {
            string Field(string name) { return form.TryGetValue(name, out string value) ? value : ""; }
            string email = Field("email");
            if (Field("app_id") == "") return Json("app_id required");
            if (!appIds.Contains(Field("app_id"))) return Json("game not define");
            switch (path)
            {
                case "login/otp": return Ask("login", email, true);
                case "register": return Ask("register", email, false);
                case "reset": return Ask("reset", email, true);
                case "login/otp/confirm": return Confirm("login", Field("requestId"), Field("otp"), null);
                case "register/confirm": return Confirm("register", Field("requestId"), Field("otp"), Field("password"));
                case "reset/confirm": return Confirm("reset", Field("requestId"), Field("otp"), Field("password"));
                case "login/password":
                    string password = Field("password");
                    return Json(EmailProblem(email, true) ?? (password == "" ? "password required" : passwords[email] != password ? "incorrect password" : null)) ?? Token();
                default: return Json("unknown call " + path);
            }
        }

        /// <summary>Null when the address parses and its account exists, or doesn't, as the call needs.</summary>
        string EmailProblem(string email, bool mustExist)
        {
            if (email == "") return "email required";
            try
            {
                new MailAddress(email);
            }
            catch (FormatException)
            {
                return "invalid address";
            }
            if (passwords.ContainsKey(email) == mustExist) return null;
            return mustExist ? "email not exists" : "email exists";
        }

        string Ask(string kind, string email, bool mustExist)
        {
            string problem = EmailProblem(email, mustExist);
            if (problem != null) return Json(problem);
            string id = Random("0123456789abcdef", 12);
            Request request = new Request { kind = kind, email = email, code = Random(CodeCharacters, 4), expires = DateTime.UtcNow + codeLifetime };
            requests[id] = request;
            lastCodes[email] = request.code;
            log.WriteLine("mail to {0}: code {1} (request {2})", email, request.code, id);
            return Json("ok", id);
        }

        /// <summary>Checks a mailed code; with a password it also sets that account's password (register, reset).</summary>
        string Confirm(string kind, string id, string otp, string password)
        {
            if (!requests.TryGetValue(id, out Request request) || request.kind != kind) return Json("id required");
            string problem = otp == "" ? "otp required"
                : DateTime.UtcNow > request.expires ? "otp expired"
                : otp != request.code ? "incorrect otp"
                : password == null ? null
                : password == "" ? "password required"
                : password.Length < 8 ? "short password"
                : !(password.Any(char.IsUpper) && password.Any(char.IsLower) && password.Any(char.IsDigit)) ? "simple password"
                : null;
            if (problem != null) return Json(problem);
            requests.Remove(id);
            if (password == null) return Token();
            passwords[request.email] = password;
            return Json("ok");
        }

        string Token() { return Json("ok", null, Random("0123456789abcdef", 32)); }

        string Random(string characters, int length)
        {
            return new string(Enumerable.Range(0, length).Select(_ => characters[random.Next(characters.Length)]).ToArray());
        }

        static string Json(string status, string requestId = null, string accessToken = null)
        {
            if (status == null) return null;
            StringBuilder json = new StringBuilder("{\"status\":\"" + status.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
            if (requestId != null) json.Append(",\"requestId\":\"" + requestId + "\"");
            if (accessToken != null) json.Append(",\"accessToken\":\"" + accessToken + "\",\"expiresIn\":" + TokenLifetime);
            return json.Append('}').ToString();
        }
    }
}
