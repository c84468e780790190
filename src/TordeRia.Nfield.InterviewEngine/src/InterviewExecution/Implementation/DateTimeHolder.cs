/*
 * Presents a list of DateTime values as a collection of mutable DateTimeHolder wrappers while
 * keeping the wrapped source list in step. Add, Clear and Remove change both lists at the same
 * position, so entry i in one still matches entry i in the other after these calls. Setting a
 * holder's Value changes only the holder.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    internal class DateTimeHolder
    {
        public DateTime Value { get; set; }
    }

    internal class DateTimeHolderCollection : ICollection<DateTimeHolder>
    {
        private readonly IList<DateTimeHolder> _holderList;
        private readonly IList<DateTime> _sourceList;

        public DateTimeHolderCollection(IList<DateTime> dateTimes)
        {
            _sourceList = dateTimes;
            // The holders are built once from the source values, but the source list itself is
            // kept by reference, so Add, Clear and Remove also change the caller's list.
            _holderList = dateTimes.Select(dt => new DateTimeHolder { Value = dt }).ToList();
        }

        public int Count { get { return _holderList.Count; } }

        public bool IsReadOnly { get { return false; } }

        public void Add(DateTimeHolder item)
        {
            _holderList.Add(item);
            _sourceList.Add(item.Value);
        }

        public void Clear()
        {
            _holderList.Clear();
            _sourceList.Clear();
        }

        public bool Contains(DateTimeHolder item)
        {
            return _holderList.Contains(item);
        }

        public void CopyTo(DateTimeHolder[] array, int arrayIndex)
        {
            _holderList.CopyTo(array, arrayIndex);
        }

        public System.Collections.Generic.IEnumerator<DateTimeHolder> GetEnumerator()
        {
            return _holderList.GetEnumerator();
        }

        public bool Remove(DateTimeHolder item)
        {
            // Removes the source entry at the holder's position.
            int index = _holderList.IndexOf(item);
            // DateTimeHolder does not override Equals, so IndexOf matches by reference: passing a
            // different holder that has the same date returns false.
            if (index < 0)
            {
                return false;
            }
            _holderList.RemoveAt(index);
            _sourceList.RemoveAt(index);
            return true;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _holderList.GetEnumerator();
        }
    }
}
