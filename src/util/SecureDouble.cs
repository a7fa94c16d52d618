/*
 * Stores a double as its eight BitConverter bytes XORed with a random eight-byte key, decoding on
 * each read of Value. Each write swaps two randomly chosen key bytes before encoding, so the
 * stored bytes can differ between writes of the same value.
 */
using System;
using UnityEngine;

namespace aldetor.util
{
    public class SecureDouble
    {
        public double Value
        {
            get { return decrypt(); }
        }
        
        private byte[] data;
        private byte[] key;
        
        public SecureDouble()
        {
            key = new byte[8];
            data = new byte[8];
            generateKey();
        }
        
        public SecureDouble(double _val)
        {
            key = new byte[8];
            data = new byte[8];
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
        /// Encoding and decoding both use BitConverter's byte order on the same machine, so they
        /// always match each other.
        /// </summary>
        private void encrypt(double _val)
        {
            // mix up
            int a = UnityEngine.Random.Range(0, key.Length);
            int b = UnityEngine.Random.Range(0, key.Length);
            byte tmp = key[a];
            key[a] = key[b];
            key[b] = tmp;
            
            var intBytes = BitConverter.GetBytes(_val);
            for (var i = 0; i < 8; ++i)
            {
                data[i] = (byte)(intBytes[i] ^ key[i]);
            }
        }

        private double decrypt()
        {
            var intBytes = new byte[8];
            for (var i = 0; i < 8; ++i)
            {
                intBytes[i] = (byte)(data[i] ^ key[i]);
            }

            return BitConverter.ToDouble(intBytes, 0);
        }

        public void SetValue(double _val)
        {
            encrypt(_val);
        }

        /// <summary>
        /// Add and Subtract go through a full decode and re-encode, so ordinary double rounding
        /// applies to the result.
        /// </summary>
        public void Add(double _val)
        {
            encrypt(decrypt() + _val);
        }
        
        public void Subtract(double _val)
        {
            encrypt(decrypt() - _val);
        }
    }
}
