/*
 * Extension methods for LinkedList<T>. ForEach walks the list while tolerating removal of the
 * current node. The Add, AddBefore, AddAfter and SortedInsert overloads insert first, then pass
 * each non-null CallbackToken a delegate, through OnInvoke, that removes the new node again. Clear
 * can run an action on every value before emptying the list.
 */
using System;
using System.Collections.Generic;

namespace EVVONEX.Core {

/// <summary>
/// Helper extensions for the system.collections.generic.linkedlist class.
/// </summary>
public static class LinkedListExtensions {

    public static void ForEach<T>(this LinkedList<T> list_, Action<T> action_) {

        if (action_ == null) {
            throw new ArgumentNullException("action_");
        }

        // The next node is read before the action runs, so the action may remove the current node
        // without ending the walk early. Nodes the action adds after the saved next node are still
        // visited.
        LinkedListNode<T> iter = list_.First;
        LinkedListNode<T> next;
        while (iter != null) {
            next = iter.Next;

            action_(iter.Value);

            iter = next;
        }
    }

    /// <summary>
    /// A null or empty token array registers nothing, so the node simply stays in the list.
    /// </summary>
    static void QueueRemoval<T>(LinkedList<T> list_, LinkedListNode<T> node_, CallbackToken[] tokens_) {

        if (tokens_ != null && tokens_.Length > 0) {
            Action remove_node = null;
            for (int i = 0; tokens_ != null && i < tokens_.Length; i++) {
                var token = tokens_[i];
                if (token != null) {

                    // One removal delegate is created on the first non-null token and shared by
                    // all tokens. With three tokens, OnInvoke is called three times with the same
                    // delegate.
                    if (remove_node == null) {
                        remove_node = delegate {
                            // The ownership check makes repeat or late calls harmless. If the node
                            // was already removed, or moved to another list, nothing happens,
                            // whereas LinkedList.Remove would throw for a node it does not own.
                            if (node_.List == list_) {
                                list_.Remove(node_);
                            }
                        };
                    }

                    token.OnInvoke(remove_node, null);
                }
            }
        }
    }

    public static LinkedListNode<T> AddBefore<T>(this LinkedList<T> list_, LinkedListNode<T> node_, T value_, params CallbackToken[] tokens_) {
        LinkedListNode<T> new_node = list_.AddBefore(node_, value_);

        QueueRemoval(list_, new_node, tokens_);

        return new_node;
    }
    public static LinkedListNode<T> AddAfter<T>(this LinkedList<T> list_, LinkedListNode<T> node_, T value_, params CallbackToken[] tokens_) {
        LinkedListNode<T> new_node = list_.AddAfter(node_, value_);

        QueueRemoval(list_, new_node, tokens_);

        return new_node;
    }
    public static LinkedListNode<T> AddFirst<T>(this LinkedList<T> list_, T value_, params CallbackToken[] tokens_) {
        LinkedListNode<T> new_node = list_.AddFirst(value_);

        QueueRemoval(list_, new_node, tokens_);

        return new_node;
    }
    public static LinkedListNode<T> AddLast<T>(this LinkedList<T> list_, T value_, params CallbackToken[] tokens_) {
        LinkedListNode<T> new_node = list_.AddLast(value_);

        QueueRemoval(list_, new_node, tokens_);

        return new_node;
    }
    public static void AddBefore<T>(this LinkedList<T> list_, LinkedListNode<T> node_, LinkedListNode<T> newNode_, params CallbackToken[] tokens_) {
        list_.AddBefore(node_, newNode_);

        QueueRemoval(list_, newNode_, tokens_);
    }
    public static void AddAfter<T>(this LinkedList<T> list_, LinkedListNode<T> node_, LinkedListNode<T> newNode_, params CallbackToken[] tokens_) {
        list_.AddAfter(node_, newNode_);

        QueueRemoval(list_, newNode_, tokens_);
    }
    public static void AddFirst<T>(this LinkedList<T> list_, LinkedListNode<T> newNode_, params CallbackToken[] tokens_) {
        list_.AddFirst(newNode_);

        QueueRemoval(list_, newNode_, tokens_);
    }
    public static void AddLast<T>(this LinkedList<T> list_, LinkedListNode<T> newNode_, params CallbackToken[] tokens_) {
        list_.AddLast(newNode_);

        QueueRemoval(list_, newNode_, tokens_);
    }
    public static LinkedListNode<T> SortedInsert<T>(this LinkedList<T> list_, T item_, Comparison<T> comparison_, params CallbackToken[] tokens_) {
        // Placement is left to HelperExtensions.SortedInsert, and tokens are attached only to the
        // node it returns.
        LinkedListNode<T> new_node = HelperExtensions.SortedInsert(list_, item_, comparison_);

        QueueRemoval(list_, new_node, tokens_);

        return new_node;
    }
    public static void Clear<T>(this LinkedList<T> list_, Action<T> action_) {

        // A null action skips the pass over the values, but the list is still cleared.
        if (action_ != null) {
            ForEach(list_, action_);
        }

        list_.Clear();
    }
}

}
