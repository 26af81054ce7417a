using System;
using System.Security.Cryptography;

/// <summary>
/// TripleDES Cryptographie Klasse.
/// Provider: TripleDESCryptoServiceProvider
/// Mode: ECB
/// Padding: Zeros
/// </summary>
public sealed class TripleDesCrypto
{
    /// <summary>
    /// The key string is taken as ASCII bytes, so its length must be a valid TripleDES key size.
    /// Setting Key happens outside the try, so a bad key throws instead of returning null.
    /// </summary>
    public TripleDesCrypto()
    {
    }

    /// <summary>
    /// Encrypts a string using the TripleDES
    /// Cryptographie Module.
    /// </summary>
    /// <param name="plainText">Plaintext as a string variable passed by value.</param>
    /// <param name="key">Cryptographic Key, passed by value.</param>
    /// <returns>
    /// Function Return value type is string containing 
    /// the Base64 encoded Encrypted Text string.
    /// </returns>
    public static string Encrypt(string plainText, string key)
    {
        byte[] result; // Result
        System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();

        byte[] keyBytes = encoding.GetBytes(key);

        // Setup Triple DES Object
        TripleDESCryptoServiceProvider tripleDes = new TripleDESCryptoServiceProvider();
        tripleDes.Key = keyBytes;
        tripleDes.Mode = CipherMode.ECB;
        // With zero padding the output is the input rounded up to whole 8-byte blocks. For
        // example, 5 bytes become 8, 8 stay 8, and empty input gives an empty result.
        tripleDes.Padding = PaddingMode.Zeros;

        byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(plainText);

        try
        {
            // Do the Crypto Transformation.
            ICryptoTransform transform = tripleDes.CreateEncryptor();
            result = transform.TransformFinalBlock(inputBytes, 0, inputBytes.Length);
        }
        catch (Exception)
        {
            return null;
        }
        finally
        {
            // Runs on both the success and the failure path.
            tripleDes.Clear();
        }

        // Return as base64 string
        return Convert.ToBase64String(result);
    }

    /// <summary>
    /// Decrypts a string using the TripleDES
    /// Cryptographie Module.
    /// </summary>
    /// <param name="cipherText">Ciphertext as a string variable passed by value.</param>
    /// <param name="key">Cryptographic Key, passed by value.</param>
    /// <returns>
    /// Function Return value type is string containing 
    /// the Decrypted Text string.
    /// </returns>
    public static string Decrypt(string cipherText, string key)
    {
        byte[] result; // Result
        System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();

        byte[] keyBytes = encoding.GetBytes(key);

        // Setup Triple DES Object
        TripleDESCryptoServiceProvider tripleDes = new TripleDESCryptoServiceProvider();
        tripleDes.Key = keyBytes;
        tripleDes.Mode = CipherMode.ECB;
        tripleDes.Padding = PaddingMode.Zeros;

        // This is outside the try, so invalid Base64 throws FormatException instead of returning
        // null.
        byte[] inputBytes = Convert.FromBase64String(cipherText);

        try
        {
            // Do the Crypto Transformation.
            ICryptoTransform transform = tripleDes.CreateDecryptor();
            result = transform.TransformFinalBlock(inputBytes, 0, inputBytes.Length);
        }
        catch (Exception)
        {
            return null;
        }
        finally
        {
            tripleDes.Clear();
        }

        // Return as UTF-8 string, without the zero padding
        return System.Text.Encoding.UTF8.GetString(result).TrimEnd('\0');
    }
}
