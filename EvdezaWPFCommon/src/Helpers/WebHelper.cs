/*
 * Builds WebClient instances using the system proxy, posts multipart form data through them, and
 * wraps URL encoding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web;

namespace Evdeza.WPF.Common.Helpers
{
    public static class WebHelper
    {
        /// <summary>
        /// Shared Random used for boundary generation; it is not synchronized across threads.
        /// </summary>
        private static readonly Random s_Random = new Random();
        private const string BOUNDARY_CHARS = "-_1234567890abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

        public static WebClient GetNewWebClient()
        {
            // The system default proxy is used, authenticated with the current user's network
            // credentials when one exists.
            var webClient = new WebClient { Proxy = WebRequest.DefaultWebProxy };
            if (webClient.Proxy != null) webClient.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
            return webClient;
        }

        public static string GetMultipartFormBoundary()
        {
            var stringBuilder = new StringBuilder();
            // Next(30, 41) has an exclusive upper bound, so boundaries are 30 to 40 characters
            // drawn from the 64-character set above.
            var boundaryLength = s_Random.Next(30, 41);
            for (int i = 0; i < boundaryLength; i++)
            {
                stringBuilder.Append(BOUNDARY_CHARS[s_Random.Next(BOUNDARY_CHARS.Length)]);
            }
            return stringBuilder.ToString();
        }

        public static byte[] SentMultipartFormData(WebClient pClient, string pUrl, IEnumerable<IMultipartContent> pMultipartContent, string pMethod = "POST")
        {
            var boundary = GetMultipartFormBoundary();
            // The same boundary string goes into the body and, below, into the Content-Type
            // header; if they differed the server could not split the parts.
            var postContent = new MultipartFormDataContent(boundary);

            // Each part appends itself to the body in enumeration order.
            foreach (var multipartContent in pMultipartContent)
            {
                multipartContent.AddToContent(postContent);
            }

            // Headers.Set overwrites any earlier Content-Type already on the client.
            pClient.Headers.Set(HttpRequestHeader.ContentType, $"multipart/form-data; boundary={boundary}");
            // The whole body is buffered in memory and read synchronously, blocking the calling
            // thread, before the upload begins.
            var bytes = postContent.ReadAsByteArrayAsync().Result;
            // The upload uses the client's synchronous UploadData and returns the raw response
            // bytes; the method defaults to POST but can be overridden.
            return pClient.UploadData(new Uri(pUrl), pMethod, bytes);
        }

        public static string UrlEncode(string pString)
        {
            // Null input is treated as empty, and a null result is replaced by an empty string, so
            // callers always get a non-null string.
            return HttpUtility.UrlEncode(pString ?? string.Empty) ?? string.Empty;
        }

        public static string UrlDecode(string pString)
        {
            return HttpUtility.UrlDecode(pString ?? string.Empty) ?? string.Empty;
        }

        /// <summary>
        /// A part that knows how to add itself to a multipart body; SentMultipartFormData calls
        /// AddToContent once per part.
        /// </summary>
        public interface IMultipartContent
        {
            void AddToContent(MultipartFormDataContent pContent);
        }

        public class StringMultipartContent : IMultipartContent
        {
            private string Name { get; }
            private string Value { get; }

            public StringMultipartContent(string pName, string pValue)
            {
                Name = pName;
                Value = pValue;
            }

            public void AddToContent(MultipartFormDataContent pContent)
            {
                // Adds a text field named Name whose body is Value.
                pContent.Add(new StringContent(Value), Name);
            }
        }

        public class FileMultipartContent : IMultipartContent
        {
            public string Name { get; }
            public string FilePath { get; }
            public string SentFileName { get; }

            public FileMultipartContent(string pName, string pFilePath, string pSentFileName = null)
            {
                Name = pName;
                FilePath = pFilePath;
                SentFileName = pSentFileName;
            }

            public void AddToContent(MultipartFormDataContent pContent)
            {
                // The whole file is read into memory when the body is built, not when the part is
                // constructed, so a missing file throws during SentMultipartFormData.
                var fileData = File.ReadAllBytes(FilePath);
                // A file name is attached to the part only when SentFileName is non-empty.
                if (!string.IsNullOrEmpty(SentFileName))
                    pContent.Add(new ByteArrayContent(fileData), Name, SentFileName); // Post request
                else
                    pContent.Add(new ByteArrayContent(fileData), Name); // Post request
            }
        }
    }
}
