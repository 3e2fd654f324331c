/*
 * Checks a licence against a remote HTTP endpoint, reads a time value from the server, and wraps a
 * fixed-password Rijndael CBC cipher for strings. isAuthorized builds a query string and passes it
 * to OpenCodeRequest, which POSTs the request and returns either the response body or a string
 * beginning with "ERROR:"; isAuthorized then compares that body with the wallet. Decrypt and
 * Encrypt form a matched pair with the same key-derivation defaults: Decrypt turns UTF-8 text into
 * Base64 ciphertext, and Encrypt turns that Base64 back into text. GetTrueTime reads Unix seconds
 * from the server and falls back to the local clock on any failure.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Net.Cache;

namespace MultiStrategy
{
    public class Security
    {
        /// <summary>
        /// isAuthorized appends the "?login=..." query straight onto this value.
        /// </summary>
        private static string url = "http://license.example/auth.php";
        /// <summary>
        /// Returns true only when the server body equals the wallet string exactly. In every other
        /// case, including transport errors, message receives either that body or the "ERROR:" text
        /// from OpenCodeRequest. The licence number is sent as login, the bot name as pass and the
        /// wallet as code.
        /// </summary>
        public static bool isAuthorized(string licence_number, string botname, string wallet, out string message)
        {
            // This message is overwritten on failure and left as is on success, so it carries
            // meaning only when the result is false.
            message = "Start error";

            string wall = wallet;
            // The JSON payload is empty, so all data travels in the query string. The values are
            // inserted as given, without URL encoding.
            string result = OpenCodeRequest("", url + "?login=" + licence_number + "&pass=" + botname + "&code=" + wall);

            // String == is an ordinal, case-sensitive comparison, so any extra character in the
            // reply, such as a trailing newline, makes it false.
            if (wall == result) return true; else
            {
                message = result;
                return false;
            }

        }

        

        /// <summary>
        /// POSTs json, encoded as ASCII, to url with caching disabled and returns the response
        /// body. On an HTTP error status it returns "ERROR: " followed by the numeric status, the
        /// named status and the error body. Other WebException kinds leave the initial "ERROR: null
        /// string" value. Exceptions raised before the try, such as from WebRequest.Create on a
        /// malformed URL, reach the caller.
        /// </summary>
        static private string OpenCodeRequest(string json, string url)
        {
            string result = "ERROR: null string";
                byte[] byteArray = Encoding.ASCII.GetBytes(json);
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                webRequest.Method = "POST";
                webRequest.ContentType = "application/json";
                // ContentLength has to be set before GetRequestStream is called. With the empty
                // payload it is 0, and nothing is written.
                webRequest.ContentLength = byteArray.Length;
                // NoCacheNoStore stops a licence answer from being served from a local cache.
                webRequest.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                try
                {
                using (Stream postStream = webRequest.GetRequestStream())
                {
                    postStream.Write(byteArray, 0, byteArray.Length);
                    postStream.Close();
                }


                using (HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse())
                    {
                        StreamReader readStream = new StreamReader(response.GetResponseStream());

                        StringBuilder response_JSON = new StringBuilder();
                        response_JSON.Append(readStream.ReadToEnd());
                        result = response_JSON.ToString();
                        response.Close();


                    }
                }
                catch (WebException ex)
                {
                   // Failed request
                    var statusCode = ex.Status;

                    // Only ProtocolError comes with a server Response. Statuses such as timeouts
                    // or name-resolution failures have none, so ex.Response is read only in this
                    // branch.
                    if( statusCode == WebExceptionStatus.ProtocolError) {
                        StreamReader readStream = new StreamReader(ex.Response.GetResponseStream());

                        StringBuilder response_JSON = new StringBuilder();
                        response_JSON.Append(readStream.ReadToEnd());
                        result = response_JSON.ToString();

                        HttpWebResponse r = (HttpWebResponse)ex.Response;

                        // For example, a 403 reply with body "denied" yields "ERROR: ... 403 -
                        // Forbidden - denied", which isAuthorized passes on as its message.
                        return "ERROR: Статусный код ошибки: " + ((int)r.StatusCode).ToString() + " - " + r.StatusCode.ToString() + " - " + result.ToString();
                    }
                    
                }

               
            


            return result;
        }


        #region CRYPTO
        /// <summary> 
        /// Шифрование 
        /// </summary> 
        /// <param name="ishText">Строка, которую необходимо зашифровать.</param> 
        /// <param name="sol">Соль.</param> 
        /// <param name="cryptographicAlgorithm">Алгоритм шифрования.</param> 
        /// <param name="passIter">Количество итераций.</param> 
        /// <param name="initVec">Вектор инициализации.</param> 
        /// <param name="keySize">Размер ключа.</param> 

        public static string Decrypt(string ishText, string sol = "SALT_PLACEHOLDER",
            string cryptographicAlgorithm = "SHA1", int passIter = 2, string initVec = "IV_PLACEHOLDER16", int keySize = 256)
        {
            // Turns plain text into ciphertext. ishText is UTF-8 encoded, run through a Rijndael
            // encryptor in CBC mode and returned as Base64. Encrypt reverses this only when it is
            // called with the same sol, cryptographicAlgorithm, passIter, initVec and keySize.
            try
            {
                string password = "ENCRYPTION_PASSWORD_PLACEHOLDER";
                // Null or empty input returns an empty string, the same value that the catch block
                // returns, so the result alone cannot tell the two cases apart.
                if (string.IsNullOrEmpty(ishText))
                    return "";

                // RijndaelManaged keeps its default 128-bit block, so the IV must be exactly 16
                // bytes. An initVec of any other length throws inside CreateEncryptor and ends in
                // the catch block.
                byte[] initVecBytes = Encoding.ASCII.GetBytes(initVec);
                byte[] saltValueBytes = Encoding.ASCII.GetBytes(sol);
                byte[] ciphertextBytes = Encoding.UTF8.GetBytes(ishText);
                PasswordDeriveBytes password1 = new PasswordDeriveBytes(password, saltValueBytes, cryptographicAlgorithm, passIter);
                // PasswordDeriveBytes stretches the fixed password with the salt, hash name and
                // iteration count. keySize/8 converts bits to bytes, so the default 256 requests
                // 32 bytes and selects a 256-bit key.
                byte[] keyBytes = password1.GetBytes(keySize / 8);
                RijndaelManaged symmetricKey = new RijndaelManaged();

                symmetricKey.Mode = CipherMode.CBC;
                byte[] cipherTextBytes = null;

                using (ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVecBytes))
                {
                    using (MemoryStream memStream = new MemoryStream())
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memStream, encryptor, CryptoStreamMode.Write))
                        {
                            cryptoStream.Write(ciphertextBytes, 0, ciphertextBytes.Length);
                            // FlushFinalBlock writes the PKCS7 padding, so the array has to be
                            // taken after it. A 5-byte input gives 16 bytes of ciphertext, and a
                            // 16-byte input gives 32.
                            cryptoStream.FlushFinalBlock();

                            cipherTextBytes = memStream.ToArray();

                            memStream.Close();
                            cryptoStream.Close();
                        }
                    }
                }

                // Clear releases the key material held by the algorithm object.
                symmetricKey.Clear();

                return Convert.ToBase64String(cipherTextBytes);
            }
            catch (Exception ex)
            {
                // Failures are reported in a modal dialog and not rethrown, and the method then
                // returns an empty string.
                MessageBox.Show(ex.Source + "\n" + ex.Message, "Ошибка шифрования");
            }
            return "";
        }

        /// <summary> 
        /// Расшифровка 
        /// </summary> 
        /// <param name="ciphText">Строка в Base64, которую необходимо расшифровать.</param> 
        /// <param name="sol">Соль.</param> 
        /// <param name="cryptographicAlgorithm">Алгоритм шифрования.</param> 
        /// <param name="passIter">Количество итераций.</param> 
        /// <param name="initVec">Вектор инициализации.</param> 
        /// <param name="keySize">Размер ключа.</param> 

        public static string Encrypt(string ciphText, string sol = "SALT_PLACEHOLDER",
            string cryptographicAlgorithm = "SHA1", int passIter = 2, string initVec = "IV_PLACEHOLDER16", int keySize = 256)
        {
            // Reverses Decrypt. It decodes the Base64, decrypts with the key and IV derived
            // exactly as Decrypt derives them, strips the padding and returns the UTF-8 text.
            try
            {
                string password = "ENCRYPTION_PASSWORD_PLACEHOLDER";
                if (string.IsNullOrEmpty(ciphText))
                    return "";
                byte[] initVecBytes = Encoding.ASCII.GetBytes(initVec);
                byte[] saltValueBytes = Encoding.ASCII.GetBytes(sol);
                // Input that is not valid Base64 throws FormatException here, and the catch block
                // below handles it like any other decryption error.
                byte[] ciphertextBytes = Convert.FromBase64String(ciphText);
                PasswordDeriveBytes password1 = new PasswordDeriveBytes(password, saltValueBytes, cryptographicAlgorithm, passIter);
                byte[] keyBytes = password1.GetBytes(keySize / 8);
                RijndaelManaged symmetricKey = new RijndaelManaged();

                symmetricKey.Mode = CipherMode.CBC;
                // Padded plaintext is never longer than its ciphertext, so a buffer of the
                // ciphertext's length is large enough. decryptedByteCount records how much of the
                // buffer is real text.
                byte[] plainTextBytes = new byte[ciphertextBytes.Length];
                int decryptedByteCount = 0;

                using (ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVecBytes))
                {
                    using (MemoryStream memStream = new MemoryStream(ciphertextBytes))
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memStream, decryptor, CryptoStreamMode.Read))
                        {
                            decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
                            memStream.Close();
                            cryptoStream.Close();
                        }
                    }
                }

                symmetricKey.Clear();


                // Only the first decryptedByteCount bytes are decoded, so the unused zero tail of
                // the buffer never becomes NUL characters in the string.
                return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Source + "\n" + ex.Message, "Ошибка шифрования");

            }
            return "";

        }
        #endregion

        /// <summary>
        /// Returns the server time, read as whole Unix seconds and added to the Unix epoch; the
        /// resulting DateTime has Kind Unspecified. Any exception, including a non-numeric body,
        /// returns the local DateTime.Now instead, so the caller always receives a value.
        /// </summary>
        public static DateTime GetTrueTime()
        {
            DateTime dt = DateTime.MinValue;
            try
            {
                

                //Создаем запрос на сервер, указывая его имя
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://license.example/time.php");
                request.Method = "GET";
                //заполняем заголовки (тут вроде можно было "попроще" ;)
                request.Accept = "text/html, application/xhtml+xml, */*";
                request.UserAgent = "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.1; Trident/6.0)";
                request.ContentType = "application/x-www-form-urlencoded";
                request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);

                //выполняем запрос и читаем ответ
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                // GetResponse already throws for error statuses, so this check only filters out
                // success codes other than 200. Those leave dt at DateTime.MinValue.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    //пишем в строку ответ сервера
                    StreamReader readStream = new StreamReader(response.GetResponseStream());
                    string response_JSON = readStream.ReadToEnd();
                    // Seconds become milliseconds, so a body of 90 gives 90000, which is 90
                    // seconds past the epoch. Convert.ToInt64 rejects decimals and any surrounding
                    // text other than whitespace, and such a body falls to the catch.
                    Double t = Convert.ToInt64(response_JSON) * 1000;
                   dt = new DateTime(1970, 1, 1).AddMilliseconds(t);
                }
            } catch {

                return DateTime.Now;
            }

            return dt;
        }

    }
}
