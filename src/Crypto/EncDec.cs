using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Crypto {

    /// <summary>
    /// Static helpers around Rijndael for byte arrays, strings and files. The password overloads
    /// derive the key and IV with PasswordDeriveBytes and baseKey as salt, so one password always
    /// gives the same key and IV, and data encrypted here can be decrypted by the matching
    /// overload.
    /// </summary>
    public class EncDec
    {
        /// <summary>
        /// Salt for every password-based overload. Changing it makes all existing cipher text
        /// unreadable with the same password.
        /// </summary>
        private static byte[] baseKey = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");

        #region Encryption
        // Encrypt a byte array into a byte array using a key and an IV 
        public static byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
        {
            // The cipher text collects here and is complete only once cs is closed.
            MemoryStream ms = new MemoryStream();

            Rijndael alg = Rijndael.Create();

            // The key must be a length Rijndael accepts (16, 24 or 32 bytes) and the IV must match
            // the block size (16 bytes by default), or these setters throw CryptographicException.
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);

            // A null clearData throws here. With the default PKCS7 padding the output is rounded
            // up to the next whole block: 20 bytes give 32, and an empty input still gives 16.
            cs.Write(clearData, 0, clearData.Length);

            // Close writes the final padded block, so ToArray must come after it. ToArray still
            // works on the MemoryStream that Close has also closed.
            cs.Close();

            return ms.ToArray();
        }

        // Encrypt a string into a string using a password 
        public static string Encrypt(string clearText, string Password)
        {
            // First we need to turn the input string into a byte array. 
            byte[] clearBytes =
              Encoding.Unicode.GetBytes(clearText);

            // Then, we need to turn the password into Key and IV 
            // We are using salt to make it harder to guess our key 
            // using a dictionary attack - 
            // trying to guess a password by enumerating all possible words. 
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, baseKey);

            // Now get the key/IV and do the encryption using the  
            // function that accepts byte arrays. 
            // Using PasswordDeriveBytes object we are first 
            // getting 32 bytes for the Key  
            // (the default Rijndael key length is 256bit = 32bytes)  
            // and then 16 bytes for the IV.  
            // IV should always be the block size,  
            // which for Rijndael is 16 bytes.  
            byte[] encryptedData = EncDec.Encrypt(clearBytes,
                     pdb.GetBytes(32), pdb.GetBytes(16));

            // Now we need to turn the resulting byte array into a string.  
            // A common mistake would be to use an Encoding class for that.
            // It does not work  
            // because not all byte values can be  
            // represented by characters.  
            // We are going to be using Base64 encoding  
            // That is designed exactly for what we are  
            // trying to do.  
            return Convert.ToBase64String(encryptedData);
        }

        // Encrypt bytes into bytes using a password   
        public static byte[] Encrypt(byte[] clearData, string Password)
        {
            // We need to turn the password into Key and IV.  
            // We are using salt to make it harder to guess our key  
            // using a dictionary attack -  
            // trying to guess a password by enumerating all possible words.  
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, baseKey);

            // Now get the key/IV and do the encryption using the  
            // function that accepts byte arrays.  
            // Using PasswordDeriveBytes object we are first 
            // getting 32 bytes for the Key  
            // (the default Rijndael key length is 256bit = 32bytes)  
            // and then 16 bytes for the IV.  
            // IV should always be the block size,  
            // which for Rijndael is 16 bytes.  
            return EncDec.Encrypt(clearData, pdb.GetBytes(32), pdb.GetBytes(16));
        }

        // Encrypt a file into another file using a password 
        public static void Encrypt(string fileIn,
                    string fileOut, string Password)
        {

            // First we are going to open the file streams 
            FileStream fsIn = new FileStream(fileIn,
                        FileMode.Open, FileAccess.Read);
            // FileMode.Create truncates an existing output file. Closing cs also closes this
            // stream.
            FileStream fsOut = new FileStream(fileOut,
                        FileMode.Create, FileAccess.Write);

            // Then we are going to derive a Key and an IV from  
            // the Password and create an algorithm 
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, baseKey);

            Rijndael alg = Rijndael.Create();
            // The key is drawn first and then the IV. Each GetBytes call continues from the
            // previous output, so Decrypt must draw in the same order to get the same values.
            alg.Key = pdb.GetBytes(32);
            alg.IV = pdb.GetBytes(16);

            CryptoStream cs = new CryptoStream(fsOut,
                alg.CreateEncryptor(), CryptoStreamMode.Write);

            // Now, set a buffer with the size 
            // of 4096 bytes that is used to 
            // hold the data being read from the file. 
            int bufferLen = 4096;
            // The chunk size affects only memory use. The cipher text is the same for any buffer
            // size.
            byte[] buffer = new byte[bufferLen];

            // read a chunk of data from the input file and write it to cryptostream
            // using  the buffer.
            while (true)
            {

                // Read returns 0 only at end of file. Writing zero bytes is harmless, so the write
                // needs no guard before the check.
                int bytesRead = fsIn.Read(buffer, 0, bufferLen);
                cs.Write(buffer, 0, bytesRead);

                // when the file is fully copied, leave the loop
                if (bytesRead == 0)
                    break;
            }

            // close objects
            cs.Close();
            // fsOut has no separate close because closing cs closes it.
            fsIn.Close();
        }
        #endregion

        #region Decryption

        // Decrypt a byte array into a byte array using a key and an IV 
        public static byte[] Decrypt(byte[] cipherData, byte[] Key, byte[] IV)
        {
            // This mirrors the byte-array Encrypt, with a decryptor in place of the encryptor.
            MemoryStream ms = new MemoryStream();

            // Create a new Rijndael object.
            Rijndael alg = Rijndael.Create();

            alg.Key = Key;
            alg.IV = IV;

            CryptoStream cs = new CryptoStream(ms,
                alg.CreateDecryptor(), CryptoStreamMode.Write);

            // A wrong key or IV, or truncated data, usually surfaces as a CryptographicException
            // from Close, when the padding is checked.
            cs.Write(cipherData, 0, cipherData.Length);

            // Close strips the padding and writes the last plain block. Reading ms before this
            // step would lose that block.
            cs.Close();

            return ms.ToArray();
        }

        // Decrypt a string into a string using a password 
        public static string Decrypt(string cipherText, string Password)
        {

            // First we need to turn the input string into a byte array
            byte[] cipherBytes = Convert.FromBase64String(cipherText);

            // Then, we need to turn the password into Key and IV 
            // We are using salt to make it harder to guess our key 
            // using a dictionary attack - 
            // trying to guess a password by enumerating all possible words. 
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, baseKey);

            // Now get the key/IV and do the Decryption using  
            // the function that accepts byte arrays. 
            // Using PasswordDeriveBytes object we are first  
            // getting 32 bytes for the Key  
            // (the default Rijndael key length is 256bit = 32bytes) and then  
            // 16 bytes for the IV.  
            // IV should always be the block size, which is 16 bytes. 
            // If you are using DES/TripleDES/RC2 the block size is 8 bytes and  
            // key length is 8 bytes. 
            byte[] decryptedData = Decrypt(cipherBytes,
                     pdb.GetBytes(32), pdb.GetBytes(16));

            // Now we need to turn the resulting byte array into a string. 
            return Encoding.Unicode.GetString(decryptedData);
        }

        // Decrypt bytes into bytes using a password  
        public static byte[] Decrypt(byte[] cipherData, string Password)
        {
            // We need to turn the password into Key and IV. 
            // We are using salt to make it harder to guess our key 
            // using a dictionary attack - 
            // trying to guess a password by enumerating all possible words. 
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, baseKey);

            // Now get the key/IV and do the 
            // Decryption using the function that accepts byte arrays. 
            // Using PasswordDeriveBytes object we are first getting  
            // 32 bytes for the Key  
            // (the default Rijndael key length is 256bit = 32bytes)  
            // and then 16 bytes for the IV.  
            // IV should always be the block size, which is 16 bytes.  
            // If you are using DES/TripleDES/RC2 the block size is  
            // 8 bytes and the key length is 8 bytes. 
            return Decrypt(cipherData, pdb.GetBytes(32), pdb.GetBytes(16));
        }

        // Decrypt a file into another file using a password 
        public static void Decrypt(string fileIn,
                    string fileOut, string Password)
        {

            // First we are going to open the file streams 
            // (both are closed even when a wrong password makes cs.Close() throw)
            using FileStream fsIn = new FileStream(fileIn,
                        FileMode.Open, FileAccess.Read);
            using FileStream fsOut = new FileStream(fileOut,
                        FileMode.Create, FileAccess.Write);

            // Then we are going to derive a Key and an IV from  
            // the Password and create an algorithm 
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, baseKey);

            // The key and IV must be drawn in the same order as in the file Encrypt.
            Rijndael alg = Rijndael.Create();

            // The key comes first (32 bytes), then the IV (16 bytes), matching every Encrypt
            // overload.
            alg.Key = pdb.GetBytes(32);
            alg.IV = pdb.GetBytes(16);

            CryptoStream cs = new CryptoStream(fsOut,
                alg.CreateDecryptor(), CryptoStreamMode.Write);

            // Now, set a buffer with the size  
            // of 4096 bytes that is used to 
            // hold the data being read from the file. 
            int bufferLen = 4096;
            byte[] buffer = new byte[bufferLen];

            // read a chunk of data from the input file and write it to cryptostream
            // using the buffer
            while (true)
            {
                // Read returns 0 at end of file, and the loop ends after writing that empty chunk.
                int bytesRead = fsIn.Read(buffer, 0, bufferLen);

                // Bytes are written in the order they are read, so the file must be cipher text
                // produced with the same password and salt.
                cs.Write(buffer, 0, bytesRead);

                // when the file is fully copied, leave the loop
                if (bytesRead == 0)
                    break;
            }

            // close objects
            cs.Close();
            // Closing cs checks the padding and also closes fsOut. The using declarations then
            // dispose both streams.
            fsIn.Close();
        }
        #endregion 
    }
}
