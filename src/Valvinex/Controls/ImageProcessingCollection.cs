/*
 * An untyped ArrayList carrying a name, which ToString returns instead of the type name.
 */
using System.Collections;

namespace Valvinex.Controls {
	public class ImageProcessingCollection : ArrayList {
		public string Name;
		public ImageProcessingCollection(string name) {
			this.Name = name;
		}

		public override string ToString() {
			return this.Name;
		}
	}
}
