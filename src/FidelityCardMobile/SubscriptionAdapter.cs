using Android.App;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using FidelityCardMobileLibrary.Models;

namespace FidelityCardMobile {

	/// <summary>
	/// Plain one-line list of subscription names for the add-subscription picker.
	/// </summary>
	public class SubscriptionAdapter : BaseAdapter<Subscription> {
		public List<Subscription> Items;

		Activity context;
		public SubscriptionAdapter(Activity context, List<Subscription> items) {
			this.context = context;
			Items = items;
		}

		public override long GetItemId(int position) {
			return position;
		}
		public override Subscription this[int position] {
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
			// The width is forced to the parent so the whole row width responds to taps.
			label.SetWidth(parent.Width);

			// return the View, either the same one that came into the method, or our new TextView

			return view;
		}
	}
}
