/*
 * Passes strings through AvoEx.AesEncryptor's IV-based encrypt and decrypt calls, handing both the
 * same static 16-byte array, so text produced by encrypt is meant to be read back by decrypt.
 */
using UnityEngine;

public static class AesEncrypt
{
    /// <summary>
    /// Shared by both methods and never reassigned here, so encrypt and decrypt always receive the
    /// same IV array.
    /// </summary>
    static byte[] vi = new byte[16];
    /// <summary>
    /// 加密
    /// </summary>
    /// <param name="inputValue">待加密值</param>
    /// <returns></returns>
    public static string encrypt(string inputValue)
    {

        return AvoEx.AesEncryptor.EncryptIV(inputValue, vi);

    }

    /// <summary>
    /// 解密
    /// </summary>
    /// <param name="inputValue">待解密值</param>
    /// <returns></returns>
    public static string decrypt(string inputValue)
    {

        return AvoEx.AesEncryptor.DecryptIV(inputValue, vi);

    }

}
