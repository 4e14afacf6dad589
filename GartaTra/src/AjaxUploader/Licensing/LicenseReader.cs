/*
 * Loads a license file and turns it into LicenseData, returning null whenever any step fails.
 * ReadFromFile opens the file and hands the stream to ReadFromStream, which checks the version
 * marker, skips fixed padding and reads two length-prefixed blocks. It then verifies the RSA
 * signature over the encrypted block before decrypting it. Only after both checks pass does
 * ParseLicenseString split the plain text into ten fields. Verification runs on the ciphertext, so
 * the signature covers the exact bytes stored on disk.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace AjaxUploader.Licensing {
  internal static class LicenseReader {
    // Sanity bound for length-prefixed fields read off disk, so a corrupted or
    // hand-crafted file can't force a large allocation.
    private const int MaxLicenseFieldBytes = 64 * 1024;

    /// <summary>
    /// DES key, also used as the IV in DecryptData; DES requires exactly 8 bytes.
    /// </summary>
    private static readonly byte[] EncryptionKey = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

    private const string RsaPublicKey =
      "<RSAKeyValue><Modulus>psMD6RY3tMXeLO5Xl+nGzgwhSH7VPmxYDDB8hylyzRTgFfsznf9C/ZAZmIh25ZrPYn" +
      "+uUW7UnDOH3MV7JzQ2c7gmBTTBsD/vUd+ROKBH6MhPgox68zf9gIC00bh3jaCcm1WvYUTmwDvAD9AdTBuEV4XS2Y" +
      "67vNqMYP/sxt4QMc0=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

    /// <returns>Populated LicenseData on success, null on any failure.</returns>
    public static LicenseData ReadFromFile(string filePath) {
      // A missing file returns null here. Open and read errors are swallowed by the catch below,
      // including a file cut off before a fixed-size field, which makes BinaryReader throw.
      if (!System.IO.File.Exists(filePath)) {
        return null;
      }
      try {
        using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
          return ReadFromStream(stream);
        }
      } catch {
        return null;
      }
    }

    /// <summary>
    /// Reads the .lic binary format:
    ///   [0..7]      double = 3.0 (format version marker; any other value is rejected)
    ///   [8..130]    123 bytes header padding
    ///   [131..134]  Int32 encryptedLength
    ///   [135..135+N-1] encrypted license blob
    ///   [135+N..369+N-1] 234 bytes padding
    ///   [369+N..372+N] Int32 signatureLength
    ///   [373+N..373+N+M-1] RSA signature (raw bytes)
    /// Any unexpected shape returns null.
    /// </summary>
    private static LicenseData ReadFromStream(Stream stream) {
      using (BinaryReader reader = new BinaryReader(stream)) {
        double versionMarker = reader.ReadDouble();
        if (versionMarker != 3.0d) {
          return null;
        }

        reader.ReadBytes(123);

        int encryptedLength = reader.ReadInt32();
        // A negative length would make ReadBytes throw, and a length above the bound is refused
        // before any allocation. ReadBytes can return fewer bytes than asked at end of stream, so
        // a short blob simply fails the signature check.
        if (encryptedLength < 0 || encryptedLength > MaxLicenseFieldBytes) {
          return null;
        }
        byte[] encryptedData = reader.ReadBytes(encryptedLength);
        reader.ReadBytes(234);

        int signatureLength = reader.ReadInt32();
        if (signatureLength < 0 || signatureLength > MaxLicenseFieldBytes) {
          return null;
        }
        byte[] signatureData = reader.ReadBytes(signatureLength);

        // The signature is checked before decryption, so unsigned data never reaches the decryptor
        // or the parser.
        if (!VerifySignature(encryptedData, signatureData)) {
          return null;
        }

        string decryptedText = DecryptData(encryptedData);
        if (decryptedText == null) {
          return null;
        }

        return ParseLicenseString(decryptedText);
      }
    }

    private static bool VerifySignature(byte[] data, byte[] signature) {
      try {
        using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider()) {
          rsa.FromXmlString(RsaPublicKey);
          // Compares a SHA-1 hash of the encrypted bytes against the PKCS#1 v1.5 signature; a
          // malformed signature or key error returns false through the catch.
          return rsa.VerifyData(data, "SHA1", signature);
        }
      } catch {
        return false;
      }
    }

    private static string DecryptData(byte[] data) {
      try {
        using (DES des = DES.Create()) {
          des.Key = EncryptionKey;
          des.IV = EncryptionKey;
          using (MemoryStream memStream = new MemoryStream(data)) {
            // DES.Create defaults to CBC mode with PKCS7 padding; a padding mismatch throws while
            // reading and yields null.
            using (CryptoStream cryptoStream = new CryptoStream(memStream, des.CreateDecryptor(), CryptoStreamMode.Read)) {
              using (StreamReader reader = new StreamReader(cryptoStream, Encoding.UTF8)) {
                return reader.ReadToEnd();
              }
            }
          }
        }
      } catch {
        return null;
      }
    }

    /// <summary>
    /// Parses the 10-field license string.
    /// Format: Country;Locale;Company;OrderId;ProductName;Version;Type;Site;IP;Expires
    /// </summary>
    private static LicenseData ParseLicenseString(string licenseString) {
      string[] parts = licenseString.Split(';');
      // Exactly ten semicolon-separated fields are required, so a value that itself contains a
      // semicolon rejects the whole license.
      if (parts.Length != 10) {
        return null;
      }
      if (!string.Equals(parts[4], "AjaxUploader for asp.net web forms is licensed.", StringComparison.OrdinalIgnoreCase)) {
        return null;
      }

      DateTime expires;
      try {
        // Expiry must be two-digit day, two-digit month and four-digit year separated by slashes.
        // Any other form falls back to a fixed past date rather than failing, so the license comes
        // back already expired.
        expires = DateTime.ParseExact(parts[9], "dd'/'MM'/'yyyy", null);
      } catch {
        expires = new DateTime(2003, 9, 9);
      }

      // Host and address are stored lower-cased, and IsValid is set only here, after every check
      // above has passed.
      return new LicenseData {
        Country = parts[0],
        Locale = parts[1],
        Organization = parts[2],
        OrderId = parts[3],
        ProductId = parts[4],
        ProductVersion = parts[5],
        LicenseType = parts[6],
        RemoteHost = parts[7].ToLowerInvariant(),
        RemoteAddress = parts[8].ToLowerInvariant(),
        ExpiresDate = expires,
        IsValid = true
      };
    }
  }
}
