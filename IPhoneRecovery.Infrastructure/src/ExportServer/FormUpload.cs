/*
 * Sends form data in one POST. The whole multipart body is built in memory first, so ContentLength
 * can be set before the request stream opens. Each dictionary entry becomes one part, in
 * enumeration order, between random boundaries. WebUtils sets the bearer token header. The
 * response goes back to the caller, who owns it and must dispose it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace IPhoneRecovery.Infrastructure.ExportServer
{
    /// <summary>
    /// Posts a multipart/form-data request: plain values as form fields, FileParameter values as
    /// file parts.
    /// </summary>
    public static class FormUpload
    {
        public static HttpWebResponse MultipartFormDataPost(string postUrl, string userAgent, Dictionary<string, object> postParameters, string bearerToken)
        {
            // A GUID in "N" form gives 32 hex digits, so the boundary is unlikely to appear inside
            // an uploaded file.
            string boundary = "----------" + Guid.NewGuid().ToString("N");
            byte[] formData = GetMultipartFormData(postParameters, boundary);

            var request = (HttpWebRequest)WebRequest.Create(postUrl);
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.UserAgent = userAgent;
            request.ContentLength = formData.Length;
            WebUtils.SetBearerAuthHeader(request, bearerToken);

            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(formData, 0, formData.Length);
            }

            // For a failing HTTP status, GetResponse throws a WebException instead of returning
            // the response.
            return (HttpWebResponse)request.GetResponse();
        }

        private static byte[] GetMultipartFormData(Dictionary<string, object> postParameters, string boundary)
        {
            var formDataStream = new MemoryStream();
            Encoding encoding = Encoding.UTF8;

            foreach (var param in postParameters)
            {
                string header;
                FileParameter fileToUpload = param.Value as FileParameter;
                if (fileToUpload != null)
                {
                    // A file part carries both the field name and the file name; a null
                    // ContentType falls back to application/octet-stream.
                    header = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: {3}\r\n\r\n",
                        boundary, param.Key, fileToUpload.FileName, fileToUpload.ContentType ?? "application/octet-stream");
                    formDataStream.Write(encoding.GetBytes(header), 0, encoding.GetByteCount(header));
                    formDataStream.Write(fileToUpload.File, 0, fileToUpload.File.Length);
                }
                else
                {
                    // Other values are written as their ToString text right after the blank line
                    // that ends the part headers; a null value gives an empty field.
                    header = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}",
                        boundary, param.Key, param.Value);
                    formDataStream.Write(encoding.GetBytes(header), 0, encoding.GetByteCount(header));
                }
                // Every part ends with CRLF; 2 is the UTF-8 byte count of "\r\n".
                formDataStream.Write(encoding.GetBytes("\r\n"), 0, 2);
            }

            // The closing delimiter is the boundary with two dashes added after it; with an empty
            // dictionary, this line is the whole body.
            string footer = "--" + boundary + "--\r\n";
            formDataStream.Write(encoding.GetBytes(footer), 0, encoding.GetByteCount(footer));
            return formDataStream.ToArray();
        }

        public class FileParameter
        {
            public byte[] File { get; set; }
            public string FileName { get; set; }
            public string ContentType { get; set; }

            public FileParameter(byte[] file, string fileName, string contentType)
            {
                File = file;
                FileName = fileName;
                ContentType = contentType;
            }
        }
    }
}
