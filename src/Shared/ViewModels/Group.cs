/*
 * Pairs a list with a grouping key. Group<T> copies the given items into itself and stores a
 * string Key. GroupInfoList<T> holds untyped objects with object-typed Key and Title.
 */
using System.Collections.Generic;

namespace Shared.ViewModels
{
    public class Group<T>
        : List<T>
    {
        private string m_Key;

        public Group(string key, IEnumerable<T> items)
            : base(items)
        {
            Key = key;
        }

        public string Key
        {
            get { return m_Key; }
            set { m_Key = value; }
        }
    }


    public class GroupInfoList<T> : List<object>
    {
        public object Key { get; set; }
        public object Title { get; set; }

        /// <summary>
        /// This hides the List&lt;object&gt; enumerator, so foreach over a GroupInfoList-typed
        /// variable gets a boxed IEnumerator&lt;object&gt; instead of the struct enumerator.
        /// </summary>
        public new IEnumerator<object> GetEnumerator()
        {
            return base.GetEnumerator();
        }
    }
}
