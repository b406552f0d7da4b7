/*
 * Password helpers. CreateSalt returns the Base64 of n random bytes, and CreatePasswordHash
 * returns the Base64 of SHA-256 over the UTF-8 password followed by the salt, always 44 characters
 * long.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Web.Security
{
    public class CustomPrincipal
    {
        public static string CreateSalt(int tamanho)
        {
            var bytes = new byte[tamanho];
            using (var gerador = RandomNumberGenerator.Create())
                gerador.GetBytes(bytes);
            return Convert.ToBase64String(bytes);
        }

        public static string CreatePasswordHash(string senha, string saltKey)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(senha + saltKey)));
        }
    }
}
