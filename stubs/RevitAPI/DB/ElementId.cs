// Stand-in for Revit's API (RevitAPI.dll): ElementId, Color and the small collection classes
// (ElementSet, CategorySet, ParameterSet) of Autodesk.Revit.DB.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>Identifies an element in a document (built-in categories and parameters use their
    /// negative enum values).</summary>
    public class ElementId : IComparable<ElementId>, IEquatable<ElementId>
    {
        private readonly int mValue;

        public ElementId(int id)
        {
            mValue = id;
        }

        public ElementId(BuiltInCategory category)
        {
            mValue = (int)category;
        }

        public ElementId(BuiltInParameter parameter)
        {
            mValue = (int)parameter;
        }

        /// <summary>The id of no element (-1).</summary>
        public static ElementId InvalidElementId
        {
            get { return new ElementId(-1); }
        }

        public int IntegerValue
        {
            get { return mValue; }
        }

        public int Compare(ElementId id)
        {
            return CompareTo(id);
        }

        public int CompareTo(ElementId other)
        {
            return ReferenceEquals(other, null) ? 1 : mValue.CompareTo(other.mValue);
        }

        public bool Equals(ElementId other)
        {
            return !ReferenceEquals(other, null) && other.mValue == mValue;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ElementId);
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
            if (ReferenceEquals(a, null))
            {
                return ReferenceEquals(b, null);
            }
            return a.Equals(b);
        }

        public static bool operator !=(ElementId a, ElementId b)
        {
            return !(a == b);
        }

        public static bool operator <(ElementId a, ElementId b)
        {
            return a.CompareTo(b) < 0;
        }

        public static bool operator >(ElementId a, ElementId b)
        {
            return a.CompareTo(b) > 0;
        }

        internal bool IsValid
        {
            get { return mValue != -1; }
        }
    }

    /// <summary>An RGB colour.</summary>
    public class Color
    {
        private byte mRed, mGreen, mBlue;
        private bool mValid;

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
        public static Color InvalidColorValue
        {
            get { return new Color(); }
        }

        public bool IsValid
        {
            get { return mValid; }
        }

        public byte Red
        {
            get { CheckValid(); return mRed; }
            set { mRed = value; mValid = true; }
        }

        public byte Green
        {
            get { CheckValid(); return mGreen; }
            set { mGreen = value; mValid = true; }
        }

        public byte Blue
        {
            get { CheckValid(); return mBlue; }
            set { mBlue = value; mValid = true; }
        }

        private void CheckValid()
        {
            if (!mValid)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The color value is not valid.");
            }
        }

        internal Color Copy()
        {
            Color c = new Color();
            c.mRed = mRed;
            c.mGreen = mGreen;
            c.mBlue = mBlue;
            c.mValid = mValid;
            return c;
        }

        public override bool Equals(object obj)
        {
            Color c = obj as Color;
            if (c == null)
            {
                return false;
            }
            if (!mValid || !c.mValid)
            {
                return mValid == c.mValid;
            }
            return c.mRed == mRed && c.mGreen == mGreen && c.mBlue == mBlue;
        }

        public override int GetHashCode()
        {
            return mValid ? (mRed << 16) | (mGreen << 8) | mBlue : -1;
        }
    }

    /// <summary>A set of elements (the selection handed to external commands).</summary>
    public class ElementSet : IEnumerable
    {
        private readonly List<Element> mItems = new List<Element>();

        public int Size
        {
            get { return mItems.Count; }
        }

        public bool IsEmpty
        {
            get { return mItems.Count == 0; }
        }

        public bool Insert(Element element)
        {
            if (Contains(element))
            {
                return false;
            }
            mItems.Add(element);
            return true;
        }

        public bool Contains(Element element)
        {
            return element != null && mItems.Any(e => e.Id == element.Id && e.Document == element.Document);
        }

        public int Erase(Element element)
        {
            return mItems.RemoveAll(e => element != null && e.Id == element.Id && e.Document == element.Document);
        }

        public void Clear()
        {
            mItems.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return mItems.GetEnumerator();
        }

        public ElementSetIterator ForwardIterator()
        {
            return new ElementSetIterator(mItems);
        }
    }

    /// <summary>Iterator over an ElementSet.</summary>
    public class ElementSetIterator : IEnumerator
    {
        private readonly List<Element> mItems;
        private int mIndex = -1;

        internal ElementSetIterator(List<Element> items)
        {
            mItems = items;
        }

        public object Current
        {
            get { return mItems[mIndex]; }
        }

        public bool MoveNext()
        {
            mIndex++;
            return mIndex < mItems.Count;
        }

        public void Reset()
        {
            mIndex = -1;
        }
    }

    /// <summary>A set of categories (used by bindings and command availability).</summary>
    public class CategorySet : IEnumerable
    {
        private readonly List<Category> mItems = new List<Category>();

        public int Size
        {
            get { return mItems.Count; }
        }

        public bool IsEmpty
        {
            get { return mItems.Count == 0; }
        }

        public bool Insert(Category category)
        {
            if (category == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("category");
            }
            if (Contains(category))
            {
                return false;
            }
            mItems.Add(category);
            return true;
        }

        public bool Contains(Category category)
        {
            return category != null && mItems.Any(c => c.Id == category.Id);
        }

        public int Erase(Category category)
        {
            return mItems.RemoveAll(c => category != null && c.Id == category.Id);
        }

        public void Clear()
        {
            mItems.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return mItems.GetEnumerator();
        }

        internal IEnumerable<Category> Items
        {
            get { return mItems; }
        }
    }

    /// <summary>The parameters of an element.</summary>
    public class ParameterSet : IEnumerable
    {
        private readonly List<Parameter> mItems;

        internal ParameterSet(List<Parameter> items)
        {
            mItems = items;
        }

        public int Size
        {
            get { return mItems.Count; }
        }

        public bool IsEmpty
        {
            get { return mItems.Count == 0; }
        }

        public bool Contains(Parameter parameter)
        {
            return parameter != null && mItems.Any(p => p.Id == parameter.Id);
        }

        public IEnumerator GetEnumerator()
        {
            return mItems.GetEnumerator();
        }
    }
}
