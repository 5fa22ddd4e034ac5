/*
 * Adapter showing an array of strings as operation rows, each inflated from OperationsListItem
 * with its text in one TextView. It keeps the caller's array reference in public Items, so writing
 * to Items and then calling NotifyDataSetChanged changes what is shown.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using Fragment = Android.Support.V4.App.Fragment;
using FragmentManager = Android.Support.V4.App.FragmentManager;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;
using Android.Support.V7.App;
using Android.Support.V4.View;
using Java.Interop;

using FidelityCardMobile.PlatformSpecific;
using Android.Support.V7.App;
using Android.Support.V4.View;

using Android.Text;

using FidelityCardMobileLibrary.Models;

namespace FidelityCardMobile
{
    public class ListOperationsAdapter : BaseAdapter<string>
    {
        public string[] Items;
        Activity context;


        public ListOperationsAdapter(Activity context, string[] items)
        {
            this.context = context;
            this.Items = items;
        }


        /// <summary>
        /// The position doubles as the ID, so IDs stay stable only while the array keeps its order.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override string this[int position]
        {
            get { return Items[position]; }
        }

        public override int Count
        {
            get { return Items.Length; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Reuses a recycled row when the ListView supplies one and only resets its text. The
            // casts assume the row root is a LinearLayout.
            var view = (LinearLayout)convertView;
            if (view == null) // no view to re-use, create new
                view = (LinearLayout)this.context.LayoutInflater.Inflate(Resource.Layout.OperationsListItem, null);

            view.FindViewById<TextView>(Resource.Id.tvOperationsItemDescription).Text = Items[position];

            return view;
        }

    }
}
