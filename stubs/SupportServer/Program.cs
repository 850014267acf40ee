// Stand-in for the technical-support upload server (a cloud server). On 127.0.0.1 at the port given on
// its command line, it takes POST api/report/upload?email=... as WebClient.UploadFileAsync sends it
// (multipart/form-data, one file) and stores the uploaded file under <folder>/<e-mail>/.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace SupportServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: SupportServer <port> [folder]");
                return 2;
            }
            string folder = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "SupportServer"));

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"Support server on http://127.0.0.1:{port}/, storing reports in {folder}");

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context, folder);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                    Reply(context.Response, 500, e.Message);
                }
            }
        }

        private static void Answer(HttpListenerContext context, string folder)
        {
            HttpListenerRequest request = context.Request;
            if (request.HttpMethod != "POST" || request.Url.AbsolutePath.TrimEnd('/') != "/api/report/upload")
            {
                Reply(context.Response, 404, "Not found");
                return;
            }

            string email = request.QueryString["email"];
            if (string.IsNullOrWhiteSpace(email) || email.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || email.StartsWith("."))
            {
                Reply(context.Response, 400, "A valid e-mail is required");
                return;
            }

            byte[] body;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }

            string fileName = "Report.zip";
            if (request.ContentType != null && request.ContentType.StartsWith("multipart/form-data"))
                body = ReadFilePart(body, request.ContentType, ref fileName);

            string directory = Path.Combine(folder, email);
            Directory.CreateDirectory(directory);
            string path = Path.Combine(directory, DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-") + Path.GetFileName(fileName));
            File.WriteAllBytes(path, body);
            Console.WriteLine($"Stored {path} ({body.Length} bytes)");
            Reply(context.Response, 200, "Report received");
        }

        // Returns the content of the first part of a multipart body, and the file name it carries.
        private static byte[] ReadFilePart(byte[] body, string contentType, ref string fileName)
        {
            string boundary = contentType.Split(';').Select(p => p.Trim())
                .First(p => p.StartsWith("boundary=")).Substring("boundary=".Length).Trim('"');
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            int start = IndexOf(body, delimiter, 0);
            int headersEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
            if (start < 0 || headersEnd < 0)
                throw new InvalidDataException("Malformed multipart body");

            string headers = Encoding.UTF8.GetString(body, start, headersEnd - start);
            int nameAt = headers.IndexOf("filename=\"", StringComparison.OrdinalIgnoreCase);
            if (nameAt >= 0)
            {
                nameAt += "filename=\"".Length;
                fileName = headers.Substring(nameAt, headers.IndexOf('"', nameAt) - nameAt);
            }

            int dataStart = headersEnd + 4;
            int dataEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n--" + boundary), dataStart);
            if (dataEnd < 0)
                throw new InvalidDataException("Malformed multipart body");
            return body.Skip(dataStart).Take(dataEnd - dataStart).ToArray();
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            if (from < 0)
                return -1;
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }

        private static void Reply(HttpListenerResponse response, int status, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = "text/plain; charset=utf-8";
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
