/*
 * Loads a bad-word list through ConfigOperator into a set of normalized keys, then tests or masks
 * text by checking its substrings against that set. Each substring is normalized (full-width forms
 * to ASCII, then lower case) and checked both as-is and with only CJK ideographs kept. IsIllegal
 * returns false as soon as a match is found, and ReplaceBadWord masks every matching span up to
 * the longest loaded word.
 */
using System;
using System.Text;
using System.Collections.Generic;

/// <summary>
/// 过滤字符
/// </summary>
public class FilterWord
{
    public static FilterWord Instance;
    public static bool isInitFinished = false;

    private ConfigOperator m_config;
    HashSet<string> m_wordSet = new HashSet<string>();
    int m_maxLength;

    public FilterWord()
    {
        m_config = new ConfigOperator("BadWords");
        if (Instance == null)
        {
            Instance = this;
        }

        // isInitFinished is set even when the list is null, so it means loading ended, not that
        // words were loaded.
        m_config.ReadToList(delegate (List<string> badwords)
        {
            if (badwords!=null)
            {
                LoadDictionary(badwords);
            }
            isInitFinished = true;
        });


    }

    bool isCHS(char character)
    {
        return character >= 0x4E00 && character <= 0x9FA5;
    }

    bool isNum(char character)
    {
        return character >= '0' && character <= '9';
    }

    bool isAlphabet(char character)
    {
        return (character >= 'a' && character <= 'z') || (character >= 'A' && character <= 'Z');
    }


    /// <summary>
    /// Maps the ideographic space to a normal space and shifts full-width forms down by 65248, so
    /// full-width 'Ａ' (65313) becomes 'A' (65); the result is then lower-cased.
    /// </summary>
    string ToDBC(string input)
    {
        char[] c = input.ToCharArray();

        for (int i = 0; i < c.Length; i++)
        {
            if (c[i] == (char)12288)
            {
                c[i] = (char)32;
                continue;
            }

            if (c[i] > (char)65280 && c[i] < (char)65375)
            {
                c[i] = (char)(c[i] - 65248);
            }
        }
        return new string(c).ToLower();
    }

    void LoadDictionary(List<string> badwords)
    {
        for (int i = 0; i < badwords.Count; ++i)
        {
            var s = badwords[i];
            if (string.IsNullOrEmpty(s))
                continue;
            var key = ToDBC(s);
            if (!m_wordSet.Contains(key))
                m_wordSet.Add(key);
            // m_maxLength caps the substring length that ReplaceBadWord tests.
            if (s.Length > m_maxLength)
                m_maxLength = s.Length;
        }
    }

    /// <summary>
    /// 是否合格
    /// </summary>
    /// <param name="source"></param>
    /// <returns></returns>
    public bool IsIllegal(string source)
    {
        // Tests every substring with no length cap, so the work grows with the square of the
        // length. An empty string returns true.
        for (int i = 0; i < source.Length; i++)
        {
            for (int j = i + 1; j <= source.Length; j++)
            {
                if (!IsIllegal(source, i, j - i))
                    return false;
            }
        }
        return true;
    }

    /// <summary>
    /// 判断是否为合格的串
    /// </summary>
    /// <param name="source"></param>
    /// <param name="index"></param>
    /// <param name="length"></param>
    /// <returns></returns>
    bool IsIllegal(string source, int index, int length)
    {
        var q = source.Substring(index, length);

        q = ToDBC(q);

        if (m_wordSet.Contains(q))
            return false;

        //只保留中文字符再判断
        var sb = new StringBuilder();

        // Keeping only CJK ideographs lets a word split by other characters still match: a
        // two-ideograph word written with a letter between its characters strips back to the word
        // itself.
        for (int i = 0; i < q.Length; i++)
        {
            if (isCHS(q[i]))
                sb.Append(q[i]);
        }
        if (m_wordSet.Contains(sb.ToString()))
            return false;


        return true;
    }

    public string ReplaceBadWord(string source, char replaceChar)
    {
        char[] cs = new char[source.Length];
        for (int i = 0; i < source.Length; ++i)
        {
            cs[i] = source[i];
        }
        for (int i = 0; i < source.Length; i++)
        {
            // Tests always read the original source, so masking does not affect later checks, and
            // overlapping matches are all masked.
            for (int j = i + 1; j <= source.Length && j - i <= m_maxLength; j++)
            {
                if (!IsIllegal(source, i, j - i))
                {
                    for (int k = i; k < j; ++k)
                    {
                        cs[k] = replaceChar;
                    }
                }
            }
        }
        return new string(cs);
    }
}
