using System;
using UnityEngine;
using Quavarel;
using Quavarel.Managers;
using Quavarel.Cryptography;

/// <summary>
/// The game's symmetric key: it encrypts the local and cloud saves and decrypts what the game ships encrypted.
/// </summary>
public class CatCryptography : KoSingletonManager<CatCryptography>
{
    [SerializeField]
    protected string symmetricalEncryptionKey = "zTqcNIi7QbLSv9PFj48DOneSXIp+TJf+x+6lAjO1jWU=";

    [SerializeField]
    protected string symmetricalEncryptionIV = "td/M3whl17pf44QU+oY60Q==";

    protected KoRijndael rijndael;

    public IEncryptor Encryptor
    {
        get { return Rijndael; }
    }

    public IDecryptor Decryptor
    {
        get { return Rijndael; }
    }

    protected KoRijndael Rijndael
    {
        get
        {
            if (rijndael == null)
            {
                rijndael = new KoRijndael();
                rijndael.Key = Convert.FromBase64String(symmetricalEncryptionKey);
                rijndael.IV = Convert.FromBase64String(symmetricalEncryptionIV);
            }
            return rijndael;
        }
    }
}
