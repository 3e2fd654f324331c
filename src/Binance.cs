/*
 * Wraps the exchange's REST API for spot, margin (/sapi) and futures (/fapi) trading as static
 * methods that share one set of credentials, lookup tables and status fields. Public calls go
 * through OpenCodeRequest and keyed calls through SecretCodeRequest. A signed call first gets a
 * timestamp from GenerateTimeStamp, builds a query string, signs it with GenerateSignature and
 * appends the signature to the URL. Transport errors come back as strings rather than exceptions.
 * Callers screen the body for a short length, an "ERROR" prefix or a "code" key, then deserialize
 * it into the nested classes and report failure through null, "", -1 or 0 plus ErrorString. Init
 * must set the key and secret before any signed call, and GetSymbolDetailsFull or
 * GetSymbolFuturesFull must fill the rounding tables before any order is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace MultiStrategy
{
    public class Binance
    {
        /// <summary>
        /// Sent as the User-Agent header on every keyed request; OpenCodeRequest sends no extra
        /// headers at all.
        /// </summary>
        private static string userAgent = "Mozilla/5.0 (Windows NT 6.1) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/41.0.2228.0 Safari/537.36";
        /// <summary>
        /// Base URL for spot and margin calls. It is read once from the AppSettings key ApiUrl when
        /// the class is first used, and a missing key falls back to the literal. Editing the config
        /// afterwards has no effect on a running process.
        /// </summary>
        private static string ApiUrl = System.Configuration.ConfigurationManager.AppSettings["ApiUrl"] ?? "https://api.binance.com";
        /// <summary>
        /// Base URL for every /fapi call, with the same read-once and fallback rules as ApiUrl.
        /// </summary>
        private static string ApiUrlFut = System.Configuration.ConfigurationManager.AppSettings["ApiUrlFut"] ?? "https://fapi.binance.com";


        /// <summary>
        /// Backing field for ApiKey. SecretCodeRequest copies the current value into the
        /// X-MBX-APIKEY header of each request, so a change applies from the next call on.
        /// </summary>
        private static string ApiKey_;
        public static string ApiKey
        {
            get { return ApiKey_; }
            set { ApiKey_ = value; }
        }
        /// <summary>
        /// Shared diagnostic text. Most methods overwrite it, usually with the request URL and raw
        /// body on failure. Some also store the raw body on success, and the order methods reset it
        /// to "" on success, so read it right after the call it belongs to. Overlapping calls
        /// overwrite each other's value.
        /// </summary>
        public static string ErrorString = "";
        /// <summary>
        /// Display lines built by GetBalancesAllFutures. That method clears the list at its start,
        /// so a failed call leaves it empty.
        /// </summary>
        public static List<string> FuturesDepo = new List<string>();

        /// <summary>
        /// Backing field for Secret, the HMAC key that every signed method passes to
        /// GenerateSignature.
        /// </summary>
        private static string Secret_;
        public static string Secret
        {
            get { return Secret_; }
            set { Secret_ = value; }
        }
        /// <summary>
        /// The secret is the HMAC key and the message is the hashed data. The result is lowercase
        /// hex with no dashes, always 64 characters for SHA-256. The exchange checks this against
        /// the exact query text, so sign the string exactly as it is sent.
        /// </summary>
        public static string GenerateSignature(string apiSecret, string message)
        {
            // The secret and the message are both UTF-8 encoded, so any non-ASCII characters in
            // the query are signed as their UTF-8 bytes.
            byte[] messageBytes = Encoding.UTF8.GetBytes(message);
            byte[] keyBytes = Encoding.UTF8.GetBytes(apiSecret);
            using (var hmacsha256 = new HMACSHA256(keyBytes))
            {
                byte[] hashValue = hmacsha256.ComputeHash(messageBytes);
                // BitConverter produces dash-separated uppercase pairs. Removing the dashes and
                // lowering the case gives plain hex, so the bytes 0xAB, 0x01 become "ab01".
                return BitConverter.ToString(hashValue).Replace("-", "").ToLower();
            }
        }
        /// <summary>
        /// Produces the timestamp text that every signed method puts into its query before signing.
        /// It prefers the exchange clock and falls back to the local clock.
        /// </summary>
        public static async Task<string> GenerateTimeStamp()
        {
            // TestConnection returns the server time as text, or "" on any failure, and a
            // non-empty result is used as is. Each signed call therefore costs an extra public
            // request to /api/v3/time first, and futures calls use this spot clock too.
            string msg = await TestConnection();
            if (msg != "") return msg;
            // Fallback for when the time request fails. The seconds since the Unix epoch are
            // truncated to whole seconds and padded with "000", so 1234.9 seconds becomes
            // "1234000".
            TimeSpan ts = DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0));
            return ((int)ts.TotalSeconds).ToString() + "000";
        }
        /// <summary>
        /// Returns the server time as text or "" on failure. GenerateTimeStamp relies on "" meaning
        /// "use the local clock".
        /// </summary>
        public static async Task<string> TestConnection()
        {
            string json = "";
            string url = ApiUrl + "/api/v3/time";
            string res = await OpenCodeRequest(json, url);
            // This check must come before Substring(0, 5), which would throw on a body shorter
            // than five characters. The same guard precedes the prefix test in the other methods.
            if (res.Length < 5)
            {
                return "";
            }
            // A transport failure (the "ERROR" prefix from OpenCodeRequest) and an exchange error
            // body (any "code" key) both map to "".
            if (res.Substring(0, 5) == "ERROR" || res.Contains("\"code\""))
            {
                return "";
            }
            try
            {
                // A JSON object without serverTime deserializes with ServerTime 0 and yields "0",
                // which GenerateTimeStamp passes on as the timestamp. A body of null makes result
                // null, and the resulting exception lands in the catch and gives "".
                var result = JsonConvert.DeserializeObject<Connect>(res);
                return result.ServerTime.ToString();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Must run before any signed call: key goes into the request header and token becomes the
        /// HMAC secret. Both are stored in statics, so one account is active per process.
        /// </summary>
        public static void Init(string key, string token)
        {
            ApiKey = key;
            Secret = token;
        }
        /// <summary>
        /// Unsigned GET for public endpoints. It returns the response body, or "ERROR: " followed
        /// by the exception text.
        /// </summary>
        private static async Task<string> OpenCodeRequest(string json, string url)
        {
            string result = "ERROR: Null";
            // Sets TLS 1.2 on the process-wide ServicePointManager before each request, which
            // affects every other connection the process opens as well.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            try
            {

                // A new HttpClient is created and disposed for each call.
                using (var client = new HttpClient())
                {
                    // The status code is not checked, so an HTTP error's body is returned exactly
                    // like a success body. This is why callers search the text for a "code" key
                    // themselves.
                    using (var r = await client.GetAsync(new Uri(url)))
                    {
                        result = await r.Content.ReadAsStringAsync();
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including a malformed URL (the Uri is built inside the try), DNS,
                // TLS or timeout failures, becomes a string starting with "ERROR: ", the prefix
                // the callers test for.
                result = "ERROR: " + e.ToString();
            }
            return result;
        }
        /// <summary>
        /// Sends url with the key header, using the verb named by method. It returns the body text
        /// or "ERROR: " plus the exception. It does not sign anything, so signed callers must
        /// already have appended the signature to url.
        /// </summary>
        private static async Task<string> SecretCodeRequest(string json, string url, string method)
        {
            // Stays as the result when method is none of "GET", "POST", "PUT" or "DELETE". The
            // comparisons are case-sensitive, so "get" also ends here. The branches are separate
            // ifs, and at most one of them can match.
            string result = "ERROR: Null";
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            if (method == "GET")
            {

                try
                {
                    using (var client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("User-Agent", userAgent);
                        // The key header is attached to every keyed request; the signature, when
                        // there is one, is already inside url.
                        client.DefaultRequestHeaders.Add("X-MBX-APIKEY", ApiKey);
                        using (var r = await client.GetAsync(new Uri(url)))
                        {
                            result = await r.Content.ReadAsStringAsync();
                        }
                    }
                }
                catch (Exception e)
                {
                    result = "ERROR: " + e.ToString();
                }
            }

            if (method == "POST")
            {
                try
                {
                    // The json argument becomes the request body with a JSON content type. Every
                    // POST caller in this class passes "", so order, loan and leverage parameters
                    // travel only in the signed query string.
                    var buffer_ = System.Text.Encoding.UTF8.GetBytes(json);
                    var byteContent_ = new ByteArrayContent(buffer_);
                    byteContent_.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                    using (var client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("User-Agent", userAgent);
                        client.DefaultRequestHeaders.Add("X-MBX-APIKEY", ApiKey);
                        using (var r = await client.PostAsync(new Uri(url), byteContent_))
                        {
                            var buffer = await r.Content.ReadAsByteArrayAsync();
                            // POST and PUT replies are decoded as ASCII, so any non-ASCII byte in
                            // the reply becomes '?'. GET and DELETE use ReadAsStringAsync instead,
                            // which follows the response charset.
                            result = System.Text.Encoding.ASCII.GetString(buffer, 0, buffer.Length);
                        }
                    }
                }
                catch (Exception e)
                {
                    result = "ERROR: " + e.ToString();
                }
            }
            if (method == "PUT")
            {
                try
                {
                    // Same body handling as POST. KeepListenKey is the only PUT caller in this
                    // class.
                    var buffer_ = System.Text.Encoding.UTF8.GetBytes(json);
                    var byteContent_ = new ByteArrayContent(buffer_);
                    byteContent_.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                    using (var client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("User-Agent", userAgent);
                        client.DefaultRequestHeaders.Add("X-MBX-APIKEY", ApiKey);
                        using (var r = await client.PutAsync(new Uri(url), byteContent_))
                        {
                            var buffer = await r.Content.ReadAsByteArrayAsync();
                            result = System.Text.Encoding.ASCII.GetString(buffer, 0, buffer.Length);
                        }
                    }
                }
                catch (Exception e)
                {
                    result = "ERROR: " + e.ToString();
                }
            }
            if (method == "DELETE")
            {
                try
                {
                    // DELETE sends no body. CancelOrder, CancelOrderMargin, CancelOrderFutures and
                    // DeleteListenKey carry all their parameters in the URL.
                    using (var client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("User-Agent", userAgent);
                        client.DefaultRequestHeaders.Add("X-MBX-APIKEY", ApiKey);
                        using (var r = await client.DeleteAsync(new Uri(url)))
                        {
                            result = await r.Content.ReadAsStringAsync();
                        }
                    }
                }
                catch (Exception e)
                {
                    result = "ERROR: " + e.ToString();
                }
            }
            return result;
        }

        /// <summary>
        /// Fetches the best bid and ask for every spot symbol in one public call.
        /// </summary>
        public static async Task<List<Quotes>> GetQuotes()
        {
            string json = "";
            string url = ApiUrl + "/api/v3/ticker/bookTicker";
            string res = await OpenCodeRequest(json, url);
            // Every failure path returns null: a short body, a transport error, the word error in
            // any case anywhere in the body, a parse failure or an empty list.
            if (res.Length < 5) return null;
            if (res.Substring(0, 5) == "ERROR") return null;
            try
            {
                // Lowercasing makes the test match "Error", "ERROR" and "error" alike. It runs on
                // the whole body before parsing.
                if (res.ToLower().Contains("error")) return null;
                var result = JsonConvert.DeserializeObject<List<Quotes>>(res);
                if (result.Count <= 0) return null;
                return result;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Lookup tables keyed by symbol. GetSymbolDetailsFull and GetSymbolFuturesFull replace
        /// them as a set and set them to null when they fail. The order methods read precision (the
        /// LOT_SIZE stepSize), price_precision (the PRICE_FILTER tickSize) and min (the LOT_SIZE
        /// minQty). quoteAssets, baseAssets and minNotional are filled but not read within this
        /// class.
        /// </summary>
        public static Dictionary<string, string> quoteAssets = new Dictionary<string, string>();
        public static Dictionary<string, string> baseAssets = new Dictionary<string, string>();
        public static Dictionary<string, double> precision = new Dictionary<string, double>();
        public static Dictionary<string, double> price_precision = new Dictionary<string, double>();
        public static Dictionary<string, double> min = new Dictionary<string, double>();
        public static Dictionary<string, double> minNotional = new Dictionary<string, double>();
        /// <summary>
        /// Returns the symbol, base asset and quote asset of each listed symbol without touching
        /// the shared tables. There is no try block, so malformed JSON or a missing symbols array
        /// raises an exception to the caller instead of returning null.
        /// </summary>
        public static async Task<List<SymbolDetails>> GetSymbolDetails()
        {
            string json = "";
            string url = ApiUrl + "/api/v3/exchangeInfo";
            string res = await OpenCodeRequest(json, url);
            if (res.Length < 5) return null;
            if (res.Substring(0, 5) == "ERROR") return null;
            // A body that mentions error in any case is rejected before parsing.
            if (res.ToLower().Contains("error")) return null;
            var result = JsonConvert.DeserializeObject<Info>(res);
            if (result.Symbols.Count <= 0) return null;
            // Copies each item into a fresh SymbolDetails, so the returned list does not share
            // objects with the deserialized Info.
            List<SymbolDetails> details = new List<SymbolDetails>();
            for (int i = 0; i < result.Symbols.Count; i++)
            {
                SymbolDetails detail = new SymbolDetails();
                detail.Symbol = result.Symbols[i].Symbol;
                detail.Base = result.Symbols[i].Base;
                detail.Depo = result.Symbols[i].Depo;
                details.Add(detail);
            }
            return details;
        }
        /// <summary>
        /// Balance maps keyed by asset code: balFree holds the free amount and balFull holds free
        /// plus locked. Only GetBalancesAll writes them. It replaces both together on success and
        /// leaves the previous maps in place on failure.
        /// </summary>
        public static Dictionary<string, double> balFree = new Dictionary<string, double>();
        public static Dictionary<string, double> balFull = new Dictionary<string, double>();
        /// <summary>
        /// Builds and returns a new free-balance map from the signed /api/v3/account call without
        /// touching balFree. It returns null on any failure, with the URL and body in ErrorString.
        /// </summary>
        public static async Task<Dictionary<string, double>> GetBalancesFree()
        {
            string ts = await GenerateTimeStamp();
            string json = "recvWindow=60000&timestamp=" + ts;
            // The signature covers exactly the text built so far and is appended as the last
            // parameter. Reordering or re-encoding the parameters after this line would make the
            // signature no longer match.
            json += "&signature=" + GenerateSignature(Secret, json);
            string url = ApiUrl + "/api/v3/account?" + json;
            string res = await SecretCodeRequest("", url, "GET");
            // A short body gets "NULL string" appended, so ErrorString is never left empty on this
            // path.
            if (res.Length < 5) { ErrorString = res + "NULL string"; return null; }
            if (res.Substring(0, 5) == "ERROR" || res.Contains("\"code\"")) { ErrorString = url + "\n" + res; return null; }
            try
            {
                var result = JsonConvert.DeserializeObject<AccountInfo>(res);
                // An account with no balances counts as failure, not as an empty map.
                if (result.Balance.Count <= 0) { ErrorString = url + "\n" + res; return null; }
                Dictionary<string, double> depoX2 = new Dictionary<string, double>();
                for (int i = 0; i < result.Balance.Count; i++)
                {
                    // Dictionary.Add throws on a repeated asset code; the catch then returns null.
                    depoX2.Add(result.Balance[i].Symbol, result.Balance[i].Free);
                }
                ErrorString = res;
                return depoX2;
            }
            catch
            {
                ErrorString = url + "\n" + res;
                return null;
            }
        }
        /// <summary>
        /// Same request as GetBalancesFree, but each value is Free + Locked: 1.5 free and 0.5
        /// locked give 2.0.
        /// </summary>
        public static async Task<Dictionary<string, double>> GetBalancesFull()
        {
            string ts = await GenerateTimeStamp();
            string json = "recvWindow=60000&timestamp=" + ts;
            json += "&signature=" + GenerateSignature(Secret, json);
            string url = ApiUrl + "/api/v3/account?" + json;
            string res = await SecretCodeRequest("", url, "GET");
            if (res.Length < 5) { ErrorString = res + "NULL string"; return null; }
            if (res.Substring(0, 5) == "ERROR" || res.Contains("\"code\"")) { ErrorString = url + "\n" + res; return null; }
            try
            {
                var result = JsonConvert.DeserializeObject<AccountInfo>(res);
                if (result.Balance.Count <= 0) { ErrorString = url + "\n" + res; return null; }
                Dictionary<string, double> depoX2 = new Dictionary<string, double>();
                for (int i = 0; i < result.Balance.Count; i++)
                {
                    depoX2.Add(result.Balance[i].Symbol, result.Balance[i].Free + result.Balance[i].Locked);
                }
                ErrorString = res;
                return depoX2;
            }
            catch
            {
                ErrorString = url + "\n" + res;
                return null;
            }
        }
        /// <summary>
        /// Loads the spot trading rules that SendOrder, SendOrderMKT and SendOrderMargin depend on.
        /// It builds everything in local maps and assigns the shared fields only after every symbol
        /// has been processed, so readers see either the complete new set or null, never a
        /// half-filled map.
        /// </summary>
        public static async Task<bool> GetSymbolDetailsFull()
        {
            string json = "";
            string url = ApiUrl + "/api/v3/exchangeInfo";
            string res = await OpenCodeRequest(json, url);
            if (res.Length < 5)
            {
                // Failure sets every table to null rather than keeping the old ones, so a
                // successful reload is needed before the next order call.
                precision = null; quoteAssets = null; baseAssets = null; price_precision = null; min = null; minNotional = null;
                return false;
            }
            if (res.Substring(0, 5) == "ERROR") { precision = null; quoteAssets = null; baseAssets = null; price_precision = null; min = null; minNotional = null; return false; }
            Dictionary<string, string> quoteAssets2 = new Dictionary<string, string>();
            Dictionary<string, string> baseAssets2 = new Dictionary<string, string>();
            Dictionary<string, double> precision2 = new Dictionary<string, double>();
            Dictionary<string, double> price_precision2 = new Dictionary<string, double>();
            Dictionary<string, double> min2 = new Dictionary<string, double>();
            Dictionary<string, double> minNotional2 = new Dictionary<string, double>();
            try
            {
                var result = JsonConvert.DeserializeObject<InfoX>(res);
                // An empty symbols list also counts as failure. A reply with no symbols array
                // fails inside the try and reaches the catch, with the same result.
                if (result.Symbols.Count <= 0) { quoteAssets = null; precision = null; price_precision = null; baseAssets = null; min = null; minNotional = null; return false; }
                for (int i = 0; i < result.Symbols.Count; i++)
                {
                    quoteAssets2.Add(result.Symbols[i].Symbol, result.Symbols[i].Depo);
                    baseAssets2.Add(result.Symbols[i].Symbol, result.Symbols[i].Base);
                    // Scans the symbol's filters by filterType. A symbol without LOT_SIZE gets no
                    // precision or min entry, and one without PRICE_FILTER gets no price_precision
                    // entry, so the order methods refuse it.
                    for (int j = 0; j < result.Symbols[i].Filter.Count; j++)
                    {
                        // LOT_SIZE supplies both stepSize and minQty, which is why precision and
                        // min always gain entries together. A second LOT_SIZE filter for the same
                        // symbol would make Add throw and fail the whole load.
                        if (result.Symbols[i].Filter[j].Type == "LOT_SIZE") { precision2.Add(result.Symbols[i].Symbol, result.Symbols[i].Filter[j].Step); min2.Add(result.Symbols[i].Symbol, result.Symbols[i].Filter[j].Min); }
                        if (result.Symbols[i].Filter[j].Type == "PRICE_FILTER") price_precision2.Add(result.Symbols[i].Symbol, result.Symbols[i].Filter[j].Tick);
                        if (result.Symbols[i].Filter[j].Type == "MIN_NOTIONAL") minNotional2.Add(result.Symbols[i].Symbol, result.Symbols[i].Filter[j].MinNotional);
                    }
                }
                // These assignments replace whatever GetSymbolFuturesFull may have stored in the
                // same fields.
                quoteAssets = quoteAssets2;
                precision = precision2;
                price_precision = price_precision2;
                baseAssets = baseAssets2;
                min = min2;
                minNotional = minNotional2;
                
                    
                return true;
            }
            catch
            {
                quoteAssets = null;
                precision = null;
                price_precision = null;
                baseAssets = null;
                min = null;
                minNotional = null;
                return false;
            }
        }
        /// <summary>
        /// Places a spot GTC order, passing side and type through unchanged. Quantity is floored to
        /// the lot step and raised to minQty, and price is rounded to the tick. Both are printed as
        /// plain decimals, then the query is signed and POSTed. Returns the order id as text, or ""
        /// with the reason in ErrorString.
        /// </summary>
        public static async Task<string> SendOrder(string symbol, string side, string type, double quantity, double price)
        {
            // Requires a prior successful rules load. A symbol missing from precision stops here.
            // min[symbol] needs no separate check because LOT_SIZE fills precision and min
            // together.
            if (!precision.ContainsKey(symbol)) { ErrorString = "Нет ключа в precision"; return ""; }
            // Floors to a whole number of steps. With step 0.001 and quantity 0.12345, 123.45
            // floors to 123 and count becomes 0.123. The 1e-9 nudge stops binary error from losing
            // a step: 0.3 / 0.1 is 2.9999999999999996, which would floor to 2 without it.
            double count = precision[symbol] * Math.Floor(quantity / precision[symbol] + 1e-9);
            // Raises a quantity below minQty up to it: a count of 0.0005 with a min of 0.001
            // becomes 0.001, so the order can be larger than requested.
            if (count < min[symbol]) count = min[symbol];
            // The custom format prints up to 339 decimals and no exponent, so 1E-05 is written as
            // 0.00001. The Replace turns a comma decimal separator from the current culture into a
            // dot.
            string cnt = count.ToString("0." + new string('#', 339)).Replace(",", ".");
            if (!price_precision.ContainsKey(symbol)) { ErrorString = "Нет ключа в precision"; return ""; }
            // The timestamp is fetched only after the local checks, so a call rejected above makes
            // no network request.
            string ts = await GenerateTimeStamp();
            // Rounds to the nearest tick, using banker's rounding at exact halves. With tick 0.01
            // and price 123.456, 12345.6 rounds to 12346, so the price sent is 123.46.
            double prec = price_precision[symbol] * Math.Round(price / price_precision[symbol]);
            string prc = prec.ToString("0." + new string('#', 339)).Replace(",", ".");
            // timeInForce is fixed to GTC. This string, in this order, is exactly what gets
            // signed.
            string json = "symbol=" + symbol + "&side=" + side + "&type=" + type + "&timeInForce=GTC" + "&quantity=" + cnt + "&price=" + prc + "&timestamp=" + ts;
            json += "&signature=" + GenerateSignature(Secret, json);
            string url = ApiUrl + "/api/v3/order?" + json;
            // Checked after the URL is built so ErrorString can include it. A count under one
            // step, which can occur when minQty is smaller than the step, returns "" without
            // sending anything.
            if (count < precision[symbol])
            {
                ErrorString = "На депозите нет денег для проведения операции\n" + url;
                return "";
            }
            string res = await SecretCodeRequest("", url, "POST");
            // A body under five characters is reported with the URL only, not the body itself.
            if (res.Length < 5) { ErrorString = "Краткая строка\n" + url; return ""; }
            if (res.Substring(0, 5) == "ERROR" || res.Contains("\"code\"")) { ErrorString = url + "\n" + res; return ""; }
            try
            {
                // Only orderId is read from the reply. A body that parses but lacks orderId
                // returns "0".
                var result = JsonConvert.DeserializeObject<TradeResult>(res);
                ErrorString = "";
                return result.ID.ToString();
            }
            catch
            {
                ErrorString = url + "\n" + res;
                return "";
            }
        }
        /// <summary>
        /// Market version of SendOrder. It uses the same step flooring but no minQty raise and no
        /// price, so a quantity below one step floors to 0 and is stopped by the below-step check
        /// further down.
        /// </summary>
        public static async Task<string> SendOrderMKT(string symbol, string side, double quantity)
        {
            if (!precision.ContainsKey(symbol)) { ErrorString = "Нет ключа в precision"; return ""; }
            double count = precision[symbol] * Math.Floor(quantity / precision[symbol] + 1e-9);
            string cnt = count.ToString("0." + new string('#', 339)).Replace(",", ".");
            // price_precision must still hold the symbol even though a market order sends no
            // price.
            if (!price_precision.ContainsKey(symbol)) { ErrorString = "Нет ключа в precision"; return ""; }
            string ts = await GenerateTimeStamp();
            string json = "symbol=" + symbol + "&side=" + side + "&type=MARKET" + "&quantity=" + cnt + "&timestamp=" + ts;
            json += "&signature=" + GenerateSignature(Secret, json);
            string url = ApiUrl + "/api/v3/order?" + json;
            if (count < precision[symbol])
            {
                ErrorString = "На депозите нет денег для проведения операции\n" + url;
                return "";
            }
            string res = await SecretCodeRequest("", url, "POST");
            if (res.Length < 5) { ErrorString = "Краткая строка\n" + url; return ""; }
            if (res.Substring(0, 5) == "ERROR" || res.Contains("\"code\"")) { ErrorString = url + "\n" + res; return ""; }
            try
            {
                var result = JsonConvert.DeserializeObject<TradeResult>(res);
                ErrorString = "";
                return result.ID.ToString();
            }
            catch
            {
                ErrorString = url + "\n" + res;
                return "";
            }
        }


        /// <summary>
        /// Fetches the top 10 levels of the public order book and turns each level into a Quote.
        /// Returns null on a short body, on any error text, or when either side is empty. There is
        /// no try block, so unparseable JSON throws to the caller.
        /// </summary>
        public static async Task<Depth> GetLevel2Data(string symbol)
        {
            string json = "symbol=" + symbol + "&limit=10";
            string url = ApiUrl + "/api/v3/depth?" + json;
            string res = await OpenCodeRequest(json, url);
            if (res.Length < 5) return null;
            if (res.ToLower().Contains("error")) return null;
            // Removes every ",[]" so that an entry shaped [price, qty, []] becomes a two-element
            // array that fits double[]. An empty side written as "[]" without a leading comma is
            // left in place.
            res = res.Replace(",[]", "");
            var result = JsonConvert.DeserializeObject<LevelII>(res);
            // Both sides must be non-empty, so a book with bids but no asks counts as failure.
            if (result == null || result.Bids == null || result.Bids.Count <= 0 || result.Asks == null || result.Asks.Count <= 0) return null;
            List<Quote> buy = new List<Quote>();
            for (int i = 0; i < result.Bids.Count; i++)
            {
                Quote x = new Quote();
                // Element 0 of each level is taken as the rate and element 1 as the quantity.
                // Levels stay in the order the exchange lists them.
                x.Quantity = result.Bids[i][1];
                x.Rate = result.Bids[i][0];
                buy.Add(x);
            }
            List<Quote> sell = new List<Quote>();
            for (int i = 0; i < result.Asks.Count; i++)
            {
                Quote x = new Quote();
                x.Quantity = result.Asks[i][1];
                x.Rate = result.Asks[i][0];
                sell.Add(x);
            }
            Depth dpt = new Depth();
            dpt.Bids = buy;
            dpt.Asks = sell;
            return dpt;
        }
        /// <summary>
        /// Requests the deposit address for BTC only, through a signed call to the /wapi path. The
        /// raw body always lands in ErrorString, whether the call succeeds or fails.
        /// </summary>
        public static async Task<Wallet> GetAddress()
        {
            string ts = await GenerateTimeStamp();
            string json = "asset=BTC&timestamp=" + ts;
            json += "&signature=" + GenerateSignature(Secret, json);
            string url = ApiUrl + "/wapi/v3/depositAddress.html?" + json;
            // json is passed as the body argument, but the GET branch sends no body, so only the
            // signed query string reaches the server.
            string res = await SecretCodeRequest(json, url, "GET");
            ErrorString = res;
            if (res.Length < 5)
            {
                return null;
            }
            if (res.Substring(0, 5) == "ERROR" || res.Contains("\"code\"")) { return null; }
            try
            {
                var result = JsonConvert.DeserializeObject<Wallet>(res);
                return result;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// historyCount is shared by GetHistory, GetHistoryMargin and GetHistoryFutures.
        /// ordersCount is shared by the spot, margin and futures open-order lists. Whichever of
        /// them ran last owns the value.
        /// </summary>
        public static int historyCount = 0;
        public static int ordersCount = 0;
        /// <summary>
        /// ordersCount is -1 while the call runs and after any failure, 0 for an empty list, and
        /// the order count otherwise. An empty list returns null, so use ordersCount to tell "no
        /// orders" from "error".
        /// </summary>
        public static async Task<List<OpenOrders>> GetOpenOrders()
        {
            // Set before any await, so code that polls ordersCount sees -1 for the whole duration
            // of the request.
            ordersCount = -1;
            string ts = await GenerateTimeStamp();
            string json = "recvWindow=60000&timestamp=" + ts;
            json += "&signature=" + GenerateSignature(Secret, json);
            string url = ApiUrl + "/api/v3/openOrders?" + json;
            string res = await SecretCodeRequest("", url, "GET");
            ErrorString = url + "\n" + res;
            // Tested before the length check because "[]" has only two characters and would
            // otherwise fall into the failure branch.
            if (res == "[]") { ordersCount = 0; return null; }
            if (res.Length < 5) return null;
            if (res.Substring(0, 5) == "ERROR" || res.Contains("\"code\"")) return null;
            try
            {
                var result = JsonConvert.DeserializeObject<List<OpenOrders>>(res);
                // A body of JSON null deserializes to null and leaves ordersCount at -1.
                if (result == null) return null;
                ordersCount = result.Count;
                return result;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Cancels one spot order by id. Returns "ok" on success, "0" for a body under five
        /// characters, or the URL and body on an error reply. Callers must compare the result with
        /// "ok" rather than test for an empty string.
        /// </summary>
        public static async Task<string> CancelOrder(string symbol, long ordID)
        {
            string ts = await GenerateTimeStamp();
            string json = "symbol=" + symbol + "&orderId=" + ordID.ToString() + "&timestamp=" + ts;
            json += "&signature=" + GenerateSignature(Secret, json);
            string url = ApiUrl + "/api/v3/order?" + json;
            string res = await SecretCodeRequest("", url, "DELETE");
            if (res.Length < 5) { return "0"; }
            if (res.Substring(0, 5) == "ERROR" || res.Contains("\"code\"")) { return url + "\n" + res; }
            // Any other reply counts as success without being parsed.
            return "ok";
        }
        /// <summary>
        /// POSTs with only the key header and no signature. Returns the listenKey, or one of four
        /// fixed error phrases, so a caller tells a key from an error by its content, not by its
        /// type.
        /// </summary>
        public static async Task<string> CreateListenKey()
        {
            string json = "";
            string url = ApiUrl + "/api/v3/userDataStream" + json;
            string res = await SecretCodeRequest(json, url, "POST");
            if (res.Length < 5) return "null error";
            // The lowercased body is searched for "error" before parsing.
            if (res.ToLower().Contains("error")) return "sample error";
            try
            {
                var key = JsonConvert.DeserializeObject<ListenKey>(res);
                if (key == null) return "error rocognize key";
                return key.listenKey;
            }
            catch
            {
                return "error decode key";
            }
        }
        /// <summary>
        /// Sends the listen key back with PUT and returns the raw body unparsed. A transport
        /// failure shows up as the "ERROR: " prefix.
        /// </summary>
        public static async Task<string> KeepListenKey(string key)
        {
            string json = "";
            string url = ApiUrl + "/api/v3/userDataStream?listenKey=" + key;
            string res = await SecretCodeRequest(json, url, "PUT");
            return res;
        }
        /// <summary>
        /// Same request shape as KeepListenKey, but with DELETE; the body is returned as is.
        /// </summary>
        public static async Task<string> DeleteListenKey(string key)
        {
            string json = "";
            string url = ApiUrl + "/api/v3/userDataStream?listenKey=" + key;
            string res = await SecretCodeRequest(json, url, "DELETE");
            return res;
        }
        /// <summary>
        /// Refreshes both balFree and balFull from a single account request and returns true only
        /// when both were rebuilt. On failure the old maps stay in place and ErrorString explains
        /// why.
        /// </summary>
        public static async Task<bool> GetBalancesAll()
        {
            string ts = await GenerateTimeStamp();
            string json = "recvWindow=60000&timestamp=" + ts;
            json += "&signature=" + GenerateSignature(Secret, json);
            string url = ApiUrl + "/api/v3/account?" + json;
            string res = await SecretCodeRequest("", url, "GET");
            if (res.Length < 5) { ErrorString = res + "NULL string"; return false; }
            if (res.Substring(0, 5) == "ERROR" || res.Contains("\"code\"")) { ErrorString = url + "\n" + res; return false; }
            try
            {
                var result = JsonConvert.DeserializeObject<AccountInfo>(res);
                if (result.Balance.Count <= 0) { ErrorString = url + "\n" + res; return false; }
                Dictionary<string, double> depoX = new Dictionary<string, double>();
                Dictionary<string, double> depoX2 = new Dictionary<string, double>();
                for (int i = 0; i < result.Balance.Count; i++)
                {
                    // Both maps are filled from the same entry: free 3 and locked 1 give balFull 4
                    // and balFree 3.
                    depoX.Add(result.Balance[i].Symbol, result.Balance[i].Free + result.Balance[i].Locked);
                    depoX2.Add(result.Balance[i].Symbol, result.Balance[i].Free);
                }
                // Assigned only after the loop, so a repeated asset that throws above leaves the
                // previous maps untouched.
                balFree = depoX2;
                balFull = depoX;
                ErrorString = res;
                return true;
            }
            catch
            {
                ErrorString = url + "\n" + res;
                return false;
            }
        }
        /// <summary>
        /// Fetches up to 1000 candles for symbol and interval tf between start and end, which are
        /// passed straight through. Each candle is a double array, returned in the order received.
        /// ErrorString is left unchanged on success.
        /// </summary>
        public static async Task<List<double[]>> GetOHLC(string symbol, string tf, long start, long end)
        {
            string json = "symbol=" + symbol + "&interval=" + tf + "&startTime=" + start.ToString() + "&endTime=" + end.ToString() + "&limit=1000";
            string url = ApiUrl + "/api/v3/klines?" + json;
            string res = await OpenCodeRequest(json, url);
            if (res.Length < 5) { ErrorString = url + "\n" + res; return null; }
            if (res.Substring(0, 5) == "ERROR") { ErrorString = url + "\n" + res; return null; }
            List<double[]> candles = new List<double[]>();
            try
            {
                // Every element of every candle must convert to a number. Any parse failure
                // returns null with the URL and body in ErrorString.
                candles = JsonConvert.DeserializeObject<List<double[]>>(res);
            }
            catch
            {
                ErrorString = "Ошибка десиреализации\n" + url + "\n" + res;
                return null;
            }
            return candles;
        }
        /// <summary>
        /// historyCount follows the same rule as ordersCount: -1 unknown or failed, 0 for "[]", and
        /// otherwise the trade count. A list that deserializes empty is still counted as -1.
        /// </summary>
        public static async Task<List<HistOrders>> GetHistory(string symbol)
        {
            historyCount = -1;
            string ts = await GenerateTimeStamp();
            // Signed with only symbol and timestamp, without the recvWindow=60000 that the account
            // calls add.
            string json = "symbol=" + symbol + "&timestamp=" + ts;
            json += "&signature=" + GenerateSignature(Secret, json);
            string url = ApiUrl + "/api/v3/myTrades?" + json;
            string res = await SecretCodeRequest("", url, "GET");
            // Must precede the length check for the same reason as in GetOpenOrders: "[]" is
            // shorter than five characters.
            if (res == "[]") { historyCount = 0; return null; }
            if (res.Length < 5) { historyCount = -1; return null; }
            if (res.Substring(0, 5) == "ERROR" || res.Contains("\"code\"")) { historyCount = -1; return null; }
            try
            {
                var result = JsonConvert.DeserializeObject<List<HistOrders>>(res);
                if (result.Count <= 0) { historyCount = -1; return null; }
                historyCount = result.Count;
                return result;
            }
            catch
            {
                historyCount = -1;
                return null;
            }
        }
        /// <summary>
        /// Returns up to limit candles whose element 5 is greater than zero, newest first. The
        /// request asks for at most 1000, and the loop walks from the end, skipping any candle
        /// whose element 5 is zero or less.
        /// </summary>
        public static async Task<List<double[]>> GetOHLCLast(string symbol, string tf, int limit)
        {
            int limitX = limit;
            if (limitX > 1000) limitX = 1000;
            string json = "symbol=" + symbol + "&interval=" + tf + "&limit=" + limitX.ToString();
            string url = ApiUrl + "/api/v3/klines?" + json;
            string res = await OpenCodeRequest(json, url);
            // Written before the checks, so ErrorString holds the URL and body even on success.
            ErrorString = (url + "\n" + res);
            if (res.Length < 5) { ErrorString = url + "\n" + res; return null; }
            if (res.Substring(0, 5) == "ERROR") { ErrorString = url + "\n" + res; return null; }
            List<double[]> candles = new List<double[]>();
            List<double[]> candles2 = new List<double[]>();
            try
            {
                candles2 = JsonConvert.DeserializeObject<List<double[]>>(res);
                int cnt = 0;
                // Example with limit 3 and element 5 values 5, 0, 7, 2 from oldest to newest:
                // index 3 (2) and index 2 (7) are kept, index 1 (0) is skipped, and index 0 (5) is
                // kept. The result is three candles in reverse order.
                for (int i = candles2.Count - 1; i >= 0; i--)
                {
                    if (candles2[i][5] > 0)
                    {
                        cnt++;
                        candles.Add(candles2[i]);
                        // Compares against limit, not limitX. When limit exceeds 1000, the loop
                        // simply runs out of candles before reaching it.
                        if (cnt >= limit) break;
                    }
                    
                }
            }
            catch
            {
                ErrorString = "Ошибка десиреализации\n" + url + "\n" + res;
                return null;
            }
            return candles;
        }
        /// <summary>
        /// Returns the amount the margin maxBorrowable endpoint reports for currency, or -1 on any
        /// failure, so 0 is a valid answer distinct from an error.
        /// </summary>
        public static async Task<double> GetMaxBorrow(string currency)
        {
            string ts = await GenerateTimeStamp();
            string json = "asset=" + currency + "&recvWindow=60000&timestamp=" + ts;
            json += "&signature=" + GenerateSignature(Secret, json);
            string url = ApiUrl + "/sapi/v1/margin/maxBorrowable?" + json;
            string res = await SecretCodeRequest("", url, "GET");
            if (res.Length < 5) { ErrorString = res + "NULL string"; return -1; }
            if (res.Substring(0, 5) == "ERROR" || res.Contains("\"code\"")) { ErrorString = url + "\n" + res; return -1; }
            try
            {
                var result = JsonConvert.DeserializeObject<MaxBorrow>(res);
                if (result == null) { ErrorString = url + "\n" + res; return -1; }
                return result.Amount;
            }
            catch
            {
                ErrorString = url + "\n" + res;
                return -1;
            }
        }
        /// <summary>
        /// Margin version of GetOpenOrders, sharing ordersCount and its -1 / 0 / count rule.
        /// </summary>
        public static async Task<List<OpenOrders>> GetOpenOrdersMargin()
        {
            ordersCount = -1;
            string ts = await GenerateTimeStamp();
            string json = "recvWindow=60000&timestamp=" + ts;
            json += "&signature=" + GenerateSignature(Secret, json);
            string url = ApiUrl + "/sapi/v1/margin/openOrders?" + json;
            string res = await SecretCodeRequest("", url, "GET");
            ErrorString = url + "\n" + res;
            if (res == "[]") { ordersCount = 0; return null; }
            if (res.Length < 5) return null;
            if (res.Substring(0, 5) == "ERROR" || res.Contains("\"code\"")) return null;
            try
            {
                var result = JsonConvert.DeserializeObject<List<OpenOrders>>(res);
                if (result == null) return null;
                ordersCount = result.Count;
                return result;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Per-asset margin figures keyed by asset code. GetAccountDetailsMargin rebuilds all four
        /// maps from one reply.
        /// </summary>
        public static Dictionary<string, double> balFreeMargin = new Dictionary<string, double>();
        public static Dictionary<string, double> balLockedMargin = new Dictionary<string, double>();
        public static Dictionary<string, double> balBorrowedMargin = new Dictionary<string, double>();
        public static Dictionary<string, double> balNetMargin = new Dictionary<string, double>();
        public static async Task<AccountDetails> GetAccountDetailsMargin()
        {
            string ts = await GenerateTimeStamp();
            string json = "recvWindow=60000&timestamp=" + ts;
            json += "&signature=" + GenerateSignature(Secret, json);
            string url = ApiUrl + "/sapi/v1/margin/account?" + json;
            string res = await SecretCodeRequest("", url, "GET");
            ErrorString = url + "\n" + res;
            // Cleared before the reply is checked, so after a failed call the maps are empty
            // rather than stale. The null guards matter only if other code sets a map to null.
            if (balFreeMargin != null) balFreeMargin.Clear();
            if (balLockedMargin != null) balLockedMargin.Clear();
            if (balBorrowedMargin != null) balBorrowedMargin.Clear();
            if (balNetMargin != null) balNetMargin.Clear();
            if (res == "[]") { return null; }
            if (res.Length < 5) return null;
            if (res.Substring(0, 5) == "ERROR" || res.Contains("\"code\"")) return null;
            try
            {
                var result = JsonConvert.DeserializeObject<AccountDetails>(res);
                if (result == null) return null;
                // Add throws on a repeated asset. The catch then returns null, with the maps
                // holding only the entries added before the repeat.
                for (int i=0;i<result.Assets.Count;i++)
                {
                    balFreeMargin.Add(result.Assets[i].Asset, result.Assets[i].Free);
                    balLockedMargin.Add(result.Assets[i].Asset, result.Assets[i].Locked);
                    balBorrowedMargin.Add(result.Assets[i].Asset, result.Assets[i].Borrowed);
                    balNetMargin.Add(result.Assets[i].Asset, result.Assets[i].NetAsset);
                }
                return result;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Repays summa of currency on the margin account and returns the transaction id, or -1 on
        /// failure. The amount uses the same plain-decimal format as order quantities and is not
        /// rounded to any step.
        /// </summary>
        public static async Task<long> RepayLoan(string currency, double summa)
        {
            string ts = await GenerateTimeStamp();
            string json = "asset=" + currency+"&amount="+summa.ToString("0." + new string('#', 339)).Replace(",", ".")+ "&recvWindow=60000&timestamp=" + ts;
            json += "&signature=" + GenerateSignature(Secret, json);
            string url = ApiUrl + "/sapi/v1/margin/repay?" + json;
            string res = await SecretCodeRequest("", url, "POST");
            if (res.Length < 5) { ErrorString = res + "NULL string"; return -1; }
            if (res.Substring(0, 5) == "ERROR" || res.Contains("\"code\"")) { ErrorString = url + "\n" + res; return -1; }
            try
            {
                var result = JsonConvert.DeserializeObject<Loan>(res);
                if (result == null) { ErrorString = url + "\n" + res; return -1; }
                return result.TranId;
            }
            catch
            {
                ErrorString = url + "\n" + res;
                return -1;
            }
        }
        /// <summary>
        /// Borrows summa of currency, with the same formatting and -1 failure value as RepayLoan.
        /// </summary>
        public static async Task<long> GetLoan(string currency, double summa)
        {
            string ts = await GenerateTimeStamp();
            string json = "asset=" + currency + "&amount=" + summa.ToString("0." + new string('#', 339)).Replace(",", ".") + "&recvWindow=60000&timestamp=" + ts;
            json += "&signature=" + GenerateSignature(Secret, json);
            string url = ApiUrl + "/sapi/v1/margin/loan?" + json;
            string res = await SecretCodeRequest("", url, "POST");
            if (res.Length < 5) { ErrorString = res + "NULL string"; return -1; }
            if (res.Substring(0, 5) == "ERROR" || res.Contains("\"code\"")) { ErrorString = url + "\n" + res; return -1; }
            try
            {
                var result = JsonConvert.DeserializeObject<Loan>(res);
                if (result == null) { ErrorString = url + "\n" + res; return -1; }
                return result.TranId;
            }
            catch
            {
                ErrorString = url + "\n" + res;
                return -1;
            }
        }
        /// <summary>
        /// Margin version of SendOrder. It uses the same quantity flooring, minQty raise, tick
        /// rounding and checks, posts to /sapi/v1/margin/order, and reads the same tables, which
        /// the spot loader must have filled.
        /// </summary>
        public static async Task<string> SendOrderMargin(string symbol, string side, string type, double quantity, double price)
        {
            if (!precision.ContainsKey(symbol)) { ErrorString = "Нет ключа в precision"; return ""; }
            double count = precision[symbol] * Math.Floor(quantity / precision[symbol] + 1e-9);
            if (count < min[symbol]) count = min[symbol];
            string cnt = count.ToString("0." + new string('#', 339)).Replace(",", ".");
            if (!price_precision.ContainsKey(symbol)) { ErrorString = "Нет ключа в precision"; return ""; }
            string ts = await GenerateTimeStamp();
            double prec = price_precision[symbol] * Math.Round(price / price_precision[symbol]);
            string prc = prec.ToString("0." + new string('#', 339)).Replace(",", ".");
            string json = "symbol=" + symbol + "&side=" + side + "&type=" + type + "&timeInForce=GTC" + "&quantity=" + cnt + "&price=" + prc + "&timestamp=" + ts;
            json += "&signature=" + GenerateSignature(Secret, json);
            string url = ApiUrl + "/sapi/v1/margin/order?" + json;
            if (count < precision[symbol])
            {
                ErrorString = "На депозите нет денег для проведения операции\n" + url;
                return "";
            }
            string res = await SecretCodeRequest("", url, "POST");
            if (res.Length < 5) { ErrorString = "Краткая строка\n" + url; return ""; }
            if (res.Substring(0, 5) == "ERROR" || res.Contains("\"code\"")) { ErrorString = url + "\n" + res; return ""; }
            try
            {
                var result = JsonConvert.DeserializeObject<TradeResult>(res);
                ErrorString = "";
                return result.ID.ToString();
            }
            catch
            {
                ErrorString = url + "\n" + res;
                return "";
            }
        }
        /// <summary>
        /// Margin version of CancelOrder, with the same "ok" / "0" / URL-and-body results.
        /// </summary>
        public static async Task<string> CancelOrderMargin(string symbol, long ordID)
        {
            string ts = await GenerateTimeStamp();
            string json = "symbol=" + symbol + "&orderId=" + ordID.ToString() + "&timestamp=" + ts;
            json += "&signature=" + GenerateSignature(Secret, json);
            string url = ApiUrl + "/sapi/v1/margin/order?" + json;
            string res = await SecretCodeRequest("", url, "DELETE");
            if (res.Length < 5) { return "0"; }
            if (res.Substring(0, 5) == "ERROR" || res.Contains("\"code\"")) { return url + "\n" + res; }
            return "ok";
        }

        /// <summary>
        /// Margin version of GetHistory; it writes the same shared historyCount.
        /// </summary>
        public static async Task<List<HistOrders>> GetHistoryMargin(string symbol)
        {
            historyCount = -1;
            string ts = await GenerateTimeStamp();
            string json = "symbol=" + symbol + "&timestamp=" + ts;
            json += "&signature=" + GenerateSignature(Secret, json);
            string url = ApiUrl + "/sapi/v1/margin/myTrades?" + json;
            string res = await SecretCodeRequest("", url, "GET");
            if (res == "[]") { historyCount = 0; return null; }
            if (res.Length < 5) { historyCount = -1; return null; }
            if (res.Substring(0, 5) == "ERROR" || res.Contains("\"code\"")) { historyCount = -1; return null; }
            try
            {
                var result = JsonConvert.DeserializeObject<List<HistOrders>>(res);
                if (result.Count <= 0) { historyCount = -1; return null; }
                historyCount = result.Count;
                return result;
            }
            catch
            {
                historyCount = -1;
                return null;
            }
        }
        //------------------------------------------------
        //-------------фьючерсы
        //------------------------------------------------
        public static List<string> Futures = new List<string>();
        /// <summary>
        /// Per-symbol multiplierUp and multiplierDown, taken from each futures symbol's
        /// PERCENT_PRICE filter and filled only by GetSymbolFuturesFull.
        /// </summary>
        public static Dictionary<string, double> multiUp = new Dictionary<string, double>();
        public static Dictionary<string, double> multiDown = new Dictionary<string, double>();

        /// <summary>
        /// Loads futures rules into the same precision, price_precision, min and asset tables the
        /// spot loader uses, plus the Futures list and the two multiplier maps. Whichever loader
        /// ran last decides the steps and ticks the order methods round with. Load futures rules
        /// before futures orders, and spot rules before spot or margin orders.
        /// </summary>
        public static async Task<bool> GetSymbolFuturesFull()
        {
            string json = "";
            string url = ApiUrlFut + "/fapi/v1/exchangeInfo";
            string res = await OpenCodeRequest(json, url);
            // Set before the checks, so on success ErrorString holds the whole exchange-info body.
            ErrorString = url + "\n" + res;
            if (res.Length < 5)
            {
                // On failure the shared tables become null, so no order method goes on using steps
                // left by either loader.
                precision = null; quoteAssets = null; baseAssets = null; price_precision = null; min = null;
                minNotional = null; multiUp = null; multiDown = null;
                return false;
            }
            if (res.Substring(0, 5) == "ERROR") {
                precision = null; quoteAssets = null; baseAssets = null; price_precision = null; min = null;
                minNotional = null; Futures = null; multiUp = null; multiDown = null;
                return false;
            }
            Dictionary<string, string> quoteAssets2 = new Dictionary<string, string>();
            Dictionary<string, string> baseAssets2 = new Dictionary<string, string>();
            Dictionary<string, double> precision2 = new Dictionary<string, double>();
            Dictionary<string, double> price_precision2 = new Dictionary<string, double>();
            Dictionary<string, double> min2 = new Dictionary<string, double>();
            Dictionary<string, double> minNotional2 = new Dictionary<string, double>();
            Dictionary<string, double> multiUp2 = new Dictionary<string, double>();
            Dictionary<string, double> multiDown2 = new Dictionary<string, double>();
            // Collects the symbols in the order the exchange lists them; the list becomes Futures
            // on success.
            List<string> str = new List<string>();
            try
            {
                var result = JsonConvert.DeserializeObject<InfoX>(res);
                if (result.Symbols.Count <= 0) { quoteAssets = null; precision = null; price_precision = null; baseAssets = null; min = null; minNotional = null; Futures = null; multiUp = null; multiDown = null; return false; }
                for (int i = 0; i < result.Symbols.Count; i++)
                {
                    quoteAssets2.Add(result.Symbols[i].Symbol, result.Symbols[i].Depo);
                    baseAssets2.Add(result.Symbols[i].Symbol, result.Symbols[i].Base);
                    str.Add(result.Symbols[i].Symbol);
                    for (int j = 0; j < result.Symbols[i].Filter.Count; j++)
                    {
                        if (result.Symbols[i].Filter[j].Type == "LOT_SIZE") { precision2.Add(result.Symbols[i].Symbol, result.Symbols[i].Filter[j].Step); min2.Add(result.Symbols[i].Symbol, result.Symbols[i].Filter[j].Min); }
                        if (result.Symbols[i].Filter[j].Type == "PRICE_FILTER") price_precision2.Add(result.Symbols[i].Symbol, result.Symbols[i].Filter[j].Tick);
                        if (result.Symbols[i].Filter[j].Type == "MIN_NOTIONAL") minNotional2.Add(result.Symbols[i].Symbol, result.Symbols[i].Filter[j].MinNotional);
                        // Only symbols that carry a PERCENT_PRICE filter get entries in multiUp
                        // and multiDown. A second such filter for the same symbol would make Add
                        // throw and fail the load.
                        if (result.Symbols[i].Filter[j].Type == "PERCENT_PRICE")
                        {
                            multiUp2.Add(result.Symbols[i].Symbol, result.Symbols[i].Filter[j].MultiplierUp);
                            multiDown2.Add(result.Symbols[i].Symbol, result.Symbols[i].Filter[j].MultiplierDown);
                        }
                    }
                }
                quoteAssets = quoteAssets2;
                precision = precision2;
                price_precision = price_precision2;
                baseAssets = baseAssets2;
                min = min2;
                minNotional = minNotional2;
                Futures = str;
                multiUp = multiUp2;
                multiDown = multiDown2;
                return true;
            }
            catch
            {
                quoteAssets = null;
                precision = null;
                price_precision = null;
                baseAssets = null;
                min = null;
                minNotional = null;
                Futures = null;
                multiUp = null;
                multiDown = null;
                return false;
            }
        }


        /// <summary>
        /// Futures version of GetOpenOrders on ApiUrlFut; it also writes ordersCount.
        /// </summary>
        public static async Task<List<OpenOrders>> GetOpenOrdersFutures()
        {
            ordersCount = -1;
            string ts = await GenerateTimeStamp();
            string json = "recvWindow=60000&timestamp=" + ts;
            json += "&signature=" + GenerateSignature(Secret, json);
            string url = ApiUrlFut + "/fapi/v1/openOrders?" + json;
            string res = await SecretCodeRequest("", url, "GET");
            ErrorString = url + "\n" + res;
            if (res == "[]") { ordersCount = 0; return null; }
            if (res.Length < 5) return null;
            if (res.Substring(0, 5) == "ERROR" || res.Contains("\"code\"")) return null;
            try
            {
                var result = JsonConvert.DeserializeObject<List<OpenOrders>>(res);
                if (result == null) return null;
                ordersCount = result.Count;
                return result;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Turns the futures account reply into readable lines in FuturesDepo: four account totals,
        /// a blank line, a header, then one "balance asset" line per coin. Returns true once the
        /// lines are built.
        /// </summary>
        public static async Task<bool> GetBalancesAllFutures()
        {
            // Cleared first, so a failure leaves the list empty.
            if (FuturesDepo != null) FuturesDepo.Clear();
            string ts = await GenerateTimeStamp();
            string json = "recvWindow=60000&timestamp=" + ts;
            json += "&signature=" + GenerateSignature(Secret, json);
            string url = ApiUrlFut + "/fapi/v1/account?" + json;
            string res = await SecretCodeRequest("", url, "GET");
            if (res.Length < 5) { ErrorString = res + "NULL string"; return false; }
            if (res.Substring(0, 5) == "ERROR" || res.Contains("\"code\"")) { ErrorString = url + "\n" + res; return false; }
            try
            {
                var result = JsonConvert.DeserializeObject<AccountInfoFutures>(res);
                if (result == null) { ErrorString = url + "\n" + res; return false; }
                FuturesDepo.Add("Полный баланс: " + result.TotalMarginBalance.ToString());
                FuturesDepo.Add("Маржа под ордера: " + result.TotalOpenOrderInitialMargin.ToString());
                FuturesDepo.Add("Маржа под позиции: " + result.TotalPositionInitialMargin.ToString());
                FuturesDepo.Add("Нереализованная прибыль: " + result.TotalUnrealizedProfit.ToString());
                FuturesDepo.Add(" "); FuturesDepo.Add("Балансы по монетам:");

                // A reply with no assets array still succeeds, producing only the summary lines.
                if (result.Balance != null) foreach (BalancesFutures x in result.Balance) FuturesDepo.Add(x.WalletBalance.ToString() + " " + x.Symbol);
                ErrorString = res;
                return true;
            }
            catch
            {
                ErrorString = url + "\n" + res;
                return false;
            }
        }

        /// <summary>
        /// Position counter with the same -1 / 0 / count rule as ordersCount, written only by
        /// GetOpenPosFutures.
        /// </summary>
        public static int posCount = 0;
        /// <summary>
        /// Returns the futures positionRisk list as received. No filtering by Amount is done here,
        /// so posCount counts every entry returned.
        /// </summary>
        public static async Task<List<Positions>> GetOpenPosFutures()
        {
            posCount = -1;
            string ts = await GenerateTimeStamp();
            string json = "recvWindow=60000&timestamp=" + ts;
            json += "&signature=" + GenerateSignature(Secret, json);
            string url = ApiUrlFut + "/fapi/v1/positionRisk?" + json;
            string res = await SecretCodeRequest("", url, "GET");
            ErrorString = url + "\n" + res;
            // Tested first because "[]" is shorter than five characters.
            if (res == "[]") { posCount = 0; return null; }
            if (res.Length < 5) return null;
            if (res.Substring(0, 5) == "ERROR" || res.Contains("\"code\"")) return null;
            try
            {
                var result = JsonConvert.DeserializeObject<List<Positions>>(res);
                if (result == null) return null;
                posCount = result.Count;
                return result;
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// Futures version of GetOHLCLast, with the request capped at 1500 candles instead of 1000.
        /// It uses the same newest-first order and the same element 5 filter.
        /// </summary>
        public static async Task<List<double[]>> GetOHLCLastFutures(string symbol, string tf, int limit)
        {
            int limitX = limit;
            if (limitX > 1500) limitX = 1500;
            string json = "symbol=" + symbol + "&interval=" + tf + "&limit=" + limitX.ToString();
            string url = ApiUrlFut + "/fapi/v1/klines?" + json;
            string res = await OpenCodeRequest(json, url);
            ErrorString = (url + "\n" + res);
            if (res.Length < 5) { ErrorString = url + "\n" + res; return null; }
            if (res.Substring(0, 5) == "ERROR") { ErrorString = url + "\n" + res; return null; }
            List<double[]> candles = new List<double[]>();
            List<double[]> candles2 = new List<double[]>();
            try
            {
                candles2 = JsonConvert.DeserializeObject<List<double[]>>(res);
                int cnt = 0;
                for (int i = candles2.Count - 1; i >= 0; i--)
                {
                    if (candles2[i][5] > 0)
                    {
                        cnt++;
                        candles.Add(candles2[i]);
                        // As in the spot version, the comparison is with limit, not limitX.
                        if (cnt >= limit) break;
                    }

                }
            }
            catch
            {
                ErrorString = "Ошибка десиреализации\n" + url + "\n" + res;
                return null;
            }
            return candles;
        }

        /// <summary>
        /// Sets leverage for symbol and returns the value the reply reports, or 0 on failure, so a
        /// caller can compare it with what it asked for.
        /// </summary>
        public static async Task<int> SetLeverageFutures(string symbol, int leverage)
        {
            string ts = await GenerateTimeStamp();
            string json = "symbol=" + symbol + "&leverage=" + leverage.ToString() + "&recvWindow=60000&timestamp=" + ts;
            json += "&signature=" + GenerateSignature(Secret, json);
            string url = ApiUrlFut + "/fapi/v1/leverage?" + json;
            string res = await SecretCodeRequest("", url, "POST");
            if (res.Length < 5) { ErrorString = res + "NULL string"; return 0; }
            if (res.Substring(0, 5) == "ERROR" || res.Contains("\"code\"")) { ErrorString = url + "\n" + res; return 0; }
            try
            {
                var result = JsonConvert.DeserializeObject<Leverage>(res);
                if (result == null) { ErrorString = url + "\n" + res; return 0; }
                ErrorString = res;
                return result.Lever;
            }
            catch
            {
                ErrorString = url + "\n" + res;
                return 0;
            }
        }

        /// <summary>
        /// Futures market order. The quantity is floored to the step with no minQty raise and no
        /// below-step check, so a quantity that floors to 0 is still sent as "0". Returns the order
        /// id, or "" with details in ErrorString.
        /// </summary>
        public static async Task<string> SendOrderMKTFutures(string symbol, string side, double quantity)
        {
            if (!precision.ContainsKey(symbol)) { ErrorString = "Нет ключа в precision"; return ""; }
            double count = precision[symbol] * Math.Floor(quantity / precision[symbol] + 1e-9);
            string cnt = count.ToString("0." + new string('#', 339)).Replace(",", ".");
            if (!price_precision.ContainsKey(symbol)) { ErrorString = "Нет ключа в precision"; return ""; }
            string ts = await GenerateTimeStamp();
            string json = "symbol=" + symbol + "&side=" + side + "&type=MARKET" + "&quantity=" + cnt + "&timestamp=" + ts;
            json += "&signature=" + GenerateSignature(Secret, json);
            string url = ApiUrlFut + "/fapi/v1/order?" + json;
            string res = await SecretCodeRequest("", url, "POST");
            // Unlike the spot variants, this message includes the short body itself.
            if (res.Length < 5) { ErrorString = "Краткая строка " + res + "\n" + url; return ""; }
            if (res.Substring(0, 5) == "ERROR" || res.Contains("\"code\"")) { ErrorString = url + "\n" + res; return ""; }
            try
            {
                var result = JsonConvert.DeserializeObject<TradeResultFutures>(res);
                ErrorString = "";
                return result.ID.ToString();
            }
            catch
            {
                ErrorString = url + "\n" + res;
                return "";
            }
        }
        /// <summary>
        /// Futures limit order with the same quantity and price rounding as SendOrder, but with no
        /// below-step check before posting. type is passed through and timeInForce is fixed to GTC.
        /// </summary>
        public static async Task<string> SendOrderLIMITFutures(string symbol, string side, string type, double quantity, double price)
        {
            if (!precision.ContainsKey(symbol)) { ErrorString = "Нет ключа в precision"; return ""; }
            double count = precision[symbol] * Math.Floor(quantity / precision[symbol] + 1e-9);
            if (count < min[symbol]) count = min[symbol];
            string cnt = count.ToString("0." + new string('#', 339)).Replace(",", ".");
            if (!price_precision.ContainsKey(symbol)) { ErrorString = "Нет ключа в precision"; return ""; }
            string ts = await GenerateTimeStamp();
            double prec = price_precision[symbol] * Math.Round(price / price_precision[symbol]);
            string prc = prec.ToString("0." + new string('#', 339)).Replace(",", ".");
            string json = "symbol=" + symbol + "&side=" + side + "&type=" + type + "&timeInForce=GTC" + "&quantity=" + cnt + "&price=" + prc + "&timestamp=" + ts;
            json += "&signature=" + GenerateSignature(Secret, json);
            string url = ApiUrlFut + "/fapi/v1/order?" + json;
            string res = await SecretCodeRequest("", url, "POST");
            if (res.Length < 5) { ErrorString = "Краткая строка\n" + url; return ""; }
            if (res.Substring(0, 5) == "ERROR" || res.Contains("\"code\"")) { ErrorString = url + "\n" + res; return ""; }
            try
            {
                var result = JsonConvert.DeserializeObject<TradeResultFutures>(res);
                ErrorString = "";
                return result.ID.ToString();
            }
            catch
            {
                ErrorString = url + "\n" + res;
                return "";
            }
        }
        /// <summary>
        /// Places a STOP_MARKET order. The trigger price is rounded to the tick and sent as
        /// stopPrice, and the quantity follows the floor-then-minQty rule: with step 1, min 1 and
        /// quantity 0.4, the floor gives 0, which is raised to 1.
        /// </summary>
        public static async Task<string> SendOrderSTOPFutures(string symbol, string side, double quantity, double price)
        {
            if (!precision.ContainsKey(symbol)) { ErrorString = "Нет ключа в precision"; return ""; }
            double count = precision[symbol] * Math.Floor(quantity / precision[symbol] + 1e-9);
            if (count < min[symbol]) count = min[symbol];
            string cnt = count.ToString("0." + new string('#', 339)).Replace(",", ".");
            if (!price_precision.ContainsKey(symbol)) { ErrorString = "Нет ключа в precision"; return ""; }
            string ts = await GenerateTimeStamp();
            double prec = price_precision[symbol] * Math.Round(price / price_precision[symbol]);
            string prc = prec.ToString("0." + new string('#', 339)).Replace(",", ".");
            string json = "symbol=" + symbol + "&side=" + side + "&type=STOP_MARKET" + "&quantity=" + cnt + "&stopPrice=" + prc + "&timestamp=" + ts;
            json += "&signature=" + GenerateSignature(Secret, json);
            string url = ApiUrlFut + "/fapi/v1/order?" + json;
            string res = await SecretCodeRequest("", url, "POST");
            if (res.Length < 5) { ErrorString = "Краткая строка\n" + url; return ""; }
            if (res.Substring(0, 5) == "ERROR" || res.Contains("\"code\"")) { ErrorString = url + "\n" + res; return ""; }
            try
            {
                var result = JsonConvert.DeserializeObject<TradeResultFutures>(res);
                ErrorString = "";
                return result.ID.ToString();
            }
            catch
            {
                ErrorString = url + "\n" + res;
                return "";
            }
        }
        /// <summary>
        /// Futures version of CancelOrder, with the same "ok" / "0" / URL-and-body results.
        /// </summary>
        public static async Task<string> CancelOrderFutures(string symbol, long ordID)
        {
            string ts = await GenerateTimeStamp();
            string json = "symbol=" + symbol + "&orderId=" + ordID.ToString() + "&timestamp=" + ts;
            json += "&signature=" + GenerateSignature(Secret, json);
            string url = ApiUrlFut + "/fapi/v1/order?" + json;
            string res = await SecretCodeRequest("", url, "DELETE");
            if (res.Length < 5) { return "0"; }
            if (res.Substring(0, 5) == "ERROR" || res.Contains("\"code\"")) { return url + "\n" + res; }
            return "ok";
        }
        /// <summary>
        /// Best bid and ask for one futures symbol from a public call. Returns null on failure,
        /// with the reason in ErrorString.
        /// </summary>
        public static async Task<QuoteFutures> GetQuotesFutures(string symbol)
        {
            string json = "symbol=" + symbol;
            string url = ApiUrlFut + "/fapi/v1/ticker/bookTicker?" + json;
            string res = await OpenCodeRequest(json, url);
            ErrorString = url + "\n" + res;
            if (res.Length < 5) { ErrorString = url + "\n" + res; return null; }
            if (res.Substring(0, 5) == "ERROR" || res.Contains("\"code\"")) { ErrorString = url + "\n" + res; return null; }
            try
            {
                return JsonConvert.DeserializeObject<QuoteFutures>(res);
            }
            catch
            {
                ErrorString = "Ошибка десиреализации\n" + url + "\n" + res;
                return null;
            }
        }

        /// <summary>
        /// Futures version of GetHistory on /fapi/v1/userTrades. It writes historyCount, and
        /// ErrorString receives the URL and body in every case.
        /// </summary>
        public static async Task<List<HistOrdersFutures>> GetHistoryFutures(string symbol)
        {
            historyCount = -1;
            string ts = await GenerateTimeStamp();
            string json = "symbol=" + symbol + "&timestamp=" + ts;
            json += "&signature=" + GenerateSignature(Secret, json);
            string url = ApiUrlFut + "/fapi/v1/userTrades?" + json;
            string res = await SecretCodeRequest("", url, "GET");
            ErrorString = url + "\n" + res;
            if (res == "[]") { historyCount = 0; return null; }
            if (res.Length < 5) { historyCount = -1; return null; }
            if (res.Substring(0, 5) == "ERROR" || res.Contains("\"code\"")) { historyCount = -1; return null; }
            try
            {
                var result = JsonConvert.DeserializeObject<List<HistOrdersFutures>>(res);
                if (result.Count <= 0) { historyCount = -1; return null; }
                historyCount = result.Count;
                return result;
            }
            catch
            {
                historyCount = -1;
                return null;
            }
        }
        /// <summary>
        /// Reads the futures server time as a long, or -1 on failure. GenerateTimeStamp does not
        /// use this value.
        /// </summary>
        public static async Task<long> GetTimeFut()
        {
            string json = "";
            string url = ApiUrlFut + "/fapi/v1/time";
            string res = await OpenCodeRequest(json, url);
            if (res.Length < 5)
            {
                return -1;
            }
            if (res.Substring(0, 5) == "ERROR" || res.Contains("\"code\""))
            {
                return -1;
            }
            try
            {
                var result = JsonConvert.DeserializeObject<Time>(res);
                return result.ServerTime;
            }
            catch
            {
                return -1;
            }
        }
        /// <summary>
        /// Builds a symbol-to-mark-price map from the public premiumIndex list.
        /// </summary>
        public static async Task<Dictionary<string, double>> GetMarkPrices()
        {
            string json = "";
            string url = ApiUrlFut + "/fapi/v1/premiumIndex"+json;
            string res = await OpenCodeRequest(json, url);
            ErrorString = url + "\n" + res;
            if (res.Length < 5) { ErrorString = url + "\n" + res; return null; }
            if (res.Substring(0, 5) == "ERROR") { ErrorString = url + "\n" + res; return null; }
            try
            {
                var prices = JsonConvert.DeserializeObject<List<MarkPrice>>(res);
                // An empty list counts as failure. A repeated symbol makes Add throw, and the
                // catch returns null as well.
                if (prices == null || prices.Count<=0) return null;
                Dictionary<string, double> data = new Dictionary<string, double>();
                for (int i = 0; i < prices.Count; i++)
                {
                    data.Add(prices[i].symbol, prices[i].Price);
                }
                return data;
            }
            catch
            {
                ErrorString = "Ошибка десиреализации\n" + url + "\n" + res;
                return null;
            }
        }
        //----------------------------------------------------
        public class Connect
        {
            /// <summary>
            /// Read as a double, which TestConnection turns back into text. Time below reads the
            /// same field as a long.
            /// </summary>
            [JsonProperty("serverTime")]
            public Double ServerTime { get; set; }
        }
        public class Time
        {
            [JsonProperty("serverTime")]
            public long ServerTime { get; set; }
        }
        public class Symbols
        {
            [JsonProperty("symbol")]
            public string Symbol { get; set; }
            [JsonProperty("price")]
            public double Price { get; set; }
        }
        public class Quotes
        {
            [JsonProperty("symbol")]
            public string Symbol { get; set; }
            /// <summary>
            /// Nullable, so a missing or null value in the ticker stays null instead of becoming 0.
            /// </summary>
            [JsonProperty("bidPrice")]
            public Nullable<double> BidPrice { get; set; }
            [JsonProperty("askPrice")]
            public Nullable<double> AskPrice { get; set; }
            [JsonProperty("bidQty")]
            public Nullable<double> BidVolume { get; set; }
            [JsonProperty("askQty")]
            public Nullable<double> AskVolume { get; set; }
        }
        public class Info
        {
            [JsonProperty("timezone")]
            public string TZ { get; set; }
            [JsonProperty("symbols")]
            public List<SymbolDetails> Symbols { get; set; }
        }
        /// <summary>
        /// Also the element type of Info.Symbols, which is why GetSymbolDetails can copy the
        /// deserialized items field by field.
        /// </summary>
        public class SymbolDetails
        {
            [JsonProperty("symbol")]
            public string Symbol { get; set; }
            [JsonProperty("quoteAsset")]
            public string Depo { get; set; }
            [JsonProperty("baseAsset")]
            public string Base { get; set; }
        }
        public class Balances
        {
            [JsonProperty("asset")]
            public string Symbol { get; set; }
            [JsonProperty("free")]
            public double Free { get; set; }
            [JsonProperty("locked")]
            public double Locked { get; set; }
        }
        public class AccountInfo
        {
            [JsonProperty("makerCommission")]
            public double Maker { get; set; }
            [JsonProperty("takerCommission")]
            public double Taker { get; set; }
            [JsonProperty("balances")]
            public List<Balances> Balance { get; set; }
        }
        /// <summary>
        /// Symbol record with its filter list, read through InfoX by both rule loaders.
        /// </summary>
        public class SymbolDetailsX
        {
            [JsonProperty("symbol")]
            public string Symbol { get; set; }
            [JsonProperty("quoteAsset")]
            public string Depo { get; set; }
            [JsonProperty("baseAsset")]
            public string Base { get; set; }
            [JsonProperty("baseAssetPrecision")]
            public int BasePrecision { get; set; }
            [JsonProperty("filters")]
            public List<Filter> Filter { get; set; }
        }
        /// <summary>
        /// One type holds the fields of every filter kind. Fields that a given filterType lacks
        /// stay at 0, so read each field only for the filter type that carries it, as the loaders
        /// do.
        /// </summary>
        public class Filter
        {
            [JsonProperty("filterType")]
            public string Type { get; set; }
            [JsonProperty("stepSize")]
            public double Step { get; set; }
            [JsonProperty("tickSize")]
            public double Tick { get; set; }
            [JsonProperty("minQty")]
            public double Min { get; set; }
            [JsonProperty("minNotional")]
            public double MinNotional { get; set; }
            [JsonProperty("multiplierUp")]
            public double MultiplierUp { get; set; }
            [JsonProperty("multiplierDown")]
            public double MultiplierDown { get; set; }
        }
        public class InfoX
        {
            [JsonProperty("timezone")]
            public string TZ { get; set; }
            [JsonProperty("symbols")]
            public List<SymbolDetailsX> Symbols { get; set; }
        }
        public class TradeResult
        {
            [JsonProperty("symbol")]
            public string Symbol { get; set; }
            [JsonProperty("clientOrderId")]
            public string ClientID { get; set; }
            [JsonProperty("orderId")]
            public long ID { get; set; }
            [JsonProperty("transactTime")]
            public long Time { get; set; }
            [JsonProperty("price")]
            public double Price { get; set; }
            [JsonProperty("executedQty")]
            public double Quantity { get; set; }
        }
        public class TradeResultFutures
        {
            [JsonProperty("symbol")]
            public string Symbol { get; set; }
            [JsonProperty("clientOrderId")]
            public string ClientID { get; set; }
            [JsonProperty("orderId")]
            public long ID { get; set; }
            [JsonProperty("updateTime")]
            public long Time { get; set; }
            [JsonProperty("price")]
            public double Price { get; set; }
            [JsonProperty("executedQty")]
            public double Quantity { get; set; }
        }
        /// <summary>
        /// Raw depth reply. Each bid or ask is an array whose first two numbers GetLevel2Data reads
        /// as rate and quantity.
        /// </summary>
        public class LevelII
        {
            [JsonProperty("lastUpdateId")]
            public long Update { get; set; }
            [JsonProperty("bids")]
            public List<double[]> Bids { get; set; }
            [JsonProperty("asks")]
            public List<double[]> Asks { get; set; }
        }
        /// <summary>
        /// Plain price level built by GetLevel2Data; it is never deserialized directly.
        /// </summary>
        public class Quote
        {
            public double Rate { get; set; }
            public double Quantity { get; set; }
        }
        public class Depth
        {
            public List<Quote> Bids { get; set; }
            public List<Quote> Asks { get; set; }
        }
        public class Wallet
        {
            [JsonProperty("address")]
            public string Address { get; set; }
            [JsonProperty("success")]
            public bool Success { get; set; }
            [JsonProperty("addressTag")]
            public string Tag { get; set; }
            [JsonProperty("asset")]
            public string Asset { get; set; }
        }
        public class OpenOrders
        {
            [JsonProperty("symbol")]
            public string Symbol { get; set; }
            [JsonProperty("clientOrderId")]
            public string ClientID { get; set; }
            [JsonProperty("price")]
            public double Price { get; set; }
            [JsonProperty("stopPrice")]
            public double StopPrice { get; set; }
            [JsonProperty("orderId")]
            public long ID { get; set; }
            [JsonProperty("origQty")]
            public double Quantity { get; set; }
            [JsonProperty("type")]
            public string Type { get; set; }
            [JsonProperty("side")]
            public string Side { get; set; }

        }
        public class ListenKey
        {
            [JsonProperty("listenKey")]
            public string listenKey { get; set; }
        }
        /// <summary>
        /// orderId is held as a string here, while OpenOrders keeps it as a long. Json.NET converts
        /// the numeric token to text.
        /// </summary>
        public class HistOrders
        {
            [JsonProperty("orderId")]
            public string ID { get; set; }
            [JsonProperty("price")]
            public double Price { get; set; }
            [JsonProperty("qty")]
            public double Quantity { get; set; }
            [JsonProperty("time")]
            public long Time { get; set; }
            [JsonProperty("isBuyer")]
            public bool isBuyer { get; set; }
        }
        public class MaxBorrow
        {
            [JsonProperty("amount")]
            public double Amount { get; set; }
        }
        public class UserAssets
        {
            [JsonProperty("asset")]
            public string Asset { get; set; }
            [JsonProperty("borrowed")]
            public double Borrowed { get; set; }
            [JsonProperty("free")]
            public double Free { get; set; }
            [JsonProperty("interest")]
            public double Interest { get; set; }
            [JsonProperty("locked")]
            public double Locked { get; set; }
            [JsonProperty("netAsset")]
            public double NetAsset { get; set; }
        }
        public class AccountDetails
        {
            [JsonProperty("marginLevel")]
            public double MarginLevel { get; set; }
            [JsonProperty("totalAssetOfBtc")]
            public double TotalAssetOfBtc { get; set; }
            [JsonProperty("userAssets")]
            public List<UserAssets> Assets { get; set; }
        }
        public class Loan
        {
            [JsonProperty("tranId")]
            public long TranId { get; set; }
        }
        public class BalancesFutures
        {
            [JsonProperty("asset")]
            public string Symbol { get; set; }
            [JsonProperty("walletBalance")]
            public double WalletBalance { get; set; }
        }
        public class AccountInfoFutures
        {
            [JsonProperty("totalMarginBalance")]
            public double TotalMarginBalance { get; set; }
            [JsonProperty("totalOpenOrderInitialMargin")]
            public double TotalOpenOrderInitialMargin { get; set; }
            [JsonProperty("totalPositionInitialMargin")]
            public double TotalPositionInitialMargin { get; set; }
            [JsonProperty("totalUnrealizedProfit")]
            public double TotalUnrealizedProfit { get; set; }
            [JsonProperty("assets")]
            public List<BalancesFutures> Balance { get; set; }
        }
        /// <summary>
        /// Subset of a positionRisk entry, as read by GetOpenPosFutures.
        /// </summary>
        public class Positions
        {
            [JsonProperty("entryPrice")]
            public double Price { get; set; }
            [JsonProperty("markPrice")]
            public double MarkPrice { get; set; }
            [JsonProperty("positionAmt")]
            public double Amount { get; set; }
            [JsonProperty("unRealizedProfit")]
            public double UnrealizedProfit { get; set; }
            [JsonProperty("symbol")]
            public string Symbol { get; set; }
        }
        public class Leverage
        {
            [JsonProperty("accountId")]
            public long AccountID { get; set; }
            [JsonProperty("leverage")]
            public int Lever { get; set; }
            [JsonProperty("symbol")]
            public string Symbol { get; set; }
        }
        /// <summary>
        /// Non-nullable, unlike Quotes, so a missing price reads as 0.
        /// </summary>
        public class QuoteFutures
        {
            [JsonProperty("bidPrice")]
            public double Bid { get; set; }
            [JsonProperty("askPrice")]
            public double Ask { get; set; }
            [JsonProperty("bidQty")]
            public double BidQty { get; set; }
            [JsonProperty("askQty")]
            public double AskQty { get; set; }
            [JsonProperty("symbol")]
            public string Symbol { get; set; }
        }
        public class HistOrdersFutures
        {
            [JsonProperty("orderId")]
            public string ID { get; set; }
            [JsonProperty("price")]
            public double Price { get; set; }
            [JsonProperty("qty")]
            public double Quantity { get; set; }
            [JsonProperty("time")]
            public long Time { get; set; }
            /// <summary>
            /// Mapped from "buyer" here, while the spot HistOrders reads "isBuyer".
            /// </summary>
            [JsonProperty("buyer")]
            public bool isBuyer { get; set; }
        }
        public class MarkPrice
        {
            [JsonProperty("symbol")]
            public string symbol { get; set; }
            [JsonProperty("markPrice")]
            public double Price { get; set; }
        }
    }
}
