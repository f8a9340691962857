/*
 * Hashes passwords with PBKDF2 (SHA-512) and a random salt, and verifies a password against a
 * stored hash and salt pair. It also converts strings to and from a reversible Base64 text form.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SolmeRo.Common.Data;

public static class PasswordHelper
{
    const int keySize = 64;
    const int iterations = 200;
    static readonly HashAlgorithmName hashAlgorithm = HashAlgorithmName.SHA512;

    public static string HashPasword(string password, out string saltString)
    {
        // Salt and hash are both 64 bytes, returned as 128-character uppercase hex; the caller
        // must store the salt next to the hash for VerifyPassword.
        var salt = RandomNumberGenerator.GetBytes(keySize);
        saltString = Convert.ToHexString(salt);
        var hash = Rfc2898DeriveBytes.Pbkdf2(
            Encoding.UTF8.GetBytes(password),
            salt,
            iterations,
            hashAlgorithm,
            keySize);
        return Convert.ToHexString(hash);
    }

    public static bool VerifyPassword(string password, string hash, string saltString)
    {
        var salt = Convert.FromHexString(saltString);
        // This overload encodes the password as UTF-8, matching the byte conversion in
        // HashPasword; invalid hex in either stored string throws FormatException.
        var hashcompare = Rfc2898DeriveBytes.Pbkdf2(password,salt,iterations,hashAlgorithm,keySize);
        return hashcompare.SequenceEqual(Convert.FromHexString(hash));
    }

    public static string Decode(string encodedPassword)
    {
        var bytes = new Span<byte>();
        try
        {
            // Input that is not valid Base64 falls into the catch and comes back unchanged, so
            // values stored without encoding still work.
            bytes = Convert.FromBase64String(encodedPassword);
            return Encoding.UTF8.GetString(bytes);
        }
        catch (Exception e)
        {
            return encodedPassword;
        }
    }
    
    public static string Encode(string decodedPassword)
    {
        var encodedPassword = string.Empty;
        try
        {
            // UTF-8 bytes then Base64, e.g. "abc" becomes "YWJj"; a null input throws inside and
            // is returned as null.
            encodedPassword = Convert.ToBase64String(Encoding.UTF8.GetBytes(decodedPassword));
        }
        catch (Exception e)
        {
            encodedPassword = decodedPassword;
        }

        return encodedPassword;
    }
}
