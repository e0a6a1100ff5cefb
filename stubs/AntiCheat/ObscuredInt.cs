// Stand-in for Anti-Cheat Toolkit's ObscuredInt: an int kept in memory XOR-ed with a random per-value key.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public struct ObscuredInt
    {
        static readonly Random s_random = new Random();

        readonly int m_key;
        readonly int m_hidden;

        ObscuredInt(int value)
        {
            lock (s_random)
            {
                m_key = s_random.Next(int.MinValue, int.MaxValue);
            }
            m_hidden = value ^ m_key;
        }

        public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
        public static implicit operator int(ObscuredInt value) { return value.m_hidden ^ value.m_key; }

        public override string ToString() { return ((int)this).ToString(); }
    }
}
