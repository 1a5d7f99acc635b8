// Stand-in for Revit's API (RevitAPI.dll): ElementId, Color and the small collection classes
// (ElementSet, CategorySet, ParameterSet) of Autodesk.Revit.DB.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>Identifies an element in a document (built-in categories and parameters use their
    /// negative enum values).</summary>
    public class ElementId : IComparable<ElementId>
    {
        private readonly int mValue;

        public ElementId(int id)
        {
            mValue = id;
        }

        public ElementId(BuiltInCategory category) : this((int)category)
        {
        }

        public ElementId(BuiltInParameter parameter) : this((int)parameter)
        {
        }

        /// <summary>The id of no element (-1).</summary>
        public static ElementId InvalidElementId { get { return new ElementId(-1); } }

        public int IntegerValue { get { return mValue; } }

        internal bool IsValid { get { return mValue != -1; } }

        public int CompareTo(ElementId other)
        {
            return mValue.CompareTo(other.mValue);
        }

        public override bool Equals(object obj)
        {
            ElementId o = obj as ElementId;
            return !ReferenceEquals(o, null) && o.mValue == mValue;
        }

        public override int GetHashCode()
        {
            return mValue;
        }

        public override string ToString()
        {
            return mValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public static bool operator ==(ElementId a, ElementId b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(ElementId a, ElementId b)
        {
            return !(a == b);
        }
    }

    /// <summary>An RGB colour.</summary>
    public class Color
    {
        private readonly byte mRed, mGreen, mBlue;
        private readonly bool mValid;

        public Color(byte red, byte green, byte blue)
        {
            mRed = red;
            mGreen = green;
            mBlue = blue;
            mValid = true;
        }

        private Color()
        {
        }

        /// <summary>A colour that is not valid (no colour set).</summary>
        public static Color InvalidColorValue { get { return new Color(); } }

        public bool IsValid { get { return mValid; } }

        public byte Red { get { return mRed; } }

        public byte Green { get { return mGreen; } }

        public byte Blue { get { return mBlue; } }
    }

    /// <summary>A set of elements (the selection handed to external commands).</summary>
    public class ElementSet : IEnumerable
    {
        private readonly List<Element> mItems = new List<Element>();

        public IEnumerator GetEnumerator()
        {
            return mItems.GetEnumerator();
        }
    }

    /// <summary>A set of categories (used by bindings and command availability).</summary>
    public class CategorySet : IEnumerable
    {
        private readonly List<Category> mItems = new List<Category>();

        public bool Insert(Category category)
        {
            if (mItems.Contains(category))
            {
                return false;
            }
            mItems.Add(category);
            return true;
        }

        public IEnumerator GetEnumerator()
        {
            return mItems.GetEnumerator();
        }

        internal IEnumerable<Category> Items { get { return mItems; } }
    }

    /// <summary>The parameters of an element.</summary>
    public class ParameterSet : IEnumerable
    {
        private readonly List<Parameter> mItems;

        internal ParameterSet(List<Parameter> items)
        {
            mItems = items;
        }

        public IEnumerator GetEnumerator()
        {
            return mItems.GetEnumerator();
        }
    }
}
