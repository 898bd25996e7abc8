// Stand-in for the outside ThaiFontAdjuster script, written from Pritaza.Auth.Selderio's calls (UIText
// passes every text through Adjust). Fonts without Thai shaping draw marks at fixed places, so marks
// that would collide are moved to the shifted glyphs such fonts carry in the private use area
// (U+F700-U+F71A): an upper vowel or tone mark above a tall consonant moves left, a tone mark with no
// upper vowel under it moves down, and a lower vowel under a consonant with a tail moves down (or the
// tail is dropped). Text with nothing to move, and text already adjusted, comes back unchanged.
using System.Text;

public static class ThaiFontAdjuster
{
    // Upper vowels (sara am's nikhahit counts as one for the tone above it), and their left-shifted glyphs.
    const string Upper = "\u0E31\u0E34\u0E35\u0E36\u0E37\u0E47\u0E4D";
    const string UpperLeft = "\uF710\uF701\uF702\uF703\uF704\uF712\uF711";
    // Tone marks and thanthakhat, with their lowered, lowered-left and left-shifted glyphs.
    const string Tone = "\u0E48\u0E49\u0E4A\u0E4B\u0E4C";
    const string ToneLow = "\uF70A\uF70B\uF70C\uF70D\uF70E";
    const string ToneLowLeft = "\uF705\uF706\uF707\uF708\uF709";
    const string ToneLeft = "\uF713\uF714\uF715\uF716\uF717";
    // Lower vowels, and their lowered glyphs.
    const string Lower = "\u0E38\u0E39\u0E3A";
    const string LowerDown = "\uF718\uF719\uF71A";
    // Consonants with an ascender, with a descender tail that a lower vowel would hit, and with a tail
    // that is dropped instead (yo ying, tho than) together with their tailless glyphs.
    const string Tall = "\u0E1B\u0E1D\u0E1F\u0E2C";
    const string Tailed = "\u0E0E\u0E0F";
    const string Trimmed = "\u0E0D\u0E10";
    const string TrimmedGlyph = "\uF70F\uF700";

    public static string Adjust(string text)
    {
        if (string.IsNullOrEmpty(text)) return text;
        StringBuilder result = new StringBuilder(text);
        for (int i = 1; i < result.Length; i++)
        {
            char c = result[i];
            int consonant = i - 1;
            while (consonant > 0 && (Upper + UpperLeft + Lower + LowerDown).IndexOf(result[consonant]) >= 0) consonant--;
            bool tall = Tall.IndexOf(result[consonant]) >= 0;
            int upper = Upper.IndexOf(c), tone = Tone.IndexOf(c), lower = Lower.IndexOf(c);
            if (upper >= 0 && tall && consonant == i - 1) result[i] = UpperLeft[upper];
            else if (tone >= 0)
            {
                char before = result[i - 1];
                bool overVowel = Upper.IndexOf(before) >= 0 || UpperLeft.IndexOf(before) >= 0
                    || (i + 1 < text.Length && result[i + 1] == '\u0E33');
                if (overVowel) { if (tall) result[i] = ToneLeft[tone]; }
                else result[i] = (tall ? ToneLowLeft : ToneLow)[tone];
            }
            else if (lower >= 0 && consonant == i - 1)
            {
                if (Tailed.IndexOf(result[consonant]) >= 0) result[i] = LowerDown[lower];
                else if (Trimmed.IndexOf(result[consonant]) >= 0) result[consonant] = TrimmedGlyph[Trimmed.IndexOf(result[consonant])];
            }
        }
        return result.ToString();
    }
}
