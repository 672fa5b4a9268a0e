/*
 * Answers ISnmpReader reads by fetching pages from the device's web interface and extracting a
 * value with a regular expression. tryOid encodes a ValueTable key and, optionally, a list of
 * printer indexes. Each index is tried in turn: every URL template of the entry is requested
 * through one CookieHttpClient, and responses are cached per URL for the resolver's lifetime.
 */
namespace App.PrinterAudit
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System.Collections;
    using System.Collections.Specialized;
    using System.Net;
    using Zenvivia.Printing;

    internal sealed class WebValueResolver : ISnmpReader, System.IDisposable
    {
        private CookieHttpClient httpClient;
        private readonly StringDictionary responseCache = new StringDictionary();

        internal static System.Collections.Hashtable ValueTable = (Hashtable)Zenvivia.Printing.PrintingUtil.LoadEmbeddedObject(Zenvivia.Printing.PrintingUtil.EmbeddedDataResourcePrefix + StringTable.Lookup(1624));

        public WebValueResolver() { }

        object ISnmpReader.Read(ResolveContext context, string oid, string tryOid, int timeoutMs)
        {
            if (oid == StringTable.Lookup(210) || oid == StringTable.Lookup(1560))
                return null;

            // The client is created lazily and reused, so cookies and any captured header value
            // carry over between reads and paths.
            if (httpClient == null)
                httpClient = new CookieHttpClient();

            var splitted = tryOid.Split((char)EmbeddedDataReader.ReadInt32(712));
            var matchingPrinters = new Queue<int>();

            // With the expected part count, one embedded default index is used. Otherwise one part
            // is a list of indexes, each parsed with int.Parse, which throws on non-numeric text
            // before the try block is reached.
            if (splitted.Length == EmbeddedDataReader.ReadInt32(720))
            {
                matchingPrinters.Enqueue(EmbeddedDataReader.ReadInt32(724));
            }
            else
            {
                foreach (string matchingPrinter in splitted[EmbeddedDataReader.ReadInt32(728)].Split((char)EmbeddedDataReader.ReadInt32(740)))
                {
                    matchingPrinters.Enqueue(int.Parse(matchingPrinter));
                }
            }

            foreach (var matchingPrinter in matchingPrinters)
            {
                try
                {
                    var regexArray = (Object[])ValueTable[splitted[EmbeddedDataReader.ReadInt32(752)]];
                    var pathsArray = (string[])regexArray[EmbeddedDataReader.ReadInt32(756)];
                    var loadedRegex = (Regex)regexArray[EmbeddedDataReader.ReadInt32(760)];

                    string loadedResult = null;

                    foreach (var path in pathsArray)
                    {
                        // In each template, {0} receives the device address and {1} receives the
                        // printer index.
                        string url = string.Format(path, context.Address, matchingPrinter);
                        // A null result is cached too but reads back as a miss, so that URL is
                        // fetched again next time. StringDictionary keys are case-insensitive.
                        string result = responseCache[url];

                        if (result == null)
                        {
                            string[] parts = url.Split((char)EmbeddedDataReader.ReadInt32(776));
                            // When the URL splits into the expected number of parts, one part
                            // becomes the POST body and another the request URL. Otherwise the
                            // request is sent as a GET.
                            string postData = parts.Length == EmbeddedDataReader.ReadInt32(780) ? parts[EmbeddedDataReader.ReadInt32(784)] : null;

                            result = httpClient.SendRequest(parts[EmbeddedDataReader.ReadInt32(788)], timeoutMs, postData);
                            responseCache[url] = result;
                        }

                        // Every template is requested in order, but only the last response is
                        // matched. Earlier responses only affect the client's cookies and stored
                        // header.
                        loadedResult = result;
                    }

                    Match foundMatches = loadedRegex.Match(loadedResult);

                    if (foundMatches.Success)
                    {
                        // With enough captures, all captures of the named group are summed as
                        // doubles, skipping any that TryParse rejects. Otherwise the group's last
                        // capture is returned as a string.
                        if (foundMatches.Groups[StringTable.Lookup(1613)].Captures.Count > EmbeddedDataReader.ReadInt32(796))
                        {
                            double totalValue = EmbeddedDataReader.ReadDouble(800);
                            foreach (Capture propCapture in foundMatches.Groups[StringTable.Lookup(1613)].Captures)
                            {
                                double tempValue = EmbeddedDataReader.ReadDouble(808);
                                if (double.TryParse(propCapture.Value, out tempValue))
                                    totalValue += tempValue;
                            }
                            return totalValue;
                        }
                        else
                        {
                            return foundMatches.Groups[StringTable.Lookup(1613)].Value;
                        }
                    }
                }
                catch (WebException) { continue; }
            }

            return null;
        }

        void System.IDisposable.Dispose()
        { }
    }
}
