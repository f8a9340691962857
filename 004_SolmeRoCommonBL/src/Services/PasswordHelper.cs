/*
 * Holds two separate helpers. The first is a reversible Base64 encoding of UTF-8 text for stored
 * passwords. The second is salted PBKDF2 hashing with SHA-512, where HashPasword returns the hash
 * and the salt as hex strings and VerifyPassword needs both to recompute the hash and compare it.
 */
using System.Security.Cryptography;
using System.Text;

namespace SolmeRo.CommonBL.Services;

public static class PasswordHelper
{
    private static readonly HashAlgorithmName hashAlgorithm = HashAlgorithmName.SHA512;
    private const int keySize = 64;
    private const int iterations = 200;
    
    public static string Decode(string encodedPassword)
    {
        Span<byte> password;

        try
        {
            password = Convert.FromBase64String(encodedPassword);
            return Encoding.UTF8.GetString(password);
        }
        catch (Exception e)
        {
            // Input that isn't valid Base64 comes back unchanged, so plain text passes through as
            // it is.
            return encodedPassword;
        }
    }

    public static string Encode(string decodedPassword)
    {
        var encodedPassword = string.Empty;

        try
        {
            encodedPassword = Convert.ToBase64String(Encoding.UTF8.GetBytes(decodedPassword));
        }
        catch (Exception e)
        {
            encodedPassword = decodedPassword;
        }

        return encodedPassword;
    }


    public static string HashPasword(string password, out string saltString)
    {
        // The salt and the derived key are both 64 bytes, so each hex string is 128 characters
        // long.
        byte[] salt = RandomNumberGenerator.GetBytes(keySize);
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

        // This string overload encodes the password as UTF-8, which matches the bytes HashPasword
        // used; the salt, iteration count, algorithm and length must also match, or the result
        // differs.
        var hashToCompare = Rfc2898DeriveBytes.Pbkdf2(
            password,
            salt,
            iterations,
            hashAlgorithm,
            keySize);

        return hashToCompare.SequenceEqual(Convert.FromHexString(hash));
    }
}
