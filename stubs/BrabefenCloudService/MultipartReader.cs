// Stand-in for the maker's cloud upload service: splits a multipart/form-data body into its parts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BrabefenCloudService
{
    public static class MultipartReader
    {
        public static List<MultipartSection> Read(byte[] body, string contentType)
        {
            var boundary = (contentType ?? string.Empty).Split(';').Select(p => p.Trim())
                .Where(p => p.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase))
                .Select(p => p.Substring(9).Trim('"')).FirstOrDefault();
            if (boundary == null)
                throw new FormatException("The body is not multipart: no boundary.");

            var delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            var headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
            var sections = new List<MultipartSection>();
            int position = IndexOf(body, delimiter, 0);
            while (position >= 0)
            {
                int start = position + delimiter.Length;
                if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-')
                    break;
                start += 2;
                int headersEnd = IndexOf(body, headerEnd, start);
                int next = IndexOf(body, delimiter, headersEnd);
                if (headersEnd < 0 || next < 0)
                    throw new FormatException("The multipart body is cut short.");
                var headers = Encoding.ASCII.GetString(body, start, headersEnd - start)
                    .Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(line => line.Split(new[] { ':' }, 2))
                    .ToDictionary(nv => nv[0].Trim().ToLowerInvariant(), nv => nv.Length > 1 ? nv[1].Trim() : string.Empty);
                int dataStart = headersEnd + headerEnd.Length;
                var data = new byte[next - 2 - dataStart];
                Array.Copy(body, dataStart, data, 0, data.Length);
                sections.Add(new MultipartSection { Headers = headers, Data = data });
                position = next;
            }
            return sections;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int start)
        {
            for (int i = start; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }
    }
}
