using System;
using System.Collections;

namespace Welrano.Client.Security.Cs
{
    /// <summary>
    /// controls the way the fragment information is accessing, updated and
    /// removed. all fragments are stored in a doubly-linked list.
    /// the information about the fragment is passed as an object to the list.
    /// </summary>
    public class CryptoInfoLinkedList
    {
        /// <summary>
        /// array list representing the linked list
        /// </summary>
        private ArrayList m_linkedList;

        /// <summary>
        /// default constructor
        /// </summary>
        public CryptoInfoLinkedList()
        {
            // The list is backed by an ArrayList, not by linked nodes, so adding or removing at
            // the front shifts every element. None of the methods lock.
            m_linkedList = new ArrayList();
        } // end constructor

        /// <summary>
        /// accesses the informtion at the beginning of the list
        /// </summary>
        ///
        /// <returns>
        /// Reference to object at the beginning of the list. Returns null if
        /// the list is deleted/no elements are present in the list.
        /// </returns>
        public virtual CryptoInfo getFirst()
        {
            try
            {
                // This returns null for an empty list before any indexing takes place.
                if (m_linkedList.Count == 0)
                {
                    return null;
                }
                object obj = m_linkedList[0];
                if (obj != null)
                {
                    return (CryptoInfo) obj;
                }
            }
            catch (System.ArgumentOutOfRangeException)
            {
                // do nothing
            }
            return null;
        } // end method

        /// <summary>
        /// accesses the informtion at the end of the list
        /// </summary>
        ///
        /// <returns>
        /// Reference to object at the end of the list. Returns null if
        /// the list is deleted/no elements are present in the list.
        /// </returns>
        public virtual CryptoInfo getLast()
        {
            try
            {
                if (m_linkedList.Count == 0)
                {
                    return null;
                }
                object obj = m_linkedList[m_linkedList.Count - 1];
                if (obj != null)
                {
                    return (CryptoInfo) obj;
                }
            }
            catch (System.ArgumentOutOfRangeException)
            {
                // do nothing
            }
            return null;
        } // end method

        /// <summary>
        /// removes a node from the front of the list.
        /// the list is updated with the removal.
        /// </summary>
        ///
        /// <returns>
        /// the fragment information may be returned as a CryptoInfo object. 
        /// Returns null if the list is deleted/no fragments are present in the list.
        /// </returns>
        public virtual CryptoInfo removeFirst()
        {
            try
            {
                if (m_linkedList.Count == 0)
                {
                    return null;
                }
                object obj = m_linkedList[0];
                // The element is removed even when it is null, so a null return does not prove the
                // list was empty; check size() for that.
                m_linkedList.RemoveAt(0);
                if (obj != null)
                {
                    return (CryptoInfo) obj;
                }
            }
            catch (System.ArgumentOutOfRangeException)
            {
                // do nothing
            }
            return null;
        } // end method

        /// <summary>
        /// adds an object at the beginning of the list and updates the list
        /// </summary>
        ///
        /// <param name="o"> any object that contains fragment information </param>
        public virtual void addFirst(CryptoInfo o)
        {
            m_linkedList.Insert(0, o);
        } // end method

        /// <summary>
        /// adds an object at the end of the list and updates the list
        /// </summary>
        ///
        /// <param name="o"> any object that contains fragment information </param>
        public virtual void addLast(CryptoInfo o)
        {
            // Inserting at Count appends to the end.
            m_linkedList.Insert(m_linkedList.Count, o);
        } // end method

        /// <summary>
        /// returns the number of fragments written so far
        /// </summary>
        /// <returns>
        /// number of fragments currently in the list. If the list has no elements or
        /// is deleted, returns 0.
        /// </returns>
        public virtual int size()
        {
            return m_linkedList.Count;
        } // end method

        /// <summary>
        /// returns an iterator to access the contents of the individual
        /// fragment structures.
        /// </summary>
        ///
        /// <returns>
        /// returns an iterator. null if no elements present.
        /// </returns>
        public virtual IEnumerator listIterator()
        {
            // The enumerator is never null, even for an empty list. It throws if the list changes
            // while iterating.
            return m_linkedList.GetEnumerator();
        } // end method
    } // end class
} // end namespase
