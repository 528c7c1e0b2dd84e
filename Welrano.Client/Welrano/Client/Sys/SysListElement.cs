namespace Welrano.Client.Sys {
	/// <summary> Element of an intrusive circular doubly-linked list whose head is a SysListHead.</summary>
	public class SysListElement : SysObject {
		/// <summary>
		/// head points to the SysListHead sentinel. All three links are null while the element is
		/// in no list.
		/// </summary>
		protected SysListElement head, next, prev;
		protected int size;	// element count, kept by the head

		protected SysListElement (SysConfig.PackageConfig config) : base (config) {
		}

		/// <summary> Returns the element after this one, or null at the end of the list.</summary>
		public SysListElement getNext () {
			// The sentinel marks the end, so this returns null on the last element and on an empty
			// head.
			return next == head ? null : next;
		}

		/// <summary> Inserts element in front of this one, in the list of this one.</summary>
		public void insertBefore (SysListElement element) {
			// This element must already be linked. element must be in no list, because its old
			// links are overwritten without being unlinked.
			element.head = head;
			element.next = this;
			element.prev = prev;
			prev.next = element;
			prev = element;
			head.size++;
		}

		/// <summary> Unlinks this element from its list.</summary>
		public void remove () {
			// Removing an element that is in no list does nothing, so a second remove is harmless.
			if (head == null)
				return;
			prev.next = next;
			next.prev = prev;
			head.size--;
			head = next = prev = null;
		}
	}
}
