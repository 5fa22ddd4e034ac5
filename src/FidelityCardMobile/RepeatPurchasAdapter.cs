using Android.App;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using FidelityCardMobileLibrary.Models;

namespace FidelityCardMobile {

	/// <summary>
	/// Plain name list for the repeat-purchase picker.
	/// </summary>
	public class RepeatPurchasAdapter : BaseAdapter<RepeatPurchas> {
		public List<RepeatPurchas> Items;

		Activity context;
		public RepeatPurchasAdapter(Activity context, List<RepeatPurchas> items) {
			this.context = context;
			Items = items;
		}

		public override long GetItemId(int position) {
			return position;
		}
		public override RepeatPurchas this[int position] {
			get {
				return Items[position];
			}
		}
		public override int Count {
			get {
				if (Items != null)
					return Items.Count;
				else
					return 0;
			}
		}
		public override View GetView(int position, View convertView, ViewGroup parent) {
			// try to reuse convertView

			var view = (convertView ?? context.LayoutInflater.Inflate(Android.Resource.Layout.SimpleListItem1, null)) as TextView;

			// if convertView was null, we just made a new ListItem; fetch its label

			var label = view.FindViewById<TextView>(Android.Resource.Id.Text1);

			// set the label to the object's Name property
			label.Text = Items[position].Name;
			// Stretches the label to the parent's width so the full row responds to taps.
			label.SetWidth(parent.Width);

			// return the View, either the same one that came into the method, or our new TextView

			return view;
		}
	}
}
