/*
 * Immutable description of one UI language: a display name written in that language, a culture
 * code and a flag for whether it is a root language. Equality, hashing and both operators go by
 * Code alone with an ordinal, case-sensitive comparison, so two separately created instances with
 * the same Code are equal and act as one key in sets and dictionaries.
 */
using System;

namespace Briteza.Bundle.Models.Localization;

public class Language : System.IEquatable<Language>
{
    public Language(string nativeName, string code, bool isRootLanguage)
    {
        NativeName = nativeName;
        Code = code;
        IsRootLanguage = isRootLanguage;
    }

    // Language name in native language. So the native languages can be showed in List Box in the UI.
    public string NativeName { get; }

    public string Code { get; }

    public bool IsRootLanguage { get; }

    public static bool operator ==(Language? first, Language? second)
    {
        // If first is null the result is true only when second is also null; otherwise the result
        // comes from Equals(Language).
        return first?.Equals(second) ?? second is null;
    }

    public static bool operator !=(Language first, Language second)
    {
        return !(first == second);
    }

    public bool Equals(Language? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return string.Equals(Code, other.Code, StringComparison.Ordinal);
    }

    public override bool Equals(object? obj)
    {
        if (obj is null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        if (obj.GetType() != GetType())
        {
            return false;
        }

        return Equals((Language)obj);
    }

    public override int GetHashCode()
    {
        return Code?.GetHashCode() ?? 0;
    }

    public override string ToString()
    {
        return $"{NativeName} ({Code})";
    }
}
