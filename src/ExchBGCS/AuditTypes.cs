using System;
using System.Collections.Generic;

namespace ExchBGCS
{
    public enum MailboxesToAuditSelectionRule
    {
        AllMailboxes,
        All = AllMailboxes,
        AllOnly = AllMailboxes,
        SelectedOnly,
        AllButExcludingSelected
    }

    public enum ObjectToAuditSelectionRule
    {
        AllObjects,
        AllOnly = AllObjects,
        SelectedOnly,
        AllButExcludingSelected
    }

    public enum LogType
    {
        Error = 0
    }

    /// <summary>
    /// First in, first out queue of domains waiting for audit, searchable while they wait
    /// </summary>
    public class WaitingQueue<T>
    {
        private List<T> m_Items = new List<T>();

        public int Count { get { return m_Items.Count; } }

        public void Enqueue(T item)
        {
            m_Items.Add(item);
        }

        public T Dequeue()
        {
            T item = m_Items[0];
            m_Items.RemoveAt(0);
            return item;
        }

        public T Find(Predicate<T> match)
        {
            return m_Items.Find(match);
        }
    }

    /// <summary>
    /// One attribute of the What column; an attribute whose value did not change can be skipped
    /// </summary>
    public class WhatFieldCandidate
    {
        public string AttributeName { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
        public bool Skipable { get { return OldValue == NewValue; } }
    }
}
