/*
 * Holds a title, author and source as one value-compared key. Equals and GetHashCode both use the
 * same three strings, so equal keys hash alike and the type can be used as a dictionary or set
 * key. Changing a field through a setter while the key sits in a hashed collection changes its
 * hash.
 */
using System.Collections.Generic;

internal sealed class RecordKey
{
    private string title;

    private string author;

    private string source;

    public RecordKey(string title, string author, string source)
    {
        SetTitle(title);
        SetAuthor(author);
        SetSource(source);
    }

    public string GetTitle()
    {
        return title;
    }

    public void SetTitle(string value)
    {
        title = value;
    }

    public string GetAuthor()
    {
        return author;
    }

    public void SetAuthor(string value)
    {
        author = value;
    }

    public string GetSource()
    {
        return source;
    }

    public void SetSource(string value)
    {
        source = value;
    }

    public override bool Equals(object obj)
    {
        RecordKey other = obj as RecordKey;
        // String == compares by ordinal value, so two null fields count as equal, and a
        // non-RecordKey or null argument gives false.
        return other != null && GetTitle() == other.GetTitle() && GetAuthor() == other.GetAuthor() && GetSource() == other.GetSource();
    }

    public override int GetHashCode()
    {
        // Each field's hash is folded in by multiply-and-add, so field order matters; the default
        // comparer gives null strings a hash of zero instead of throwing.
        return ((-266481789 + EqualityComparer<string>.Default.GetHashCode(GetTitle())) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(GetAuthor())) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(GetSource());
    }
}
