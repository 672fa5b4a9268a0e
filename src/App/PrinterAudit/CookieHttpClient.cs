/*
 * Sends one HTTP GET or form POST and returns the response body, keeping cookies from every
 * response in one container reused across calls. When a response has one particular status code, a
 * header value from it is stored, that call returns null, and later calls send the stored value as
 * a request header.
 */
namespace App.PrinterAudit
{
    using System.IO;
    using System.Net;

    internal sealed class CookieHttpClient
    {
        private readonly CookieContainer cookies = new CookieContainer();
        private string authorization;

        public CookieHttpClient() 
        {
        }

        public string SendRequest(string url, int timeout, string postData) 
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

            // Once a header value has been captured, cookies are no longer attached to requests.
            if (authorization == null)
                request.CookieContainer = cookies;
            else
                request.Headers.Set(StringTable.Lookup(1450), authorization);

            request.Timeout = timeout;

            if (postData != null) 
            {
                request.Method = StringTable.Lookup(1463);
                request.ContentType = StringTable.Lookup(1472);
                request.ContentLength = postData.Length;

                using (StreamWriter stream = new StreamWriter(request.GetRequestStream())) 
                {
                    stream.Write(postData);
                }
            }

            // GetResponse throws WebException for error statuses and timeouts, and the caller must
            // handle it.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) 
            {
                cookies.Add(response.Cookies);

                // On the matching status the body is never read, so control falls through to the
                // final return of null.
                if ((int)response.StatusCode == EmbeddedDataReader.ReadInt32(700))
                    authorization = response.Headers.Get(StringTable.Lookup(1539));
                else 
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream())) 
                    {
                        return reader.ReadToEnd();
                    }
                }
            }

            return null;
        }
    }
}
