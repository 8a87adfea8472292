/*
 * Collects static string helpers: regex checks for phone numbers and email addresses, several
 * symmetric ciphers keyed by fixed constants (DES in the default CBC mode with base64 output, DES
 * in ECB mode with hex output, AES in ECB mode, and AES-GCM through BouncyCastle), RSA encryption
 * under an embedded public key, a letter-shift cipher and a date string. RSAEncrypt turns the
 * embedded key into .NET XML form on first use and caches it in xmlPublicKey; the other methods
 * share no state and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace AppStore.Utils
{
    internal class Strings
    {
        /// <summary>
        /// Both encode to 8 ASCII bytes, the key and IV length DES needs, for Encode and Decode;
        /// changing either stops Decode from reading data encoded before.
        /// </summary>
        private const string KEY_64 = "DES_KEY_";
        private const string IV_64 = "DES_IV__";
        /// <summary>
        /// Sixteen characters give a 16-byte AES-128 key for the ECB methods; the GCM methods
        /// default to KEY + KEY, 32 bytes, which selects AES-256.
        /// </summary>
        private const string KEY = "AES_KEY_16_CHARS";
        /// <summary>
        /// IV_64_1 has only 7 characters; Encodex appends its sign argument to it to form the IV.
        /// </summary>
        private const string KEY_64_1 = "DESKEY_2";
        private const string IV_64_1 = "DESIV_2";


        /// <summary>
        /// Matches exactly 11 digits where the first is 1 and the second is 3 to 9.
        /// </summary>
        private static readonly Regex _phoneNumberRegex = new Regex(@"^1[3-9]\d{9}$", RegexOptions.Compiled);
        /// <summary>
        /// Filled by RSAEncrypt on first use and reused afterwards; RSAKey's out parameter of the
        /// same name hides this field and never sets it.
        /// </summary>
        private static string xmlPublicKey;
        private static readonly System.Text.RegularExpressions.Regex _emailAddressRegex = new Regex(@"^[A-Za-z0-9._%+-]+@[A-Za-z0-9.-]+\.[A-Za-z]{2,}$", RegexOptions.Compiled);

        private const int KEY_BIT_SIZE = 256;
        private const int MAC_BIT_SIZE = 128;
        private const int NONCE_BIT_SIZE = 128;
        /// <summary>
        /// Base64 of the DER-encoded RSA public key that ConvertToXmlPublicJavaKey parses.
        /// </summary>
        private static readonly string dddd = "MIIBojANBgkqhkiG9w0BAQEFAAOCAY8AMIIBigKCAYEAk7TLK9kSNHY" +
       "/H2r6d061vUf+sQoCkR40iM0YoHZw47XcaFmd0qPyodp4Li9" +
       "RZDxEJLw/Wqh90m9SXYIya0izQt71ZH2xvafPoXq3TAXY8Jx" +
       "Kjbz0dZbaNVsxO8/+Y+NyWqIUu4LivW7RmfhYpZTPqLTC3hi" +
       "5Fh1iKfaq713rFCF8IRC9tTht1FaRkg9uEhHV9B9wy49qTbf" +
       "cg8iZL8ISggwUkqDRtq0Gjv6t3Y/7d/MhFtdjy2BPmZNng9Ke" +
       "J9sLWo++93XrTK4BsxbeSY4aV3pxg9etTaWjCLosmT1o7omoX" +
       "7X7sqg/mRegLMPuOr9+wTqhm7t6hVcDz6kyOg//21Y7AztsLK" +
       "Niw8QoMDBs4FOz4d7tPDfxTg+TU2zOUWpLbdveq9KTM1FFlIZ" +
       "NC7mpmZ4w9mF7IOnB3Wx5qtzy7e8M2cBfVNjg6Uzi0Y1" +
       "/0RrqdVMVU8tRQOt3TpL+rdMbYxulUF0NkzC3ZUlFPU3w8VTB" +
       "Q6VoIsmD4OsPMIuwQrVdAgMBAAE=";
          
        public static bool ValidatePhoneNumber(string phoneNumber)
        {
            // Null, empty and whitespace-only input return false here, since Regex.IsMatch would
            // throw on null.
            if (string.IsNullOrWhiteSpace(phoneNumber))
            {
                return false;
            }

            return _phoneNumberRegex.IsMatch(phoneNumber);
        }

        public static bool ValidateEmailAddress(string emailAddress)
        {
            if (string.IsNullOrWhiteSpace(emailAddress))
            {
                return false;
            }

            return _emailAddressRegex.IsMatch(emailAddress);
        }




        /// <summary>
        /// Reverses Encode: base64-decodes, decrypts with the same DES key and IV, and reads the
        /// text back; bad base64, a wrong key or broken padding all end in the catch and return
        /// null instead of throwing.
        /// </summary>
        public static string Decode(string data)
        {
            byte[] key = Encoding.ASCII.GetBytes(KEY_64);
            byte[] iv = Encoding.ASCII.GetBytes(IV_64);

            try
            {
                byte[] byEnc = Convert.FromBase64String(data);
                DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
                return new StreamReader(
                    new CryptoStream(new MemoryStream(byEnc),
                    cryptoProvider.CreateDecryptor(key, iv), CryptoStreamMode.Read)).ReadToEnd();
            }
            catch (Exception) {
                return null;
            }
        }

        /// <summary>
        /// Writes the text through a DES encrypting stream (CBC mode and PKCS7 padding by the
        /// provider's defaults) into memory and returns the result as base64; Decode reverses it.
        /// </summary>
        public static string Encode(string data)
        {
            byte[] key = Encoding.ASCII.GetBytes(KEY_64);
            byte[] iv = Encoding.ASCII.GetBytes(IV_64);

            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
            MemoryStream ms = new MemoryStream();
            CryptoStream cst = new CryptoStream(ms, cryptoProvider.CreateEncryptor(key, iv), CryptoStreamMode.Write);
            StreamWriter sw = new StreamWriter(cst);
            
            sw.Write(data);
            // The writer must be flushed before FlushFinalBlock so all text reaches the cipher
            // before the last padded block is written; after FlushFinalBlock no more data can be
            // added.
            sw.Flush();
            cst.FlushFinalBlock();
            sw.Flush();
            // GetBuffer may be longer than the written data, so only ms.Length bytes are encoded;
            // an 11-byte UTF-8 input pads to 16 bytes and gives 24 base64 characters.
            return Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length);
        }


        /// <summary>
        /// DES/ECB/PKCS7 加密
        /// </summary>
        /// <param name="data"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string DES_Encode(string data, string key)
        {
            // keyBytes holds the UTF-8 plaintext from data, and keyIV holds the key.
            byte[] keyBytes = Encoding.UTF8.GetBytes(data);
            // Only the first 8 characters of key are used; DES needs exactly 8 key bytes, so the
            // key must encode to 8 UTF-8 bytes or the Key setter throws.
            byte[] keyIV = Encoding.UTF8.GetBytes(key.Length > 8 ? key.Substring(0, 8) : key);

            using (DES provider = DES.Create())
            {
                provider.Key = keyIV;           // 设置key
                provider.Mode = CipherMode.ECB; // 设置 ECB 模式
                provider.Padding = PaddingMode.PKCS7; // 设置 PKCS#7 填充（.NET中为PKCS7）

                using (ICryptoTransform transform = provider.CreateEncryptor())
                {
                    var data_ = transform.TransformFinalBlock(keyBytes, 0, keyBytes.Length);
                    // Output is lowercase hex with the dashes removed, so bytes AB 01 give "ab01";
                    // ECB with PKCS7 means the same data and key always give the same text.
                    return BitConverter.ToString(data_).Replace("-", "").ToLower();
                }
            }
        }

        /// <summary>
        /// Works like Encode but with KEY_64_1 as the key and IV_64_1 plus sign as the IV, so the
        /// same text gives different output for each sign value.
        /// </summary>
        public static string Encodex(string data, string sign)
        {
            byte[] key = Encoding.ASCII.GetBytes(KEY_64_1);
            byte[] iv = Encoding.ASCII.GetBytes(IV_64_1+sign);

            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
            MemoryStream ms = new MemoryStream();
            CryptoStream cst = new CryptoStream(ms, cryptoProvider.CreateEncryptor(key, iv), CryptoStreamMode.Write);
            StreamWriter sw = new StreamWriter(cst);

            sw.Write(data);
            sw.Flush();
            cst.FlushFinalBlock();
            sw.Flush();
            return Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length);
        }

        public static string ByteToHexStr(byte[] bytes)
        {
            // Uppercase, two digits per byte: bytes AB 01 give "AB01"; null gives an empty string.
            string returnStr = "";
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    returnStr += bytes[i].ToString("X2");
                }
            }
            return returnStr;
        }



        /// <summary>
        /// AES 加密(字符串)
        /// </summary>
        /// <param name="encrypteStr">要加密的字符串</param>
        /// <returns>加密后的字符串</returns>
        public static string AESEncryptedString(string encrypteStr)
        {
            // Encrypts the UTF-8 bytes with AES-128 in ECB mode with PKCS7 padding under KEY and
            // returns base64; a 5-byte input pads to one 16-byte block, which is 24 base64
            // characters.
            byte[] encrypteData = Encoding.UTF8.GetBytes(encrypteStr);//将要加密的字符串转换成byte[]
            byte[] key = new byte[16];//密钥初始化
            // PadRight makes the key text at least 16 characters, so copying exactly 16 bytes
            // cannot run short; any extra bytes are dropped.
            Array.Copy(Encoding.UTF8.GetBytes(KEY.PadRight(key.Length)), key, key.Length);//将我们设置的密钥赋值进去

            var msEncrypt = new MemoryStream();
            var aesProvider = Rijndael.Create();
            aesProvider.Mode = CipherMode.ECB;//加密模式
            aesProvider.Padding = PaddingMode.PKCS7;//填充模式
            // Setting KeySize clears the key, so Key must be assigned after it, as here.
            aesProvider.KeySize = 128;
            aesProvider.Key = key; //秘钥
            var csEncrypt = new CryptoStream(msEncrypt, aesProvider.CreateEncryptor(), CryptoStreamMode.Write);
            csEncrypt.Write(encrypteData, 0, encrypteData.Length);
            csEncrypt.FlushFinalBlock();
            aesProvider.Clear();
            return Convert.ToBase64String(msEncrypt.ToArray());//加密后的数据装换为base64编码字符串
        }

        /// <summary>
        /// AES 解密(字符串)
        /// </summary>
        /// <param name="decryptedStr">要解密的字符串</param>
        /// <returns>解密后的字符串</returns>
        public static string AESDecryptedString(string decryptedStr)
        {
            // Malformed base64 throws FormatException, and a wrong key or bad padding throws from
            // FlushFinalBlock; neither is caught here.
            byte[] decryptedData = Convert.FromBase64String(decryptedStr);//将要解密的base64编码的字符串转换成byte[]
            byte[] key = new byte[16];//密钥初始化
            Array.Copy(Encoding.UTF8.GetBytes(KEY.PadRight(key.Length)), key, key.Length);//将我们设置的密钥赋值进去
                                                                                          
            var aesProvider = Rijndael.Create();
            aesProvider.Mode = CipherMode.ECB;//加密模式
            aesProvider.Padding = PaddingMode.PKCS7;//填充模式
            aesProvider.KeySize = 128;
            aesProvider.Key = key; //秘钥

            // Decrypts by writing the ciphertext through a decrypting stream into memory; the
            // array is read before the streams are disposed.
            using (var msEncrypt = new MemoryStream())
            {
                using (var csEncrypt = new CryptoStream(msEncrypt, aesProvider.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    csEncrypt.Write(decryptedData, 0, decryptedData.Length);
                    csEncrypt.FlushFinalBlock();
                    aesProvider.Clear();
                    return Encoding.UTF8.GetString(msEncrypt.ToArray());//解密后的数据装换为UTF8编码的字符串
                }
            }
        }

        /// <summary>
        /// 获取私钥和公钥的XML字符
        /// </summary>
        /// <param name="xmlKeys">私钥XML</param>
        /// <param name="xmlPublicKey">公钥XML</param>
        public static void RSAKey(out string xmlKeys, out string xmlPublicKey)
        {
            // Each call generates a fresh RSA key pair and returns it as .NET XML: the private
            // form with all key parts and the public form with modulus and exponent only.
            try
            {
                System.Security.Cryptography.RSACryptoServiceProvider rsaProvider = new System.Security.Cryptography.RSACryptoServiceProvider();
                xmlKeys = rsaProvider.ToXmlString(true);
                xmlPublicKey = rsaProvider.ToXmlString(false);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Parses dddd as a public key with BouncyCastle and rewrites it as the RSAKeyValue XML
        /// that RSACryptoServiceProvider.FromXmlString reads; ToByteArrayUnsigned drops the sign
        /// byte a big integer may carry, which the XML form does not expect.
        /// </summary>
        public static string ConvertToXmlPublicJavaKey()
        {
            Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters publicRsaParam = (Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters)Org.BouncyCastle.Security.PublicKeyFactory.CreateKey(Convert.FromBase64String(dddd));
            return $"<RSAKeyValue><Modulus>{Convert.ToBase64String(publicRsaParam.Modulus.ToByteArrayUnsigned())}</Modulus><Exponent>{Convert.ToBase64String(publicRsaParam.Exponent.ToByteArrayUnsigned())}</Exponent></RSAKeyValue>";
        }
        /// <summary>
        /// RSA加密
        /// </summary>
        /// <param name="encryptString">待加密的字符串</param>
        /// <returns></returns>
        public static string RSAEncrypt(string encryptString)
        {
            try
            {
                // The XML key is built once and cached in xmlPublicKey for later calls.
                if (string.IsNullOrEmpty(xmlPublicKey)) {
                    xmlPublicKey = ConvertToXmlPublicJavaKey();
                }
                byte[] PlainTextBArray;
                byte[] CypherTextBArray;
                string Result = "";
                System.Security.Cryptography.RSACryptoServiceProvider rsaProvider = new System.Security.Cryptography.RSACryptoServiceProvider();
                rsaProvider.FromXmlString(xmlPublicKey);

                PlainTextBArray = (new System.Text.UTF8Encoding()).GetBytes(encryptString);
                // Uses PKCS#1 v1.5 padding, since false selects it over OAEP; input of up to 373
                // bytes is encrypted as a single block.
                if (PlainTextBArray.Length <= 373) {
                        CypherTextBArray = rsaProvider.Encrypt(PlainTextBArray, false);
                        Result = Convert.ToBase64String(CypherTextBArray);
                    return Result;
                        }
                else
                {
                    // Longer input is cut into pieces of at most 373 bytes, each encrypted on its
                    // own and its base64 appended with no separator: 800 bytes give pieces of 373,
                    // 373 and 54. Every RSA ciphertext is as long as the modulus, so every piece
                    // encodes to the same number of characters.
                    int eachCount = 0;
                    while (true)
                    {
                        //计算出剩余长度
                        int rest = PlainTextBArray.Length-eachCount;
                        //分段RSA加密,每段长度不超过373
                        int length = rest <= 373 ? rest : 373;
                        byte[] temp = new byte[length];
                        for (int x = 0; x < length; x++)
                        {
                            temp[x] = PlainTextBArray[x + eachCount];
                        }
                       CypherTextBArray = rsaProvider.Encrypt(temp, false);
                       Result += Convert.ToBase64String(CypherTextBArray);
                        // Stops once this piece has reached the end of the input; otherwise
                        // eachCount moves on by the piece length.
                        if (PlainTextBArray.Length - eachCount - length <= 0)
                        {
                            break;
                        }

                        eachCount += length;
                    }
                    return Result;
                }

            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as the string "ERROR" instead of being
                // thrown, so callers must check for that value.
                Files.Log(ex.Message);
                return "ERROR";
            }
        }

        /// <summary>
        /// RSA解密
        /// </summary>
        /// <param name="xmlPrivateKey">私钥(XML格式)</param>
        /// <param name="decryptString">待解密的字符串</param>
        /// <returns></returns>
        public static string RSADecrypt(string xmlPrivateKey, string decryptString)
        {
            // Decrypts one PKCS#1 v1.5 block with the given private XML key and decodes the bytes
            // as UTF-16 little-endian, so the plaintext must be UTF-16 text that fits in a single
            // block; exceptions are rethrown.
            try
            {
                System.Security.Cryptography.RSACryptoServiceProvider rsaProvider = new System.Security.Cryptography.RSACryptoServiceProvider();
                rsaProvider.FromXmlString(xmlPrivateKey);

                byte[] PlainTextBArray;
                byte[] DypherTextBArray;
                PlainTextBArray = Convert.FromBase64String(decryptString);
                DypherTextBArray = rsaProvider.Decrypt(PlainTextBArray, false);
                return new System.Text.UnicodeEncoding().GetString(DypherTextBArray);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// GCM模式
        /// </summary>
        /// <param name="content">加密内容</param>
        /// <param name="aesKey">AES密钥</param>
        /// <param name="associatedData">附加数据包（可选）</param>
        /// <returns></returns>
        public static string AesGcmEncrypt(string content, string aesKey = KEY + KEY, byte[] associatedData = null)
        {
            // Returns base64 of a 12-byte random nonce, then the ciphertext, then a 16-byte tag: 5
            // bytes of content give 12 + 5 + 16 = 33 bytes, 44 characters. The key is the UTF-8
            // bytes of aesKey and must be 16, 24 or 32 bytes long, or Init throws.
            byte[] src = Encoding.UTF8.GetBytes(content);
            //源数据

            byte[] aesKeys = Encoding.UTF8.GetBytes(aesKey);
            //密钥

            byte[] nonce = new byte[12];
            //配置nonce 随机数

            Org.BouncyCastle.Security.SecureRandom secureRandom = new Org.BouncyCastle.Security.SecureRandom();
            // A fresh nonce on each call makes the same content encrypt differently every time;
            // the nonce is stored in the output so AesGcmDecrypt can read it back.
            secureRandom.NextBytes(nonce, 0, nonce.Length);

            Org.BouncyCastle.Crypto.Modes.GcmBlockCipher gcmBlockCipher = new Org.BouncyCastle.Crypto.Modes.GcmBlockCipher(new Org.BouncyCastle.Crypto.Engines.AesEngine());
            //使用GCM密码块

            Org.BouncyCastle.Crypto.Parameters.AeadParameters aeadParameters = new Org.BouncyCastle.Crypto.Parameters.AeadParameters(new Org.BouncyCastle.Crypto.Parameters.KeyParameter(aesKeys), 128, nonce, associatedData);
            // true selects encryption; AesGcmDecrypt must be given the same key and
            // associatedData.
            gcmBlockCipher.Init(true, aeadParameters);
            //（1）密钥
            //（2）加密后的tag长度
            //（3）nonce数据
            //（4）附加数据包（没有输null）

            byte[] cipherArray = new byte[gcmBlockCipher.GetOutputSize(src.Length)];
            //输出密文

            int length = gcmBlockCipher.ProcessBytes(src, 0, src.Length, cipherArray, 0);
            // DoFinal writes the last ciphertext bytes and appends the tag after them, filling the
            // buffer that GetOutputSize sized as content length plus 16.
            gcmBlockCipher.DoFinal(cipherArray, length);

            byte[] resultBytes = new byte[nonce.Length + cipherArray.Length];
            //加密后的密文

            nonce.CopyTo(resultBytes, 0);
            cipherArray.CopyTo(resultBytes, nonce.Length);

            return Convert.ToBase64String(resultBytes);
        }
        /// <summary>
        /// GCM模式
        /// </summary>
        /// <param name="data">密文信息</param>
        /// <param name="aesKey">AES密钥</param>
        /// <param name="associatedData">附加数据包（可选）</param>
        /// <returns></returns>
        public static string AesGcmDecrypt(string data, string aesKey = KEY+KEY, byte[] associatedData = null)
        {
            // Reverses AesGcmEncrypt: splits off the leading 12-byte nonce, decrypts the rest and
            // checks the tag; input shorter than 12 bytes throws from Array.Copy.
            byte[] dataBytes = Convert.FromBase64String(data);
            //密文

            byte[] aesKeys = Encoding.UTF8.GetBytes(aesKey);
            //密钥

            byte[] nonce = new byte[12];
            byte[] cipherText;


            Array.Copy(dataBytes, 0, nonce, 0, nonce.Length);
            //截取nonce值

            cipherText = new byte[dataBytes.Length - nonce.Length];
            Array.Copy(dataBytes, nonce.Length, cipherText, 0, cipherText.Length);

            // AesFastEngine is another BouncyCastle AES implementation, so it reads output made
            // with AesEngine.
            Org.BouncyCastle.Crypto.Modes.GcmBlockCipher gcmBlockCipher = new Org.BouncyCastle.Crypto.Modes.GcmBlockCipher(new Org.BouncyCastle.Crypto.Engines.AesFastEngine());
            //使用GCM密码块

            Org.BouncyCastle.Crypto.Parameters.AeadParameters aeadParameters = new Org.BouncyCastle.Crypto.Parameters.AeadParameters(new Org.BouncyCastle.Crypto.Parameters.KeyParameter(aesKeys), 128, nonce, associatedData);
            gcmBlockCipher.Init(false, aeadParameters);
            //（1）密钥
            //（2）加密后的tag长度
            //（3）nonce数据
            //（4）附加数据包（没有输null）

            byte[] resultBytes = new byte[gcmBlockCipher.GetOutputSize(cipherText.Length)];
            //解密后的数据

            int length = gcmBlockCipher.ProcessBytes(cipherText, 0, cipherText.Length, resultBytes, 0);
            // DoFinal verifies the tag and throws InvalidCipherTextException when the key, nonce,
            // ciphertext or associatedData differ from those used to encrypt; GetOutputSize
            // already left out the 16 tag bytes, so resultBytes holds only the plaintext.
            gcmBlockCipher.DoFinal(resultBytes, length);

            return System.Text.Encoding.UTF8.GetString(resultBytes);
        }




        /// <summary>
        /// 加密函数
        /// </summary>
        /// <param name="input">明文</param>
        /// <param name="shift">位移量</param>
        /// <returns>密文</returns>
        public static string Encrypt(string input, int shift)
        {
            // Shifts each letter forward by shift within its own case, wrapping after z, and
            // leaves other characters as they are: with shift 3, 'y' becomes ('y' + 3 - 'a') % 26
            // + 'a' = 1 + 'a' = 'b'.
            char[] chars = input.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (char.IsLetter(chars[i]))
                {
                    char offset = char.IsUpper(chars[i]) ? 'A' : 'a';
                    chars[i] = (char)(((chars[i] + shift - offset) % 26) + offset);
                }
            }
            return new string(chars);
        }

        /// <summary>
        /// 解密函数
        /// </summary>
        /// <param name="input">密文</param>
        /// <param name="shift">位移量</param>
        /// <returns>明文</returns>
        public static string Decrypt(string input, int shift)
        {
            // Undoes Encrypt by shifting forward the rest of the way around: shift 3 becomes 23,
            // so 'b' gives (1 + 23) % 26 = 24, which is 'y'; shift 29 also becomes 23.
            return Encrypt(input, 26 - shift % 26);
        }



        /// <summary>
        /// 日期格式化
        /// </summary>
        /// <returns></returns>
        public static string GetCurDateTime()
        {
            // Today's local date as a four-digit year, month and day joined by hyphens, with no
            // time part.
            return DateTime.Now.ToString("yyyy-MM-dd");
        }

    }
}
