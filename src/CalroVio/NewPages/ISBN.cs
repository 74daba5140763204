/*
 * Wraps a string that passed the `IsISBN` check so that only checked values reach code taking this
 * type. `Parse` throws and `TryParse` reports failure. Equality, hashing and the operators all
 * compare `Value`.
 */
using System;
using Utils;

namespace CalroVio.NewPages
{
    public class ISBN
    {
        /// <summary>
        /// Set once in the constructor. The constructor is private, so every instance comes from
        /// `Parse` or `TryParse`.
        /// </summary>
        public readonly string Value;

        ISBN(string isbn)
        {
            Value = isbn;
        }

        public static ISBN Parse(string s)
        {
            if (s.IsISBN())
            {
                return new ISBN(s);
            }

            throw new FormatException($"string '{s}' is not a ISBN");
        }

        public static bool TryParse(string s, out ISBN? result)
        {
            if (s.IsISBN())
            {
                result = new ISBN(s);
                return true;
            }

            result = null;
            return false;
        }

        public override string ToString()
        {
            return $"ISBN({Value})";
        }

        public override bool Equals(object? obj)
        {
            // The `GetType` comparison makes an instance of a derived type unequal to a plain
            // `ISBN`, even when the strings match.
            return obj is ISBN isbn && GetType() == obj.GetType() && Value.Equals(isbn.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public static bool operator ==(ISBN a, ISBN b)
        {
            // The static `object.Equals(a, b)` returns true when both are null and false when only
            // one is. Otherwise it calls the override above.
            return Equals(a, b);
        }

        public static bool operator !=(ISBN a, ISBN b)
        {
            return !Equals(a, b);
        }
    }
}
