// Stand-in for Anti-Cheat Toolkit's ObscuredPrefs: values kept in PlayerPrefs under an encoded key, as text masked by a key-derived stream and base64.
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public static class ObscuredPrefs
    {
        const string KeyPrefix = "~op~";

        public static bool HasKey(string key) { return PlayerPrefs.HasKey(EncodeKey(key)); }

        public static void DeleteKey(string key) { PlayerPrefs.DeleteKey(EncodeKey(key)); }

        public static void SetInt(string key, int value) { SetText(key, value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetLong(string key, long value) { SetText(key, value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { SetText(key, value.ToString("R", CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { SetText(key, value ?? string.Empty); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            double value;
            return TryGetNumber(key, out value) ? (int)value : defaultValue;
        }

        public static long GetLong(string key, long defaultValue = 0)
        {
            string text = GetText(key);
            long value;
            if (text != null && long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            double number;
            return TryGetNumber(key, out number) ? (long)number : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            double value;
            return TryGetNumber(key, out value) ? (float)value : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return GetText(key) ?? defaultValue;
        }

        static bool TryGetNumber(string key, out double value)
        {
            string text = GetText(key);
            value = 0;
            return text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        static void SetText(string key, string text)
        {
            PlayerPrefs.SetString(EncodeKey(key), Convert.ToBase64String(Mask(Encoding.UTF8.GetBytes(text), key)));
        }

        static string GetText(string key)
        {
            string stored = PlayerPrefs.GetString(EncodeKey(key), null);
            if (stored == null)
            {
                return null;
            }
            try
            {
                return Encoding.UTF8.GetString(Mask(Convert.FromBase64String(stored), key));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        static string EncodeKey(string key)
        {
            return KeyPrefix + Convert.ToBase64String(Mask(Encoding.UTF8.GetBytes(key), KeyPrefix));
        }

        // XORs the bytes with a stream seeded from the key's characters (a 32-bit xorshift generator).
        static byte[] Mask(byte[] data, string seedText)
        {
            uint state = 2166136261;
            foreach (char c in seedText)
            {
                state = (state ^ c) * 16777619;
            }
            var result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                state ^= state << 13;
                state ^= state >> 17;
                state ^= state << 5;
                result[i] = (byte)(data[i] ^ (state >> 24));
            }
            return result;
        }
    }
}
