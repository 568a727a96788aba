/*
 * Talks to an EFR service over plain HTTP at the host and port held in the config service, and
 * parses each JSON reply into a typed object. Public methods choose a path and query, then go
 * through Call. Call serializes the request, builds it with PostRequest, reads the text with
 * GetResponse and deserializes it. GetCurrentConfiguration alone skips Call. Reconfigure makes an
 * extra GET probe first, because GetEfrCfgUrl asks the service which configuration name to post
 * to. CheckError is separate: it turns a Result whose code is not OK into a DeviceException.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Brarovo.Front.Api.EfstaFr.Extension;
using Brarovo.Front.Api.EfstaFr.Interfaces;
using Brarovo.Front.Api.EfstaFr.Resources;
using Brarovo.Front.Api.EfstaFr.Models;
using Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol;
using Brarovo.Front.Api.EfstaFr.Service.Project.Helpers;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.EfstaFr.Service.EfstServices
{
    class EfstaAPIService : IEfstaAPIService
    {
        private readonly IConfigService _configService;

        public EfstaAPIService(IConfigService configService)
        {
            _configService = configService;
        }

        /// <summary>
        /// Host and port are read from the config service on every call rather than kept here, so
        /// each request uses whatever Config holds at that moment.
        /// </summary>
        Uri GetFullUrl(string pathValue)
        {
            return new UriBuilder(
                Uri.UriSchemeHttp,
                _configService.Config.Host,
                _configService.Config.Port,
                pathValue).Uri;
        }

        /// <summary>
        /// extraValue becomes the query part for UriBuilder, and every query passed in this class
        /// begins with '?', as UriBuilder expects.
        /// </summary>
        Uri GetFullUrl(string pathValue, string extraValue)
        {
            return new UriBuilder(
                Uri.UriSchemeHttp,
                _configService.Config.Host,
                _configService.Config.Port,
                pathValue, extraValue).Uri;
        }

        public RootTransactionCompletion Register(Transaction tra)
        {
            // The anonymous wrapper nests the transaction under a Tra member instead of
            // serializing it at the top level.
            return Register<RootTransactionCompletion>(new {Tra = tra});
        }

        public RootTransactionCompletion Reprintcnt(TransactionInfo transactionInfo)
        {
            return Reprintcnt(transactionInfo.TransactionLocation, transactionInfo.TransactionTerminal, transactionInfo.TransactionNumber);
        }

        public RootAuditCompletion ResendAudit(Audit audit)
        {
            // Audits go to the same register path as transactions. Only the wrapper member (Audit
            // instead of Tra) and the reply type differ.
            return Register<RootAuditCompletion>(new {Audit = audit});
        }

        TResponse Register<TResponse>(object requestDto)
        {
            return Call<TResponse>(requestDto, GetFullUrl("register"), "POST");
        }

        public RootTransactionCompletion RegisterVoid(Transaction tra)
        {
            return Call<RootTransactionCompletion>(new {Tra = tra}, GetFullUrl("register/void"), "POST");
        }

        public ConfigurationCompletion Reconfigure(Configuration cfg)
        {
            // Building this URL first sends a GET probe with full logging off, so one Reconfigure
            // makes two requests. If the probe fails, the exception is thrown before the POST is
            // sent.
            return Call<ConfigurationCompletion>(new {Cfg = cfg}, GetEfrCfgUrl(cfg, false), "POST");
        }

        Uri GetEfrCfgUrl(Configuration cfg, bool logFullInfo = true)
        {
            // The probe result decides the config name: when the service reports RN_TT as false,
            // the default name is used. If the probe's reply cannot be parsed, Call throws.
            var isFirstEfrRequest = !Call<ConfigurationCompletion>(
                null,
                GetFullUrl("cfg", "?RN=def"),
                "GET",
                timeout: 2_000,
                logFullInfo: logFullInfo).RN_TT;

            if (isFirstEfrRequest)
            {
                return GetFullUrl("cfg", "?RN=def");
            }

            // Example: TransactionLocation "S1" and TransactionTerminal "T2" give the query
            // ?RN=S1_T2.
            return GetFullUrl("cfg", "?RN=" + cfg.Store.TransactionLocation + "_" + cfg.Terminal.TransactionTerminal);
        }

        RootTransactionCompletion Reprintcnt(string tl, string tt, string tn)
        {
            // RN is def here whatever name Reconfigure chose. For TL "A", TT "1" and TN "42" the
            // query is ?RN=def&TL=A&TT=1&TN=42.
            string query = $@"?RN=def&TL={tl}&TT={tt}&TN={tn}";
            var url = GetFullUrl("jou/reprintcnt", query);
            ReprintC reprintC = Call<ReprintC>(null, url, "POST");

            // Only TraC is carried over, so a reprint reply comes back in the same shape as a
            // Register reply.
            return new RootTransactionCompletion 
            {
                TraC = reprintC.TraC
            };
        }

        public EfrState GetEfrState(bool logFullInfo = true)
        {
            // The 2 second timeout and the logFullInfo flag go down to PostRequest and
            // GetResponse. With false, failures log only the exception type and message instead of
            // the full exception.
            return Call<EfrState>(
                null,
                GetFullUrl("state"),
                "GET",
                timeout: 2_000,
                logFullInfo: logFullInfo);
        }

        public Configuration GetCurrentConfiguration()
        {
            // Unlike the other calls, this one bypasses Call: it uses no timeout override, and it
            // throws Newtonsoft's JsonException on bad JSON rather than the data exchange error.
            var url = GetFullUrl("/cfg");
            var responseString = GetResponse(PostRequest(url, string.Empty, "GET"));
            return JsonConvert.DeserializeObject<Configuration>(responseString);
        }

        /// <summary>
        /// Only a ResultCode other than OK throws. A result that is OK but still carries an error
        /// code, user message or debug lines is logged as a warning and returns normally.
        /// </summary>
        public void CheckError(Result result)
        {
            if (result.ResultCode != ResultCode.OK)
            {
                // A null DebugMessage is replaced by an empty list, because string.Join throws on
                // a null sequence.
                Log.Error(
                    $"Error occured.{Environment.NewLine}" +
                    $"  ResultCode: {result.ResultCode}{Environment.NewLine}" +
                    $"  ErrorCode: {result.ErrorCode}{Environment.NewLine}" +
                    $"  UserMessage: {result.UserMessage}{Environment.NewLine}" +
                    $"  DebugMessage:{Environment.NewLine}" +
                    $"    {string.Join( Environment.NewLine + "    ", result.DebugMessage ?? new List<string>())}");

                // The service's user message becomes the exception text. When it is null, the
                // generic data exchange error resource is used.
                throw new DeviceException(result.UserMessage ?? EfstaFrResources.EfrDataExchangeError);
            }

            if (result.ErrorCode != null || result.UserMessage != null || result.DebugMessage != null)
            {
                Log.Warn(
                    $"Warning occured.{Environment.NewLine}" +
                    $"  ResultCode: {result.ResultCode}{Environment.NewLine}" +
                    $"  ErrorCode: {result.ErrorCode}{Environment.NewLine}" +
                    $"  UserMessage: {result.UserMessage}{Environment.NewLine}" +
                    $"  DebugMessage:{Environment.NewLine}" +
                    $"    {string.Join(Environment.NewLine + "    ", result.DebugMessage ?? new List<string>())}");
            }
        }

        /// <summary>
        /// Serialization errors are dropped, since bodiless calls pass no request; a reply that is
        /// not valid JSON throws the data exchange error, and network failures throw from the calls
        /// below.
        /// </summary>
        static TResponse Call<TResponse>(
            object requestDto,
            Uri url,
            string httpMethod = "POST",
            [System.Runtime.CompilerServices.CallerMemberName] string callerName = null,
        int? timeout = null,
            bool logFullInfo = true)
        {
            // callerName is filled in by the compiler with the calling method's name, such as
            // GetEfrState, or GetEfrCfgUrl for the probe. Each log line therefore shows which
            // operation sent the request.
            Log.Info($"{nameof(EfstaAPIService)}.{callerName} {httpMethod} {url}");
            requestDto.TrySerializeToJson(out var json, out _);
            // GetResponse returns the body even for HTTP error replies, so an error status whose
            // body parses as TResponse comes back as a normal result. Only text that cannot be
            // parsed reaches the throw below.
            if (!GetResponse(PostRequest(url, json, httpMethod, timeout, logFullInfo), logFullInfo).TryParseJson<TResponse>(out var response, out _))
            {
                throw new DeviceException(EfstaFrResources.EfrDataExchangeError);
            }
            return response;
        }

        static HttpWebRequest PostRequest(
            Uri url,
            string data,
            string httpMethod,
            int? timeoutInMilliseconds = null,
            bool logFullInfo = true)
        {
            HttpWebRequest request;
            try
            {
                request = (HttpWebRequest) WebRequest.Create(url);
                request.Method = httpMethod;

                // Without a value, the request keeps the HttpWebRequest default timeout of 100
                // seconds.
                if (timeoutInMilliseconds.HasValue) request.Timeout = timeoutInMilliseconds.Value;

                // Only POST requests get a body. A GET ignores data even when it is set.
                if (httpMethod == "POST" && !string.IsNullOrEmpty(data))
                {
                    request.ContentType = "application/json; encoding='utf-8'"; 

                    var dataBytes = Encoding.UTF8.GetBytes(data);
                    // ContentLength must be the UTF-8 byte count rather than the string length, or
                    // text with non-ASCII characters would be cut short or rejected.
                    request.ContentLength = dataBytes.Length;

                    // Getting the request stream opens the connection, so connection failures can
                    // surface here and reach the catch below.
                    using (var dataStream = request.GetRequestStream())
                    {
                        dataStream.Write(dataBytes, 0, dataBytes.Length);
                    }
                }
                else if (httpMethod == "POST")
                {
                    // A bodiless POST still says so; without the header the service refuses it.
                    request.ContentLength = 0;
                }

            }
            catch (Exception e)
            {
                const string LogSource = nameof(EfstaAPIService) + "." + nameof(PostRequest) + ".";

                if (logFullInfo)
                    Log.Error(LogSource, e);
                else
                    Log.Error(LogSource + " " + e.GetType().FullName + ": " + e.Message);

                // The bare throw keeps the original stack trace after logging.
                throw;
            }

            return request;
        }

        static string GetResponse(
            HttpWebRequest request,
            bool logFullInfo = true)
        {
            try
            {
                // A non-success HTTP status makes GetResponse throw a WebException that carries
                // the response, which is handled next.
                using (var response = request.GetResponse() as HttpWebResponse)
                {
                    return GetResponse(response);
                }
            }
            catch (WebException webEx)
            {
                if (webEx.Response != null)
                {
                    var response = (HttpWebResponse) webEx.Response;

                    var errorMessage = $"{nameof(EfstaAPIService)}.{nameof(GetResponse)}. " +
                                      $"{nameof(WebExceptionStatus)}: {webEx.Status}, " +
                                      $"{nameof(HttpStatusCode)}: ({(int) response.StatusCode}) {response.StatusCode}.";

                    if (logFullInfo)
                        Log.Error(errorMessage, webEx);
                    else
                        Log.Error(errorMessage + " " + webEx.GetType().FullName + ": " + webEx.Message);

                    try
                    {
                        // The error reply's body is still read and returned, so the service's own
                        // error JSON reaches Call for parsing.
                        return GetResponse(response);
                    }
                    catch (Exception e)
                    {
                        if (logFullInfo)
                            Log.Error(nameof(EfstaAPIService) + "." + nameof(GetResponse) + ".", e);
                        else
                            Log.Error(nameof(EfstaAPIService) + "." + nameof(GetResponse) + ". " + e.GetType().FullName + ": " + e.Message);
                        throw;
                    }
                }
                else
                {
                    var errorMessage = $"{nameof(EfstaAPIService)}.{nameof(GetResponse)}. " +
                                      $"{nameof(WebExceptionStatus)}: {webEx.Status}.";

                    if (logFullInfo)
                        Log.Error(errorMessage, webEx);
                    else
                        Log.Error(errorMessage + " " + webEx.GetType().FullName + ": " + webEx.Message);

                    // With no response there is no body to fall back on, so the transport failure
                    // (timeout, refused connection and the like) propagates.
                    throw;
                }
            }
            catch (Exception e)
            {
                // This catches only failures from the try block. Exceptions rethrown by the
                // WebException handler above pass straight out and are not logged a second time.
                if (logFullInfo)
                    Log.Error(nameof(EfstaAPIService) + "." + nameof(GetResponse) + ".", e);
                else
                    Log.Error(nameof(EfstaAPIService) + "." + nameof(GetResponse) + ". " + e.GetType().FullName + ": " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Reads the whole body as text. StreamReader follows a byte order mark if present and
        /// otherwise assumes UTF-8.
        /// </summary>
        static string GetResponse(HttpWebResponse response)
        {
            using (var stream = response.GetResponseStream())
            {
                using (var reader = new System.IO.StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
