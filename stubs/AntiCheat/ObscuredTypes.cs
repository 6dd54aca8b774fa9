// Stand-in for the Anti-Cheat Toolkit's CodeStage.AntiCheat.ObscuredTypes value types: each value is
// held XOR-ed with a crypto key in memory and read back through its conversions. Types the game only
// re-keys at start-up carry just SetNewCryptoKey.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public struct ObscuredInt : IEquatable<ObscuredInt>
    {
        private static int _cryptoKey = 444444;
        private int _key;
        private int _hidden;
        private bool _initialized;

        private ObscuredInt(int value) { _key = _cryptoKey; _hidden = value ^ _key; _initialized = true; }

        public static void SetNewCryptoKey(int newKey) { _cryptoKey = newKey; }

        private int decrypt() { return _initialized ? _hidden ^ _key : 0; }

        public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
        public static implicit operator int(ObscuredInt value) { return value.decrypt(); }

        public bool Equals(ObscuredInt other) { return decrypt() == other.decrypt(); }
        public override bool Equals(object obj) { return obj is ObscuredInt && Equals((ObscuredInt)obj); }
        public override int GetHashCode() { return decrypt().GetHashCode(); }
        public override string ToString() { return decrypt().ToString(); }
    }

    public struct ObscuredBool : IEquatable<ObscuredBool>
    {
        private static byte _cryptoKey = 215;
        private byte _key;
        private int _hidden;
        private bool _initialized;

        private ObscuredBool(bool value) { _key = _cryptoKey; _hidden = (value ? 213 : 181) ^ _key; _initialized = true; }

        public static void SetNewCryptoKey(byte newKey) { _cryptoKey = newKey; }

        private bool decrypt() { return _initialized && (_hidden ^ _key) != 181; }

        public static implicit operator ObscuredBool(bool value) { return new ObscuredBool(value); }
        public static implicit operator bool(ObscuredBool value) { return value.decrypt(); }

        public bool Equals(ObscuredBool other) { return decrypt() == other.decrypt(); }
        public override bool Equals(object obj) { return obj is ObscuredBool && Equals((ObscuredBool)obj); }
        public override int GetHashCode() { return decrypt().GetHashCode(); }
        public override string ToString() { return decrypt().ToString(); }
    }

    /// <summary>
    /// In this stub these SetNewCryptoKey methods do nothing and the types hold no value. In the
    /// toolkit, each one sets the key used for values of that type created afterwards.
    /// </summary>
    public struct ObscuredByte { public static void SetNewCryptoKey(byte newKey) { } }
    public struct ObscuredChar { public static void SetNewCryptoKey(char newKey) { } }
    public struct ObscuredDecimal { public static void SetNewCryptoKey(long newKey) { } }
    public struct ObscuredDouble { public static void SetNewCryptoKey(long newKey) { } }
    public struct ObscuredFloat { public static void SetNewCryptoKey(int newKey) { } }
    public struct ObscuredLong { public static void SetNewCryptoKey(long newKey) { } }
    public struct ObscuredQuaternion { public static void SetNewCryptoKey(int newKey) { } }
    public struct ObscuredSByte { public static void SetNewCryptoKey(sbyte newKey) { } }
    public struct ObscuredShort { public static void SetNewCryptoKey(short newKey) { } }
    public struct ObscuredUInt { public static void SetNewCryptoKey(uint newKey) { } }
    public struct ObscuredULong { public static void SetNewCryptoKey(ulong newKey) { } }
    public struct ObscuredUShort { public static void SetNewCryptoKey(ushort newKey) { } }
    public struct ObscuredVector2 { public static void SetNewCryptoKey(int newKey) { } }
    public struct ObscuredVector3 { public static void SetNewCryptoKey(int newKey) { } }
    public sealed class ObscuredString { public static void SetNewCryptoKey(string newKey) { } }
}
