// Stand-in for the CodeStage Anti-Cheat Toolkit plug-in: values kept encoded with a crypto key in
// memory, and ObscuredPrefs, which keeps encoded values in PlayerPrefs.
using System;
using System.Linq;
using System.Text;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    /// <summary>
    /// These stub types only XOR the value with the key and make no ObscuredCheatingDetector
    /// checks, unlike the plug-in's types.
    /// </summary>
    public struct ObscuredInt : IEquatable<ObscuredInt>
    {
        static int cryptoKey = 444444;
        int currentCryptoKey, hiddenValue;
        public static void SetNewCryptoKey(int newKey) { cryptoKey = newKey; }
        ObscuredInt(int value) { currentCryptoKey = cryptoKey; hiddenValue = value ^ cryptoKey; }
        int Value => hiddenValue ^ currentCryptoKey;
        public static implicit operator ObscuredInt(int value) => new ObscuredInt(value);
        public static implicit operator int(ObscuredInt value) => value.Value;
        public static ObscuredInt operator ++(ObscuredInt v) => new ObscuredInt(v.Value + 1);
        public static ObscuredInt operator --(ObscuredInt v) => new ObscuredInt(v.Value - 1);
        public bool Equals(ObscuredInt other) => Value == other.Value;
        public override bool Equals(object o) => o is ObscuredInt other && Equals(other);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
    }

    public struct ObscuredLong : IEquatable<ObscuredLong>
    {
        static long cryptoKey = 444442;
        long currentCryptoKey, hiddenValue;
        public static void SetNewCryptoKey(long newKey) { cryptoKey = newKey; }
        ObscuredLong(long value) { currentCryptoKey = cryptoKey; hiddenValue = value ^ cryptoKey; }
        long Value => hiddenValue ^ currentCryptoKey;
        public static implicit operator ObscuredLong(long value) => new ObscuredLong(value);
        public static implicit operator long(ObscuredLong value) => value.Value;
        public static ObscuredLong operator ++(ObscuredLong v) => new ObscuredLong(v.Value + 1);
        public bool Equals(ObscuredLong other) => Value == other.Value;
        public override bool Equals(object o) => o is ObscuredLong other && Equals(other);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
    }

    public struct ObscuredBool : IEquatable<ObscuredBool>
    {
        static byte cryptoKey = 215;
        byte currentCryptoKey;
        int hiddenValue;
        public static void SetNewCryptoKey(byte newKey) { cryptoKey = newKey; }
        ObscuredBool(bool value) { currentCryptoKey = cryptoKey; hiddenValue = (value ? 213 : 181) ^ cryptoKey; }
        bool Value => (hiddenValue ^ currentCryptoKey) == 213;
        public static implicit operator ObscuredBool(bool value) => new ObscuredBool(value);
        public static implicit operator bool(ObscuredBool value) => value.Value;
        public bool Equals(ObscuredBool other) => Value == other.Value;
        public override bool Equals(object o) => o is ObscuredBool other && Equals(other);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
    }

    /// <summary>
    /// This stub ObscuredByte holds no value and has no conversions; only its static key can be
    /// set. The plug-in's ObscuredByte wraps a byte value.
    /// </summary>
    public struct ObscuredByte
    {
        static byte cryptoKey = 244;
        public static void SetNewCryptoKey(byte newKey) { cryptoKey = newKey; }
    }

    /// <summary>A [Serializable] class, so the saved owned list can hold it.</summary>
    [Serializable]
    public sealed class ObscuredString : IEquatable<ObscuredString>
    {
        static string cryptoKey = "4441";
        string currentCryptoKey;
        byte[] hiddenValue;

        public static void SetNewCryptoKey(string newKey) { cryptoKey = newKey; }

        ObscuredString(string value)
        {
            currentCryptoKey = cryptoKey;
            hiddenValue = Encode(Encoding.UTF8.GetBytes(value), currentCryptoKey);
        }

        static byte[] Encode(byte[] data, string key) => data.Select((b, i) => (byte)(b ^ key[i % key.Length])).ToArray();
        string Value => Encoding.UTF8.GetString(Encode(hiddenValue, currentCryptoKey));

        public int Length => Value.Length;
        public static implicit operator ObscuredString(string value) => value == null ? null : new ObscuredString(value);
        public static implicit operator string(ObscuredString value) => value?.Value;
        public static bool operator ==(ObscuredString a, ObscuredString b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ObscuredString a, ObscuredString b) => !(a == b);
        public static bool operator ==(ObscuredString a, string b) => (string)a == b;
        public static bool operator !=(ObscuredString a, string b) => (string)a != b;
        public static bool operator ==(string a, ObscuredString b) => a == (string)b;
        public static bool operator !=(string a, ObscuredString b) => a != (string)b;
        public bool Equals(ObscuredString other) => !(other is null) && Value == other.Value;
        public override bool Equals(object o) => o is ObscuredString s ? Equals(s) : o is string str && Value == str;
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value;
    }

    /// <summary>Values are kept in PlayerPrefs, encoded with CryptoKey.</summary>
    public static class ObscuredPrefs
    {
        public static string CryptoKey { get; set; } = "e806f6";

        static string Encode(string value) =>
            Convert.ToBase64String(Encoding.UTF8.GetBytes(value).Select((b, i) => (byte)(b ^ CryptoKey[i % CryptoKey.Length])).ToArray());
        static string Decode(string value)
        {
            try { return Encoding.UTF8.GetString(Convert.FromBase64String(value).Select((b, i) => (byte)(b ^ CryptoKey[i % CryptoKey.Length])).ToArray()); }
            catch (FormatException) { return null; }
        }

        static string Get(string key) => PlayerPrefs.HasKey(key) ? Decode(PlayerPrefs.GetString(key)) : null;
        static void Set(string key, string value) => PlayerPrefs.SetString(key, Encode(value ?? ""));

        /// <summary>
        /// In this stub, key names go to PlayerPrefs exactly as given, whereas the plug-in's
        /// ObscuredPrefs stores the key names encrypted as well.
        /// </summary>
        public static bool HasKey(string key) => PlayerPrefs.HasKey(key);
        public static void SetInt(string key, int value) => Set(key, value.ToString());
        public static int GetInt(string key, int defaultValue = 0) => int.TryParse(Get(key), out int v) ? v : defaultValue;
        public static void SetLong(string key, long value) => Set(key, value.ToString());
        public static long GetLong(string key, long defaultValue = 0) => long.TryParse(Get(key), out long v) ? v : defaultValue;
        public static void SetBool(string key, bool value) => Set(key, value ? "1" : "0");
        public static bool GetBool(string key, bool defaultValue = false) { string v = Get(key); return v == null ? defaultValue : v == "1"; }
        public static void SetString(string key, string value) => Set(key, value);
        public static string GetString(string key, string defaultValue = "") => Get(key) ?? defaultValue;
        public static void Save() => PlayerPrefs.Save();
    }
}
