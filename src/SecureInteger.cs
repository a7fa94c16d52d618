/*
 * Holds an int as four bytes XORed with a random four-byte key, so the plain value is not kept in
 * a field, and Value decodes it on every read. Setting, adding or subtracting decodes the value,
 * then re-encodes it after swapping two key bytes.
 */
using System;
using UnityEngine;

public class SecureInteger
{
    public int Value
    {
        get { return decrypt(); }
    }
    
    private byte[] data;
    private byte[] key;
    
    public SecureInteger()
    {
        key = new byte[4];
        data = new byte[4];
        generateKey();
    }
    
    public SecureInteger(int _val)
    {
        key = new byte[4];
        data = new byte[4];
        generateKey();
        encrypt(_val);
    }

    private void generateKey()
    {
        for (var i = 0; i < key.Length; ++i)
        {
            key[i] = (byte)UnityEngine.Random.Range(0, 256);
        }
    }

    /// <summary>
    /// The key bytes are swapped before data is written, so data always pairs with the current key;
    /// when a equals b, nothing moves.
    /// </summary>
    private void encrypt(int _val)
    {
        // mix up
        int a = UnityEngine.Random.Range(0, key.Length);
        int b = UnityEngine.Random.Range(0, key.Length);
        byte tmp = key[a];
        key[a] = key[b];
        key[b] = tmp;
        
        var intBytes = BitConverter.GetBytes(_val);
        for (var i = 0; i < 4; ++i)
        {
            data[i] = (byte)(intBytes[i] ^ key[i]);
        }
    }

    private int decrypt()
    {
        var intBytes = new byte[4];
        for (var i = 0; i < 4; ++i)
        {
            intBytes[i] = (byte)(data[i] ^ key[i]);
        }

        return BitConverter.ToInt32(intBytes, 0);
    }

    public void SetValue(int _val)
    {
        encrypt(_val);
    }

    /// <summary>
    /// Int arithmetic is unchecked by default, so int.MaxValue plus 1 wraps to int.MinValue.
    /// </summary>
    public void Add(int _val)
    {
        encrypt(decrypt() + _val);
    }
    
    public void Subtract(int _val)
    {
        encrypt(decrypt() - _val);
    }
}
