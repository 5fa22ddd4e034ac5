/*
 * Holds a tab's tag, its display name and an optional FragmentTab, which defaults to null.
 */
namespace FidelityCardMobile {
	public class Tab {
		public string Name;
		public string Tag;
		public FragmentTab fragment;

		public Tab(string tag, string name, FragmentTab frag = null) {
			this.Tag = tag;
			this.Name = name;
			this.fragment = frag;
		}

	}
}
