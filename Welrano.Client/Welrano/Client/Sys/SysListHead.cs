/*
 * A list head that is itself a list element, linked to itself when empty, with the element count
 * kept in size.
 */
namespace Welrano.Client.Sys {
	public class SysListHead : SysListElement {
		protected SysListHead (SysConfig.PackageConfig config) : base (config) {
			clear ();
		}

		public static SysListHead create (SysConfig.PackageConfig config) {
			return new SysListHead (config);
		}

		#region Public API

		public void append (SysListElement element) {
			insertBefore (element);
		}


		/// <summary>
		/// Resets only the head's own links and count; elements that were linked are not touched
		/// here.
		/// </summary>
		public void clear () {
			head = next = prev = this;
			size = 0;
		}

		public int getListSize () { return size; }

		#endregion
	}
}
